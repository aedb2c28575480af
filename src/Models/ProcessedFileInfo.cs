/*
 * One row of the compress grid; every counter raises PropertyChanged so the grid shows it live.
 */
using PSTCompress.Core;

namespace PSTCompress.Models
{
    /// <summary>
    /// Each setter goes through SetProperty, so writing the value already held raises nothing. A
    /// step such as row.SuccessCount++ reads and then writes, and it notifies every time because
    /// each step changes the value.
    /// </summary>
    public class ProcessedFileInfo : ViewModelBase
    {
        private string _fileName;
        private int _successCount;
        private int _failCount;
        private int _attachmentCount;
        private int _duplicateItems;
        private string _status;

        public string FileName { get => _fileName; set => SetProperty(ref _fileName, value); }
        public int SuccessCount { get => _successCount; set => SetProperty(ref _successCount, value); }
        public int FailCount { get => _failCount; set => SetProperty(ref _failCount, value); }
        public int AttachmentCount { get => _attachmentCount; set => SetProperty(ref _attachmentCount, value); }
        public int DuplicateItems { get => _duplicateItems; set => SetProperty(ref _duplicateItems, value); }
        /// <summary>
        /// Status is free text shown as it stands; nothing here limits which values it takes.
        /// </summary>
        public string Status { get => _status; set => SetProperty(ref _status, value); }
    }
}

/*
 * One PST file in the Home list. IsSelected raises PropertyChanged so the select-all tick follows
 * it. The two static members record the password state of the last protected file added.
 */
using PSTCompress.Core;

namespace PSTCompress.Models
{
    public class PstFile : ViewModelBase
    {
        public static bool IsPasswordProtected { get; set; }
        public static string Password { get; set; }

        public string Path { get; set; }
        public string FileName { get; set; }
        public string Size { get; set; }
        public string ModificationDate { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}

/*
 * The options page: attachment mode, emptied folders, item types, attachment size and type
 * filters, duplicate skipping with its field picker, reply trimming and the destination folder.
 * The date ranges come from the folder page. Start hands every option, with the selected files
 * and the folder tree, to a new CompressViewModel and shows it.
 */
using PSTCompress.Core;
using PSTCompress.Models;
using PSTCompress.ToolDetails;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace PSTCompress.ViewModels
{
    /// <summary>
    /// Of all the options, only DestinationPath raises PropertyChanged. The others are plain
    /// auto-properties, so the view must write them through two-way bindings, and code that sets
    /// them does not update the view.
    /// </summary>
    public class SummaryViewModel : ViewModelBase
    {
        /// <summary>
        /// An inclusive range of whole days.
        /// </summary>
        public class DateRangeModel
        {
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
        }

        /// <summary>
        /// The folder page's own Nodes collection is passed in by reference and not copied, so
        /// Start hands on the folder ticks as they are at that moment.
        /// </summary>
        private readonly List<PstFile> _selectedFiles;
        private readonly ObservableCollection<SourceNode> _nodes;

        /// <summary>
        /// This list is a ToList snapshot taken when the folder page moved on. Adding or removing a
        /// range there later does not change it; only a new SummaryViewModel built by the next Next
        /// does.
        /// </summary>
        public List<DateRangeModel> DateRanges { get; }

        /// <summary>
        /// Remove-only starts switched on. Which combination of the four attachment flags is set is
        /// left to the view, and all four are passed on as they stand.
        /// </summary>
        public bool IsRemoveAttachments { get; set; } = true;
        public bool IsRemoveAndSaveAttachments { get; set; }
        public bool IsCompressAttachments { get; set; }
        public bool IsRemoveAndCompressAttachments { get; set; }
        public bool EmptyDeletedItemsFolder { get; set; }
        public bool EmptyJunkItemsFolder { get; set; }
        public bool IsMailChecked { get; set; } = true;
        public bool IsCalendarChecked { get; set; } = true;
        public bool IsContactChecked { get; set; } = true;
        public bool IsTaskChecked { get; set; } = true;
        public bool IsJournalChecked { get; set; } = true;
        public bool IsNoteChecked { get; set; } = true;
        public bool IsFileSizeChecked { get; set; }
        public bool IsUpToChecked { get; set; } = true;
        public bool IsMoreThanChecked { get; set; }
        /// <summary>
        /// FileSizeValue and FileSizeUnit are passed on as two separate values, for example 5 and
        /// "GB"; no conversion to bytes happens here.
        /// </summary>
        public double FileSizeValue { get; set; }
        public string[] FileSizeUnits { get; } = { "MB", "GB" };
        /// <summary>
        /// FileSizeUnit starts at "MB", the first of the unit choices offered to the view.
        /// </summary>
        public string FileSizeUnit { get; set; } = "MB";
        public bool IsFileTypeChecked { get; set; }
        public bool IsIncludeFileTypeChecked { get; set; } = true;
        public bool IsExcludeFileTypeChecked { get; set; }
        /// <summary>
        /// FileTypes starts as an empty string rather than null.
        /// </summary>
        public string FileTypes { get; set; } = "";
        public bool SkipDuplicateItems { get; set; }
        public bool RemoveRepliedMailText { get; set; }
        /// <summary>
        /// One picker instance lives as long as this page, so fields chosen in the dialog stay
        /// chosen when it is opened again. Start passes its SelectedDuplicateFields as they are at
        /// that moment.
        /// </summary>
        public FieldCategoryViewModel DuplicateFields { get; } = new FieldCategoryViewModel();

        private string _destinationPath = "";
        /// <summary>
        /// This option notifies, so a folder picked by the browse command shows in the view at
        /// once.
        /// </summary>
        public string DestinationPath
        {
            get => _destinationPath;
            set => SetProperty(ref _destinationPath, value);
        }

        public RelayCommand BrowseDestinationCommand { get; }
        public RelayCommand DuplicateFieldsCommand { get; }
        public RelayCommand BackCommand { get; }
        public RelayCommand StartCommand { get; }

        public SummaryViewModel(List<PstFile> selectedFiles, ObservableCollection<SourceNode> nodes, List<DateRangeModel> dateRanges)
        {
            _selectedFiles = selectedFiles;
            _nodes = nodes;
            DateRanges = dateRanges;

            BrowseDestinationCommand = new RelayCommand(o =>
            {
                var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "Select Destination Folder" };
                // ShowDialog returns a nullable bool, and only true replaces the path, so
                // cancelling the dialog keeps the old one.
                if (dialog.ShowDialog() == true)
                    DestinationPath = dialog.FolderName;
            });
            // The dialog binds straight to DuplicateFields, so its edits land in this shared
            // instance and nothing needs copying back.
            DuplicateFieldsCommand = new RelayCommand(o =>
                new PSTCompress.Views.DuplicateFieldsWindow { DataContext = DuplicateFields, Owner = Application.Current.MainWindow }.ShowDialog());
            // Going back shows the folder page instance held by MainViewModel, so its ticks and
            // date ranges are still there. The next Next builds a fresh SummaryViewModel, and the
            // options chosen here are not carried into it.
            BackCommand = new RelayCommand(o => MainViewModel.Instance.CurrentView = MainViewModel.Instance.ViewPage);
            StartCommand = new RelayCommand(o =>
            {
                // A blank or whitespace-only path stops Start with a message; the path is not
                // checked for existence or write access here.
                if (string.IsNullOrWhiteSpace(DestinationPath))
                {
                    MessageBox.Show("Please select destination path.", CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The arguments are positional and many are bool, so their order must match
                // CompressViewModel's constructor exactly; swapping two of them still compiles.
                MainViewModel.Instance.CurrentView = new CompressViewModel(_selectedFiles, _nodes, DestinationPath,
                    IsRemoveAttachments, IsRemoveAndSaveAttachments, IsCompressAttachments, IsRemoveAndCompressAttachments,
                    EmptyDeletedItemsFolder, EmptyJunkItemsFolder,
                    IsMailChecked, IsCalendarChecked, IsContactChecked, IsTaskChecked, IsJournalChecked, IsNoteChecked, DateRanges,
                    IsFileSizeChecked, IsUpToChecked, IsMoreThanChecked, FileSizeValue,
                    FileSizeUnit, IsFileTypeChecked, IsIncludeFileTypeChecked, IsExcludeFileTypeChecked, FileTypes, SkipDuplicateItems,
                    RemoveRepliedMailText, DuplicateFields.SelectedDuplicateFields);
            });
        }
    }
}

/*
 * The folder page. It opens each selected PST and builds one tree root per file, with a node per
 * folder whose FolderPath is "<pst path>\Folder\Sub" and whose ItemCount is the folder's own
 * message count. Every tick is written into the dictionary handed in from Home, keyed by the
 * folder path (by the PST path for a file's root), so going back and forth keeps the ticks; a
 * folder seen for the first time starts ticked. The page also holds the date ranges that the
 * options page passes on. A PST that fails to open is logged, reported once and left out.
 */
using Aspose.Email.Storage.Pst;
using PSTCompress.Core;
using PSTCompress.loggers;
using PSTCompress.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace PSTCompress.ViewModels
{
    public class ViewPageViewModel : ViewModelBase
    {
        private readonly List<PstFile> _selectedFiles;
        private readonly Dictionary<string, bool> _folderSelection;

        public ObservableCollection<SourceNode> Nodes { get; } = new ObservableCollection<SourceNode>();
        public ObservableCollection<SummaryViewModel.DateRangeModel> DateRanges { get; } = new ObservableCollection<SummaryViewModel.DateRangeModel>();
        public RelayCommand BackCommand { get; }
        public RelayCommand NextCommand { get; }
        public RelayCommand AddDateRangeCommand { get; }
        public RelayCommand RemoveDateRangeCommand { get; }

        public ViewPageViewModel(List<PstFile> selectedFiles, Dictionary<string, bool> folderSelection)
        {
            _selectedFiles = selectedFiles;
            _folderSelection = folderSelection;

            var failedFiles = new List<string>();
            foreach (var file in selectedFiles)
            {
                try
                {
                    using var store = PersonalStorage.FromFile(file.Path);
                    var root = CreateNode(file.FileName, null, file.Path, 0);
                    AddFolders(root, store.RootFolder, file.Path);
                    Nodes.Add(root);
                }
                catch (Exception ex)
                {
                    CLogger.GetObject().WriteLog(ex.Message, 40, "ViewPageViewModel");
                    failedFiles.Add(file.FileName);
                }
            }
            if (failedFiles.Count > 0)
                ReportFailedFiles(failedFiles);

            BackCommand = new RelayCommand(o => MainViewModel.Instance.CurrentView = MainViewModel.Instance.HomePage);
            NextCommand = new RelayCommand(o =>
            {
                if (!Nodes.Any(HasSelectedFolder))
                {
                    MessageBox.Show("Please select at least one folder or subfolder.", PSTCompress.ToolDetails.CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MainViewModel.Instance.SummaryPage = new SummaryViewModel(_selectedFiles, Nodes, DateRanges.ToList());
                MainViewModel.Instance.CurrentView = MainViewModel.Instance.SummaryPage;
            });
            AddDateRangeCommand = new RelayCommand(o => DateRanges.Add(new SummaryViewModel.DateRangeModel { StartDate = DateTime.Today, EndDate = DateTime.Today }));
            RemoveDateRangeCommand = new RelayCommand(o => DateRanges.Remove(o as SummaryViewModel.DateRangeModel));
        }

        private void AddFolders(SourceNode parent, FolderInfo folder, string parentPath)
        {
            foreach (var subFolder in folder.GetSubFolders())
            {
                string path = parentPath + "\\" + subFolder.DisplayName;
                var node = CreateNode(subFolder.DisplayName, path, path, subFolder.ContentCount);
                AddFolders(node, subFolder, path);
                parent.Children.Add(node);
            }
        }

        /// <summary>
        /// The tick is set before any child is added, so restoring it does not override the
        /// children's own saved ticks.
        /// </summary>
        private SourceNode CreateNode(string name, string folderPath, string key, int itemCount)
        {
            var node = new SourceNode
            {
                Name = name,
                FolderPath = folderPath,
                ItemCount = itemCount,
                IsSelected = !_folderSelection.TryGetValue(key, out bool isSelected) || isSelected
            };
            _folderSelection[key] = node.IsSelected;
            node.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SourceNode.IsSelected))
                    _folderSelection[key] = node.IsSelected;
            };
            return node;
        }

        private static bool HasSelectedFolder(SourceNode node)
        {
            return (node.IsSelected && !string.IsNullOrWhiteSpace(node.FolderPath)) || node.Children.Any(HasSelectedFolder);
        }

        private static void ReportFailedFiles(List<string> failedFiles)
        {
            MessageBox.Show("These PST files could not be opened and are skipped:\n" + string.Join("\n", failedFiles),
                PSTCompress.ToolDetails.CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

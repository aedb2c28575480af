/*
 * Keeps the list of PST files the user has picked and hands the ticked ones to the next page.
 * Files come either from a multi-select file dialog or from every .pst file under a chosen folder.
 * Files from the dialog are opened to check that they read, and a password is asked for and
 * verified when the store reports one; folder files are listed without opening them. A select-all
 * flag and each file's tick are kept in step in both directions through PropertyChanged
 * subscriptions, guarded by _isUpdatingSelection so the two updates don't feed each other.
 * NextCommand builds a ViewPageViewModel and switches MainViewModel's view to it.
 */
using Aspose.Email.Storage.Pst;
using PSTCompress.Core;
using PSTCompress.loggers;
using PSTCompress.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace  PSTCompress.ViewModels
{
    public class HomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Computed with no setter of its own, so the CollectionChanged handler raises its change
        /// notice.
        /// </summary>
        public bool IsFilesEmpty => PstFiles == null || PstFiles.Count == 0;
        public ObservableCollection<PstFile> PstFiles { get; set; } = new ObservableCollection<PstFile>();
        /// <summary>
        /// True while either side of the select-all sync is running. While it is set,
        /// RefreshIsAllSelected returns early and the IsAllSelected setter skips its loop.
        /// </summary>
        private bool _isUpdatingSelection=false;
        /// <summary>
        /// Passed as is to ViewPageViewModel by NextCommand; nothing in this class adds to it.
        /// </summary>
        public Dictionary <string, bool> m_dictForFolderSelection=new Dictionary<string, bool>();
        public RelayCommand AddFilesCommand { get; set; }=null;
        public RelayCommand AddFolderCommand { get; set; } = null;
        public RelayCommand RemoveCommand { get; set; } = null;
        public RelayCommand RemoveAllCommand { get; set; } = null;
        public RelayCommand NextCommand { get; set; } = null;
        public HomeViewModel()
        {
            PstFiles = new ObservableCollection<PstFile>();
            AddFilesCommand = new RelayCommand(o =>
            {
                try
                {
                    var dialog = new Microsoft.Win32.OpenFileDialog()
                    {
                        Title = "Select PST Files",
                        Filter = "PST Files (*.pst)|*.pst",
                        Multiselect = true
                    };

                    if (dialog.ShowDialog() == true)
                    {
                        // Each name is handled on its own. A skipped or failing file does not stop
                        // the rest, because the inner catch only logs and the loop moves on.
                        foreach (string fileName in dialog.FileNames)
                        {
                            try
                            {
                                // ---------------------------
                                // DUPLICATE CHECK
                                // ---------------------------
                                bool isDuplicate = PstFiles.Any(x =>
                                    x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase));

                                if (isDuplicate)
                                {
                                    MessageBox.Show(
                                        "This PST file is already added:\n" + Path.GetFileName(fileName),
                                        PSTCompress.ToolDetails.CToolDetails.ToolName,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);

                                    continue;
                                }

                                var fileInfo = new FileInfo(fileName);

                                var pstFile = new PstFile
                                {
                                    Path = fileName,
                                    FileName = fileInfo.Name,
                                    Size = FormatFileSize(fileInfo.Length),
                                    ModificationDate = fileInfo.LastWriteTime.ToString("dd-MM-yyyy hh:mm:ss tt"),
                                    IsSelected = true
                                };

                                // 🔥 Validate PST
                                if (!IsValidPstFile(fileName))
                                {
                                    // IsValidPstFile opens and disposes the store once. Any
                                    // exception there leads here, and the file is skipped without
                                    // being added.
                                    MessageBox.Show(
                                        "This PST file is corrupted or open in another platform:\n" + Path.GetFileName(fileName),
                                        PSTCompress.ToolDetails.CToolDetails.ToolName,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);

                                    continue;
                                }

                                // 🔒 PASSWORD CHECK
                                using (var store = PersonalStorage.FromFile(fileName))
                                {
                                    // The store is opened a second time here. Files without a
                                    // password skip this block and are added straight away.
                                    if (store.Store.IsPasswordProtected)
                                    {
                                        PstFile.IsPasswordProtected = true;
                                        string password = AskPstPassword(Path.GetFileName(fileName));

                                        // AskPstPassword returns null when the dialog is closed
                                        // without confirming, so both cancelling and entering only
                                        // spaces end here and skip the file.
                                        if (string.IsNullOrWhiteSpace(password))
                                        {
                                            MessageBox.Show(
                                                "Password is required for this PST file.",
                                                PSTCompress.ToolDetails.CToolDetails.ToolName,
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);

                                            continue;
                                        }

                                        // The entered text is checked against the store itself.
                                        // Only a password the store accepts is kept and lets the
                                        // file be added.
                                        if (!store.Store.IsPasswordValid(password))
                                        {
                                            MessageBox.Show(
                                                "Invalid PST password. Please enter correct password.",
                                                PSTCompress.ToolDetails.CToolDetails.ToolName,
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information);

                                            continue;
                                        }

                                        PstFile.Password = password;
                                    }

                                    // Subscribing right after adding keeps the select-all flag in
                                    // step with this file's tick. RefreshIsAllSelected then
                                    // recomputes the flag, for example setting it to true when
                                    // every listed file is ticked.
                                    PstFiles.Add(pstFile);
                                    SubscribeFileSelection(pstFile);
                                    RefreshIsAllSelected();
                                }


                            }
                            catch (Exception ex)
                            {
                                
                                CLogger.GetObject().WriteLog(ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only for failures outside the per-file loop, such as opening the
                    // dialog. Errors for a single file are caught inside the loop and only logged.
                    CLogger.GetObject().WriteLog(ex.Message);
                    MessageBox.Show(
                        "Unable to read PST file. It may be corrupted or already open.",
                       PSTCompress.ToolDetails.CToolDetails.ToolName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            });
            AddFolderCommand = new RelayCommand(o =>
            {
                try
                {
                    var dialog = new Microsoft.Win32.OpenFolderDialog();

                    if (dialog.ShowDialog() == true)
                    {
                        string folderPath = dialog.FolderName;

                        // AllDirectories includes every subfolder. If the search itself throws,
                        // for instance on a folder it cannot read, nothing from this folder is
                        // added and the outer catch shows the message.
                        var files = Directory.GetFiles(folderPath, "*.pst",
                                                       SearchOption.AllDirectories);

                        foreach (string fileName in files)
                        {
                            try
                            {
                                // 🔍 DUPLICATE CHECK
                                bool isDuplicate = PstFiles.Any(x =>
                                    x.Path.Equals(fileName, StringComparison.OrdinalIgnoreCase));

                                // Duplicates are skipped silently here, whereas the file dialog
                                // path tells the user.
                                if (isDuplicate)
                                    continue; // skip duplicate

                                var fileInfo = new FileInfo(fileName);

                                // These files are listed without opening the store, so no validity
                                // or password check happens on this path.
                                var pstFile = new PstFile()
                                {
                                    Path = fileName,
                                    FileName = fileInfo.Name,
                                    Size = FormatFileSize(fileInfo.Length),
                                    ModificationDate =
                                        fileInfo.LastWriteTime.ToString("dd-MM-yyyy hh:mm:ss tt"),
                                    IsSelected = true
                                };

                                PstFiles.Add(pstFile);
                                SubscribeFileSelection(pstFile);
                                RefreshIsAllSelected();
                            }
                            catch (Exception ex)
                            {
                                CLogger.GetObject().WriteLog(ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLogger.GetObject().WriteLog(ex.Message);
                    MessageBox.Show(
                        "Unable to read PST files from folder.",
                       PSTCompress.ToolDetails.CToolDetails.ToolName,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            });
            // Remove is enabled while any file is ticked, and Remove All while the list has any
            // file. The CollectionChanged handler prompts WPF to re-check both.
            RemoveCommand = new RelayCommand(o => Remove(), o => PstFiles.Any(x => x.IsSelected));
            RemoveAllCommand = new RelayCommand(o => RemoveAll(), o => PstFiles.Any());
            NextCommand = new RelayCommand(o =>
            {
                try
                {

                    // ToList takes a snapshot of the ticked files, so later tick changes on this
                    // page don't alter the list that is handed over.
                    var SelectedFiles = PstFiles.Where(x => x.IsSelected).ToList();
                    if (SelectedFiles.Count == 0)
                    {
                        MessageBox.Show("Please select at least one PST file.", PSTCompress.ToolDetails.CToolDetails.ToolName, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // A new ViewPageViewModel is built on every Next and stored in ViewPage before
                    // it becomes CurrentView.
                    MainViewModel.Instance.ViewPage = new ViewPageViewModel(SelectedFiles,m_dictForFolderSelection);
                    MainViewModel.Instance.CurrentView = MainViewModel.Instance.ViewPage;
                }
                catch (Exception ex)
                {
                    CLogger.GetObject().WriteLog(ex.Message);

                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
            // InvalidateRequerySuggested asks WPF's CommandManager to raise RequerySuggested, so
            // command states refresh after files are added or removed.
            PstFiles.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(IsFilesEmpty));
                CommandManager.InvalidateRequerySuggested();
            };
        }
        private void Remove()
        {
            try
            {
                // The ticked items are copied with ToList first, since removing from PstFiles
                // while enumerating it directly would throw.
                var SelectedFiles = PstFiles.Where(x => x.IsSelected).ToList();
                foreach (var file in SelectedFiles)
                {
                    PstFiles.Remove(file);
                }

                // After every ticked file is removed, the list is either empty or holds only
                // unticked files, so the flag always comes out false.
                RefreshIsAllSelected();
            }
            catch(Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }
        private void RemoveAll()
        {
            try
            {
                var result = MessageBox.Show(
                "Do you want to remove all files?",
                PSTCompress.ToolDetails.CToolDetails.ToolName,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    PstFiles.Clear();
                    // Set after Clear, so the setter's loop over PstFiles has nothing to change
                    // and only the checkbox updates.
                    IsAllSelected = false;
                }
            }
            catch(Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }
        /// <summary>
        /// Divides by 1024 at each step and prints up to two decimals, dropping trailing zeros. For
        /// example, 1023 gives "1023 Bytes", 1536 gives "1.5 KB" and 1048576 gives "1 MB"; anything
        /// of 1024 GB or more is shown in TB.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            if (bytes < 1024)
                return bytes + " Bytes";

            double kb = bytes / 1024.0;
            if (kb < 1024)
                return $"{kb:0.##} KB";

            double mb = kb / 1024.0;
            if (mb < 1024)
                return $"{mb:0.##} MB";

            double gb = mb / 1024.0;
            if (gb < 1024)
                return $"{gb:0.##} GB";

            double tb = gb / 1024.0;
            return $"{tb:0.##} TB";
        }
        // ---------------- Checkbox Logic ----------------
        private void RefreshIsAllSelected()
        {
            // Returns when the IsAllSelected setter is already pushing a value to every file, so
            // each file's change does not recompute the flag in the middle of the loop.
            if (_isUpdatingSelection) return;
            _isUpdatingSelection = true;

            // True only for a non-empty list with every file ticked. Three files with one unticked
            // gives false, and an empty list gives false.
            IsAllSelected =
                PstFiles.Count > 0 &&
                PstFiles.All(f => f.IsSelected);

            _isUpdatingSelection = false;
        }

        private void SubscribeFileSelection(PstFile fileItem)
        {
            try
            {
                if (fileItem == null) return;

                fileItem.PropertyChanged += (s, e) =>
                {
                    // Only IsSelected changes trigger a recompute; other property changes on the
                    // file are ignored.
                    if (e.PropertyName == nameof(PstFile.IsSelected))
                    {
                        RefreshIsAllSelected();
                    }
                };
            }
            catch(Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message);
            }
        }
        private bool _isAllSelected;
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                // The loop runs only when SetProperty reports a change and RefreshIsAllSelected is
                // not the caller, so recomputing the flag never ticks or unticks files.
                if (SetProperty(ref _isAllSelected, value))
                {
                    if (_isUpdatingSelection) return;
                    _isUpdatingSelection = true;

                    // Each assignment raises the file's PropertyChanged, which reaches
                    // RefreshIsAllSelected and returns early because the guard is set.
                    foreach (var f in PstFiles)
                        f.IsSelected = value;

                    _isUpdatingSelection = false;
                }
            }
        }
        /// <summary>
        /// Opening the store is the whole test. Success, followed by immediate disposal, returns
        /// true, and any exception returns false without logging.
        /// </summary>
        bool IsValidPstFile(string filePath)
        {
            try
            {
                using var store = PersonalStorage.FromFile(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks on a modal dialog and returns the typed password only when ShowDialog gives true;
        /// otherwise it returns null.
        /// </summary>
        private string AskPstPassword(string fileName)
        {
            var window = new PSTCompress.Views.PasswordWindow(fileName);

            bool? result = window.ShowDialog(); // ❗ USER WILL ENTER PASSWORD HERE

            if (result == true)
            {
                return window.Password; // 🔥 USER ENTERED
            }
            return null;
        }
    }
}

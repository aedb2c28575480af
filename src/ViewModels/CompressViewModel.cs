/*
 * Runs one compression pass over the selected PST files on a background task and reports per-file
 * progress to the UI. The constructor captures every option, fills the grid with a Pending row per
 * selected file and starts ProcessCompressAsync. That method checks the licence, then for each
 * file creates a new Unicode PST and walks the selected folder paths. Each folder goes through
 * ProcessFolderItems, which extracts every message and applies the date filter, the duplicate
 * check, optional reply-text trimming and the chosen attachment action before adding the message
 * to the output folder. The duplicate key set is shared across the folders of one file and cleared
 * between files. A single cancellation source lets StopCommand end the run at the next file,
 * folder or message boundary.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using PSTCompress.Core;
using PSTCompress.loggers;
using LicenseApi;
using PSTCompress.Models;
using PSTCompress.ToolDetails;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PSTCompress.ViewModels
{
    /// <summary>
    /// Every option is readonly and set once in the constructor, so the worker task only reads
    /// them. The progress properties and the grid rows are the only state that changes during a
    /// run, and those changes go through the dispatcher.
    /// </summary>
    public class CompressViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps a category key ("Mail", "Contact", "Calendar", "Task", "Notes", "Journals") to the
        /// field names chosen for duplicate matching. A category that is missing, or whose list is
        /// empty, turns duplicate checking off for that item type.
        /// </summary>
        private readonly Dictionary<string, List<string>> _selectedDuplicateFields;
        /// <summary>
        /// Inclusive day ranges; an item passes the date filter when its date falls in any one of
        /// them. The constructor makes this non-null, so an empty list means no date filter.
        /// </summary>
        private readonly List<PSTCompress.ViewModels.SummaryViewModel.DateRangeModel> _dateRanges;
        /// <summary>
        /// Holds one row per selected file. Rows are looked up by index while processing, and
        /// their counters are changed only inside dispatcher calls.
        /// </summary>
        public ObservableCollection<ProcessedFileInfo> ProcessedFiles { get; set; } = new();
        private readonly List<PstFile> _selectedFiles;
        /// <summary>
        /// Folder tree from the selection screen. It is used to total the item count for progress
        /// and to pick the folder paths that belong to each PST.
        /// </summary>
        private readonly ObservableCollection<SourceNode> _nodes;
        /// <summary>
        /// The four attachment modes are tested in this order in ProcessFolderItems, and only the
        /// first true one runs: remove, save then remove, zip inside the message, and zip to disk
        /// then remove.
        /// </summary>
        private readonly bool _isRemoveAttachments;
        private readonly bool _isRemoveAndSaveAttachments;
        private readonly bool _isCompressAttachments;
        private readonly bool _isRemoveAndCompressAttachments;
        /// <summary>
        /// When set, matching deleted or junk folders are recreated empty in the output instead of
        /// being copied; ShouldEmptyFolder decides which paths match.
        /// </summary>
        private readonly bool _emptyDeletedItemsFolder;
        private readonly bool _emptyJunkItemsFolder;
        /// <summary>
        /// Per-type switches read by ShouldApplyAttachmentAction. They decide which item types get
        /// reply trimming and the attachment action; items of unchecked types are still copied,
        /// unchanged.
        /// </summary>
        private readonly bool _isMailChecked;
        private readonly bool _isCalendarChecked;
        private readonly bool _isContactChecked;
        private readonly bool _isTaskChecked;
        private readonly bool _isJournalChecked;
        private readonly bool _isNoteChecked;
        private bool IsDateFilterApplied => _dateRanges != null && _dateRanges.Count > 0;

        /// <summary>
        /// Attachment size filter. With up-to, an attachment matches when its size is at most the
        /// limit; with more-than, it matches when its size is strictly greater. GetSizeLimitBytes
        /// turns the value and unit into bytes.
        /// </summary>
        private readonly bool _isFileSizeChecked;
        private readonly bool _isUpToChecked;
        private readonly bool _isMoreThanChecked;
        private readonly double _fileSizeValue;
        private readonly string _fileSizeUnit;

        /// <summary>
        /// Extension filter read from the free-text list in _fileTypes. Include makes listed
        /// extensions the matches; exclude makes every unlisted extension a match.
        /// </summary>
        private readonly bool _isFileTypeChecked;
        private readonly bool _isIncludeFileTypeChecked;
        private readonly bool _isExcludeFileTypeChecked;
        private readonly string _fileTypes;
        /// <summary>
        /// Turns duplicate skipping on, but an item is checked only when its category also has
        /// fields chosen in _selectedDuplicateFields.
        /// </summary>
        private readonly bool _skipDuplicateItems;
        /// <summary>
        /// Reply trimming runs only for items that also receive an attachment action, because it
        /// sits inside that branch of ProcessFolderItems.
        /// </summary>
        private readonly bool _removeRepliedMailText;
        public RelayCommand HomeCommand { get; set; }
        public RelayCommand OpenDestinationPathCommand { get; set; }
        public RelayCommand StopCommand { get; set; }

        private bool _setPasswordToPst = false;
        public bool setPasswordToPst = false;

        /// <summary>
        /// Holds the keys of items already copied from the current PST. It is cleared at the start
        /// of each file, so an item repeated across folders of one file is skipped, but a repeat in
        /// another file is not. Keys arrive already lowercased from GetDuplicateKey.
        /// </summary>
        private readonly HashSet<string> _duplicateChecker = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #region properties
        private string _destinationPath;
        public string DestinationPath
        {
            get => _destinationPath;
            set
            {
                _destinationPath = value;
                OnPropertyChanged(nameof(DestinationPath));
            }
        }

        private string _currentFileName = "";
        public string CurrentFileName
        {
            get => _currentFileName;
            set => SetProperty(ref _currentFileName, value);
        }

        private int _processedCount;
        public int ProcessedCount
        {
            get => _processedCount;
            set => SetProperty(ref _processedCount, value);
        }

        private double _progress;
        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public bool SetPasswordToPst
        {
            get => _setPasswordToPst;
            set => SetProperty(ref _setPasswordToPst, value);
        }


        private string _status = "Processing...";
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }
        /// <summary>
        /// The whole run uses this one cancellation source. StopCommand cancels it and nothing
        /// replaces it, so once stopped, this view model does not start processing again.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        #endregion

        /// <summary>
        /// Null date ranges and a null duplicate field map become empty collections, so later
        /// checks need no null tests. The worker starts with Task.Run before the grid rows are
        /// loaded. ProcessCompressAsync skips any file whose row it cannot find.
        /// </summary>
        public CompressViewModel(List<PstFile> selectedFiles, ObservableCollection<SourceNode> nodes, string destinationPath,
          bool isRemoveAttachments, bool isRemoveAndSaveAttachments, bool isCompressAttachments, bool isRemoveAndCompressAttachments,
          bool emptyDeletedItemsFolder, bool emptyJunkItemsFolder,
          bool isMailChecked, bool isCalendarChecked, bool isContactChecked, bool isTaskChecked, bool isJournalChecked, bool isNoteChecked, List<PSTCompress.ViewModels.SummaryViewModel.DateRangeModel> dateRanges, bool isFileSizeChecked, bool isUpToChecked, bool isMoreThanChecked, double fileSizeValue,
          string fileSizeUnit, bool isFileTypeChecked, bool isIncludeFileTypeChecked, bool isExcludeFileTypeChecked, string fileTypes, bool skipDuplicateItems,
          bool removeRepliedMailText, Dictionary<string, List<string>> selectedDuplicateFields)
        {
            _selectedFiles = selectedFiles;
            _nodes = nodes;
            _destinationPath = destinationPath;

            _isRemoveAttachments = isRemoveAttachments;
            _isRemoveAndSaveAttachments = isRemoveAndSaveAttachments;
            _isCompressAttachments = isCompressAttachments;
            _isRemoveAndCompressAttachments = isRemoveAndCompressAttachments;
            _emptyDeletedItemsFolder = emptyDeletedItemsFolder;
            _emptyJunkItemsFolder = emptyJunkItemsFolder;
            _isMailChecked = isMailChecked;
            _isCalendarChecked = isCalendarChecked;
            _isContactChecked = isContactChecked;
            _isTaskChecked = isTaskChecked;
            _isJournalChecked = isJournalChecked;
            _isNoteChecked = isNoteChecked;
            _dateRanges = dateRanges ?? new List<PSTCompress.ViewModels.SummaryViewModel.DateRangeModel>();
            _isFileSizeChecked = isFileSizeChecked;
            _isUpToChecked = isUpToChecked;
            _isMoreThanChecked = isMoreThanChecked;
            _fileSizeValue = fileSizeValue;
            _fileSizeUnit = fileSizeUnit;
            _isFileTypeChecked = isFileTypeChecked;
            _isIncludeFileTypeChecked = isIncludeFileTypeChecked;
            _isExcludeFileTypeChecked = isExcludeFileTypeChecked;
            _fileTypes = fileTypes;
            _skipDuplicateItems = skipDuplicateItems;
            _removeRepliedMailText = removeRepliedMailText;
            _selectedDuplicateFields = selectedDuplicateFields ?? new Dictionary<string, List<string>>();
            // Switches the main window back to the home page only after the user answers Yes.
            HomeCommand = new RelayCommand((o) =>
            {
                // Ask confirmation
                var result = System.Windows.MessageBox.Show(
                    "Do you want to go back to Home?",
                    CToolDetails.ToolName,
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question
                );
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    MainViewModel.Instance.CurrentView = MainViewModel.Instance.HomePage;
                }
            });
            OpenDestinationPathCommand = new RelayCommand(OpenDestinationPath);

            // Cancellation is cooperative. The worker sees it at its next token check, which
            // happens before each file, each folder and each message, so the message in progress
            // finishes first.
            StopCommand = new RelayCommand((o) =>
            {
                var result = System.Windows.MessageBox.Show(
                    "Are you sure you want to stop the process?",
                    CToolDetails.ToolName,
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Question
                );

                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    Status = "Stopping...";
                    _cts.Cancel();
                }
            });

            // The task is discarded. ProcessCompressAsync handles its own exceptions and reports
            // them through Status and message boxes.
            _ = Task.Run(ProcessCompressAsync);
            LoadSelectedFilesInGrid();
        }
        /// <summary>
        /// Runs synchronously on the UI thread because ProcessedFiles is an ObservableCollection
        /// shown in the grid. Each selected file gets a zeroed row with status Pending.
        /// </summary>
        private void LoadSelectedFilesInGrid()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ProcessedFiles.Clear();

                foreach (var file in _selectedFiles.Where(x => x.IsSelected))
                {
                    _duplicateChecker.Clear();
                    ProcessedFiles.Add(new ProcessedFileInfo
                    {
                        FileName = file.FileName,
                        SuccessCount = 0,
                        FailCount = 0,
                        AttachmentCount = 0,
                        DuplicateItems = 0,
                        Status = "Pending"
                    });
                }
            });
        }

        /// <summary>
        /// Sums ItemCount over the selected folder nodes of every file; this total is the
        /// denominator of Progress. On any exception it logs and returns 0, and
        /// ProcessCompressAsync then stops with the select-a-folder message.
        /// </summary>
        private int GetTotalSelectedItems()
        {
            try
            {
                int count = 0;

                foreach (var node in _nodes)
                {
                    count += CountItems(node);
                }
                return count;
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message, 233, "GetTotalSelectedItems");
                return 0;
            }


        }

        /// <summary>
        /// Adds a node's ItemCount only when the node has a FolderPath and is selected, then always
        /// recurses. A selected subfolder under an unselected parent therefore still counts.
        /// Example: unselected Inbox (40) with a selected child Sub (10), plus a selected Sent (5),
        /// gives 15.
        /// </summary>
        private int CountItems(SourceNode node)
        {
            int count = 0;

            // ✅ ONLY count when actual folder
            if (!string.IsNullOrWhiteSpace(node.FolderPath))
            {
                if (node.IsSelected)
                {
                    count += node.ItemCount;

                }
            }

            foreach (var child in node.Children)
            {
                count += CountItems(child);
            }

            return count;
        }

        /// <summary>
        /// Creates the folder if it is missing, then lets the shell open the path. Any failure
        /// shows a message instead of throwing out of the command.
        /// </summary>
        private void OpenDestinationPath(object obj)
        {
            try
            {
                if (!Directory.Exists(DestinationPath))
                {
                    Directory.CreateDirectory(DestinationPath);
                }

                Process.Start(new ProcessStartInfo()
                {
                    FileName = DestinationPath,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Unable to open destination path.\n",
                CToolDetails.ToolName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }
        }

        private bool _isProcessing = true;
        public bool IsProcessing
        {
            get => _isProcessing;
            set => SetProperty(ref _isProcessing, value);
        }

        private bool _isCompleted;
        public bool IsCompleted
        {
            get => _isCompleted;
            set => SetProperty(ref _isCompleted, value);
        }

        /// <summary>
        /// Returns the selected folder paths that begin with this PST's own path, compared
        /// case-insensitively and without repeats. ProcessCompressAsync cuts that prefix off to get
        /// the path inside the PST.
        /// </summary>
        private List<string> GetSelectedFolderPathsForPst(string pstPath)
        {
            var result = new List<string>();

            foreach (var root in _nodes)
            {
                CollectSelectedFolders(root, pstPath, result);
            }

            return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Recurses through every node, selected or not, and adds only selected nodes whose
        /// FolderPath starts with pstPath.
        /// </summary>
        private void CollectSelectedFolders(SourceNode node, string pstPath, List<string> result)
        {
            if (!string.IsNullOrWhiteSpace(node.FolderPath) &&
                node.FolderPath.StartsWith(pstPath, StringComparison.OrdinalIgnoreCase) &&
                node.IsSelected)
            {
                result.Add(node.FolderPath);
            }

            foreach (var child in node.Children)
            {
                CollectSelectedFolders(child, pstPath, result);
            }
        }

        /// <summary>
        /// Walks a backslash-separated path one segment at a time from the root. It returns null as
        /// soon as a segment is missing, and an empty path returns the root itself. Example:
        /// "Inbox\Sub" goes Root, then Inbox, then Sub.
        /// </summary>
        private FolderInfo GetFolderByPath(FolderInfo rootFolder, string relativePath)
        {
            var currentFolder = rootFolder;

            foreach (var part in relativePath.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            {
                currentFolder = currentFolder.GetSubFolder(part);

                if (currentFolder == null)
                    return null;
            }

            return currentFolder;
        }

        /// <summary>
        /// Makes the same walk as GetFolderByPath but adds any missing segment. Calling it twice
        /// for one path reuses the folders made the first time, and sibling paths share their
        /// parent folders.
        /// </summary>
        private FolderInfo GetOrCreateOutputFolder(FolderInfo rootFolder, string relativePath)
        {
            var currentFolder = rootFolder;

            foreach (var part in relativePath.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            {
                var existingFolder = currentFolder.GetSubFolder(part);

                currentFolder = existingFolder ?? currentFolder.AddSubFolder(part);
            }

            return currentFolder;
        }

        /// <summary>
        /// Copies the messages of this one folder only; subfolders arrive as their own selected
        /// paths. Cancellation is rethrown at both catch levels so it reaches ProcessCompressAsync.
        /// Any other error is counted and logged per message, or counted and logged once for the
        /// whole folder, and the run moves on.
        /// </summary>
        private void ProcessFolderItems(
            PersonalStorage inputPst,
            FolderInfo inputFolder,
            FolderInfo outputFolder,
            ProcessedFileInfo gridRow,
            int totalItems)
        {
            try
            {
                // Licence status is read again for every folder. Under a trial, savedCount caps
                // each folder at 20 copied items.
                var license = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                ToolVersion version = license.GetLicenceStatus(150000);
                ApplyFolderContainerClass(inputFolder, outputFolder);
                int savedCount = 0;
                var messages = inputFolder.EnumerateMessages().ToList();

                foreach (var info in messages)
                {
                    try
                    {
                        if (version == ToolVersion.Trial && savedCount >= 20)
                            break;

                        _cts.Token.ThrowIfCancellationRequested();

                        // Each extracted message is disposed once it has been added or skipped.
                        using (var msg = inputPst.ExtractMessage(info))
                        {
                            // DATE FILTER
                            if (IsDateFilterApplied && !IsWithinSelectedDateRange(msg))
                            {
                                // Items outside every date range are dropped here. They are not
                                // counted in ProcessedCount or in any grid counter.
                                continue;
                            }

                            bool duplicateApplicable = IsDuplicateFilterApplicableForItem(msg);
                            bool isDuplicate = false;
                            string duplicateKey = null;

                            // The first item with a given key is copied and then recorded; later
                            // items with the same key are marked as duplicates. An empty key means
                            // no selected field had a value, so the item is neither checked nor
                            // recorded.
                            if (_skipDuplicateItems && duplicateApplicable)
                            {
                                duplicateKey = GetDuplicateKey(msg);

                                if (!string.IsNullOrWhiteSpace(duplicateKey))
                                {
                                    if (_duplicateChecker.Contains(duplicateKey))
                                    {
                                        isDuplicate = true;
                                    }
                                }
                            }

                            // Duplicate UI update
                            if (isDuplicate)
                            {
                                // A duplicate still advances ProcessedCount, so Progress reflects
                                // it. Example: 400 total items with 100 processed gives 25.
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    gridRow.DuplicateItems++;

                                    ProcessedCount++;
                                    Progress =
                                        totalItems == 0 ? 0 : Math.Min(100, (ProcessedCount * 100.0) / totalItems);
                                });

                                continue;
                            }

                            // ATTACHMENT ACTION APPLY
                            bool shouldApplyAttachmentAction = ShouldApplyAttachmentAction(msg);
                            // The count is taken before any removal or zipping. It records how
                            // many attachments matched the filters, or all of them when no size or
                            // type filter is on.
                            int attachmentCount =
                                shouldApplyAttachmentAction ? GetMatchedAttachmentCount(msg) : 0;

                            if (shouldApplyAttachmentAction)
                            {
                                // If reply trimming or the attachment action throws, the item is
                                // counted as failed and is not written to the output.
                                try
                                {
                                    //Remove reply text 
                                    if(_removeRepliedMailText) RemoveReplyText(msg);
                                    // Save-then-remove writes the matching attachments to disk
                                    // before stripping them. Compress replaces them with zip
                                    // attachments inside the message. The last mode zips them to
                                    // disk and then strips them.
                                    if (_isRemoveAttachments)
                                    {
                                        RemoveOnlyMatchedAttachments(msg);
                                    }
                                    else if (_isRemoveAndSaveAttachments)
                                    {
                                        SaveAttachments(msg, gridRow.FileName, false);
                                        RemoveOnlyMatchedAttachments(msg);
                                    }
                                    else if (_isCompressAttachments)
                                    {
                                        CompressAttachmentsInsideMessage(msg);
                                    }
                                    else if (_isRemoveAndCompressAttachments)
                                    {
                                        SaveAttachments(msg, gridRow.FileName, true);
                                        RemoveOnlyMatchedAttachments(msg);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CLogger.GetObject().WriteLog(ex.ToString(), 742, "ProcessFolderItems");
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        gridRow.FailCount++;
                                    });

                                    continue;
                                }
                            }
                            // SAVE MESSAGE
                            outputFolder.AddMessage(msg);
                            if (!string.IsNullOrWhiteSpace(duplicateKey))
                                _duplicateChecker.Add(duplicateKey);
                            // Items whose type is unchecked reach this point unchanged. savedCount
                            // counts only messages actually added, so date-filtered items and
                            // duplicates do not use up the trial allowance.
                            savedCount++;
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                gridRow.SuccessCount++;
                                gridRow.AttachmentCount += attachmentCount;

                                ProcessedCount++;
                                // Progress is a percentage capped at 100, and it stays 0 when
                                // totalItems is 0, which avoids dividing by zero.
                                Progress =
                                    totalItems == 0
                                        ? 0
                                        : Math.Min(100, (ProcessedCount * 100.0) / totalItems);
                            });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation must pass through the per-message catch below, so that the
                        // loop ends instead of counting a failure.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            gridRow.FailCount++;
                        });
                        CLogger.GetObject().WriteLog(ex.Message, 779, "ProcessFolderItems");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    gridRow.FailCount++;
                });
                CLogger.GetObject().WriteLog(ex.Message, 789, "ProcessFolderItems");
            }
        }

        /// <summary>
        /// Writes each matching, non-empty attachment under DestinationPath\&lt;PST
        /// name&gt;_Attachments\&lt;subject&gt;, either as the raw file or as a single-entry zip.
        /// Messages that share a subject share one folder, and a file of the same name already
        /// there is kept: the new one takes the first free "name (n)" instead.
        /// </summary>
        private void SaveAttachments(MapiMessage msg, string pstFileName, bool compress)
        {
            if (msg.Attachments == null || msg.Attachments.Count == 0)
                return;

            string pstNameWithoutExt =
                System.IO.Path.GetFileNameWithoutExtension(pstFileName);

            string baseFolder =
                System.IO.Path.Combine(DestinationPath, pstNameWithoutExt + "_Attachments");

            System.IO.Directory.CreateDirectory(baseFolder);

            // A blank subject becomes No_Subject, and characters that are invalid in file names
            // become underscores.
            string subjectFolderName = MakeSafeFileName(
                string.IsNullOrWhiteSpace(msg.Subject) ? "No_Subject" : msg.Subject);

            string subjectFolderPath =
                System.IO.Path.Combine(baseFolder, subjectFolderName);

            System.IO.Directory.CreateDirectory(subjectFolderPath);

            for (int i = 0; i < msg.Attachments.Count; i++)
            {
                var attachment = msg.Attachments[i];

                // Index i is passed so that an unnamed attachment gets the same Attachment_n name
                // the filters use.
                if (!IsAttachmentMatched(attachment, i))
                    continue;

                string fileName = GetAttachmentFileName(attachment, i);
                string safeFileName = MakeSafeFileName(fileName);

                byte[] attachmentBytes = attachment.BinaryData;

                if (attachmentBytes == null || attachmentBytes.Length == 0)
                {
                    CLogger.GetObject().WriteLog(
                        $"Attachment skipped because BinaryData is null/empty | Subject={msg.Subject} | Attachment={safeFileName}", 825, "SaveAttachments");
                    continue;
                }

                if (compress)
                {
                    // The zip is named after the attachment without its extension. Example:
                    // report.pdf gives report.zip, which holds report.pdf.
                    string zipFilePath = GetFreeFilePath(
                        subjectFolderPath,
                        System.IO.Path.GetFileNameWithoutExtension(safeFileName) + ".zip");

                    CreateZipFromBytes(zipFilePath, safeFileName, attachmentBytes);
                }
                else
                {
                    string normalFilePath = GetFreeFilePath(subjectFolderPath, safeFileName);
                    System.IO.File.WriteAllBytes(normalFilePath, attachmentBytes);
                }
            }
        }

        /// <summary>
        /// Replaces every matching attachment with a zip of itself. When no size or type filter is
        /// set, every attachment matches. Attachments with empty data are left as they are.
        /// </summary>
        private void CompressAttachmentsInsideMessage(MapiMessage msg)
        {
            if (msg.Attachments == null || msg.Attachments.Count == 0)
                return;

            // Collect compressed attachments
            var compressedAttachments = new List<(string FileName, byte[] Bytes)>();

            // 🔥 reverse loop (VERY IMPORTANT)
            for (int i = msg.Attachments.Count - 1; i >= 0; i--)
            {
                // Walking from the last index down keeps the indexes of unvisited attachments
                // valid after RemoveAt.
                var attachment = msg.Attachments[i];

                if (!IsAttachmentMatched(attachment, i))
                    continue;

                string fileName = GetAttachmentFileName(attachment, i);
                string safeFileName = MakeSafeFileName(fileName);

                byte[] attachmentBytes = attachment.BinaryData;

                if (attachmentBytes == null || attachmentBytes.Length == 0)
                {
                    CLogger.GetObject().WriteLog(
                        $"Attachment skipped from compression because BinaryData is null/empty | Subject={msg.Subject} | Attachment={safeFileName}", 866, "CompressAttachmentsInsideMessage");
                    continue;
                }

                // Compress safely
                byte[] zipBytes = CreateZipBytes(safeFileName, attachmentBytes);
                string zipFileName = System.IO.Path.GetFileNameWithoutExtension(safeFileName) + ".zip";

                compressedAttachments.Add((zipFileName, zipBytes));

                // 🔥 remove original attachment
                msg.Attachments.RemoveAt(i);
            }

            // Add compressed attachments
            foreach (var item in compressedAttachments)
            {
                // The zips are added after the loop, so they are never revisited or matched again.
                // They are appended at the end, in reverse of their original order.
                msg.Attachments.Add(item.FileName, item.Bytes);             
            } 
        }
        /// <summary>
        /// Builds a one-entry zip in memory. leaveOpen is true, and the archive is disposed before
        /// ToArray, because the zip's central directory is written only on dispose and the stream
        /// must still be readable afterwards. An empty name or empty bytes throw.
        /// </summary>
        private byte[] CreateZipBytes(string fileName, byte[] fileBytes)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("File name is required.", nameof(fileName));

            if (fileBytes == null || fileBytes.Length == 0)
                throw new ArgumentException("File bytes are null or empty.", nameof(fileBytes));

            using (var ms = new MemoryStream())
            {
                using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    var entry = archive.CreateEntry(fileName, CompressionLevel.Optimal);

                    using (var entryStream = entry.Open())
                    {
                        entryStream.Write(fileBytes, 0, fileBytes.Length);
                    }
                }

                return ms.ToArray();
            }
        }
        /// <summary>
        /// Writes a one-entry zip straight to disk; FileMode.Create replaces an existing file at
        /// the same path.
        /// </summary>
        private void CreateZipFromBytes(string zipPath, string fileName, byte[] fileBytes)
        {
            using (var zipToCreate = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
            using (var archive = new ZipArchive(zipToCreate, ZipArchiveMode.Create))
            {
                var entry = archive.CreateEntry(fileName, CompressionLevel.Optimal);

                using (var entryStream = entry.Open())
                {
                    entryStream.Write(fileBytes, 0, fileBytes.Length);
                }
            }
        }

        /// <summary>
        /// Returns folder\fileName, or the first free "name (n).ext" beside it when that file
        /// exists. Example: a second report.pdf becomes "report (1).pdf".
        /// </summary>
        private static string GetFreeFilePath(string folder, string fileName)
        {
            string path = System.IO.Path.Combine(folder, fileName);
            for (int n = 1; System.IO.File.Exists(path); n++)
                path = System.IO.Path.Combine(folder,
                    $"{System.IO.Path.GetFileNameWithoutExtension(fileName)} ({n}){System.IO.Path.GetExtension(fileName)}");
            return path;
        }
        /// <summary>
        /// Prefers LongFileName, then FileName, then a 1-based placeholder. Example: index 0 with
        /// neither name set gives Attachment_1.
        /// </summary>
        private string GetAttachmentFileName(MapiAttachment attachment, int index)
        {
            string fileName = attachment.LongFileName;

            if (string.IsNullOrWhiteSpace(fileName))
                fileName = attachment.FileName;

            if (string.IsNullOrWhiteSpace(fileName))
                fileName = $"Attachment_{index + 1}";

            return fileName;
        }

        /// <summary>
        /// Replaces each character that GetInvalidFileNameChars reports with an underscore.
        /// Example: "Re: Q1/Q2" becomes "Re_ Q1_Q2". The input must not be null.
        /// </summary>
        private string MakeSafeFileName(string name)
        {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            return name;
        }

        /// <summary>
        /// Compares the trimmed, lowercased path inside the PST against fixed folder names,
        /// matching the folder itself or anything below it. Example with deleted-items emptying on:
        /// "Deleted Items\Old" matches, but "Deleted Items Archive" does not, because a child must
        /// follow a backslash.
        /// </summary>
        private bool ShouldEmptyFolder(string relativePath)
        {
            string normalizedPath = relativePath.Trim().ToLowerInvariant();

            if (_emptyDeletedItemsFolder)
            {
                if (normalizedPath == "deleted items" ||
                    normalizedPath.StartsWith("deleted items\\") ||
                    normalizedPath == "deleted" ||
                    normalizedPath.StartsWith("deleted\\"))
                {
                    return true;
                }
            }


            if (_emptyJunkItemsFolder)
            {
                if (normalizedPath == "junk email" ||
                    normalizedPath.StartsWith("junk email\\") ||
                    normalizedPath == "junk items" ||
                    normalizedPath.StartsWith("junk items\\") ||
                    normalizedPath == "junk" ||
                    normalizedPath.StartsWith("junk\\"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the item's type to its checkbox. A null message, or any type outside the six
        /// listed, gets no reply trimming or attachment action but is still copied.
        /// </summary>
        private bool ShouldApplyAttachmentAction(MapiMessage msg)
        {
            if (msg == null)
                return false;

            switch (msg.SupportedType)
            {
                case MapiItemType.Message:
                    return _isMailChecked;

                case MapiItemType.Calendar:
                    return _isCalendarChecked;

                case MapiItemType.Contact:
                    return _isContactChecked;

                case MapiItemType.Task:
                    return _isTaskChecked;

                case MapiItemType.Journal:
                    return _isJournalChecked;

                case MapiItemType.Note:
                    return _isNoteChecked;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each range covers whole days: the end is moved to the last tick of its end day. Example:
        /// a range from day 1 to day 3 of a month accepts anything from 00:00 on day 1 through
        /// 23:59:59.9999999 on day 3.
        /// </summary>
        private bool IsWithinSelectedDateRange(MapiMessage msg)
        {
            if (_dateRanges == null || _dateRanges.Count == 0)
                return true;

            DateTime itemDate = GetItemDate(msg);

            foreach (var range in _dateRanges)
            {
                DateTime start = range.StartDate.Date;
                DateTime end = range.EndDate.Date
                                          .AddDays(1)
                                          .AddTicks(-1);

                if (itemDate >= start && itemDate <= end)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tries a per-type date first: delivery or submit time for mail, and the creation time
        /// property for calendar, task and journal items. Any exception in that step is swallowed
        /// so the general fallback runs: delivery time, then submit time, then DateTime.MinValue.
        /// Contacts and notes go straight to the fallback.
        /// </summary>
        private DateTime GetItemDate(MapiMessage msg)
        {
            if (msg == null)
                return DateTime.MinValue;

            try
            {
                switch (msg.SupportedType)
                {
                    case MapiItemType.Message:
                        if (msg.DeliveryTime != DateTime.MinValue)
                            return msg.DeliveryTime;
                        if (msg.ClientSubmitTime != DateTime.MinValue)
                            return msg.ClientSubmitTime;
                        break;

                    case MapiItemType.Calendar:
                        if (msg.Properties.ContainsKey(MapiPropertyTag.PR_CREATION_TIME))
                            return msg.Properties[MapiPropertyTag.PR_CREATION_TIME].GetDateTime();
                        break;

                    case MapiItemType.Task:
                        var task = msg.ToMapiMessageItem() as MapiTask;
                        if (task != null)
                        {
                            var prop = task.Properties[MapiPropertyTag.PR_CREATION_TIME];
                            if (prop != null)
                                return prop.GetDateTime();
                        }
                        break;

                    case MapiItemType.Journal:
                        var journal = msg.ToMapiMessageItem() as MapiJournal;
                        if (journal != null)
                        {
                            var prop = journal.Properties[MapiPropertyTag.PR_CREATION_TIME];
                            if (prop != null)
                                return prop.GetDateTime();
                        }
                        break;
                }
            }
            catch
            {
            }

            if (msg.DeliveryTime != DateTime.MinValue)
                return msg.DeliveryTime;

            if (msg.ClientSubmitTime != DateTime.MinValue)
                return msg.ClientSubmitTime;

            return DateTime.MinValue;
        }

        /// <summary>
        /// Negative values become 0. A unit of "GB" in any case multiplies by 1024³, and any other
        /// unit is treated as MB. Example: 2.5 MB gives 2,621,440 bytes; the cast drops fractions
        /// of a byte.
        /// </summary>
        private long GetSizeLimitBytes()
        {
            double value = Math.Max(0, _fileSizeValue);

            if (_fileSizeUnit.Equals("GB", StringComparison.OrdinalIgnoreCase))
            {
                return (long)(value * 1024 * 1024 * 1024);
            }

            return (long)(value * 1024 * 1024);  // default MB
        }

        /// <summary>
        /// An attachment matches when it passes both enabled filters. A disabled filter counts as
        /// passed, so with neither filter enabled every attachment matches. The size used is the
        /// length of BinaryData, or 0 when there is none.
        /// </summary>
        private bool IsAttachmentMatch(MapiAttachment attachment, int index)
        {
            bool sizeMatched = true;
            bool typeMatched = true;

            // 🔹 Size Filter
            if (_isFileSizeChecked)
            {
                long limitBytes = GetSizeLimitBytes();
                long attachmentSize = attachment.BinaryData?.Length ?? 0;

                // If the size filter is on but neither mode is set, sizeMatched stays true.
                if (_isUpToChecked)
                    sizeMatched = attachmentSize <= limitBytes;
                else if (_isMoreThanChecked)
                    sizeMatched = attachmentSize > limitBytes;
            }

            // 🔹 File Type Filter
            if (_isFileTypeChecked)
            {
                // The extension is taken without its dot and lowercased; a name with no extension
                // gives an empty string, which is never in the list. The list is rebuilt for every
                // attachment. Example: _fileTypes ".PDF, docx;txt" gives pdf, docx and txt, so
                // report.Pdf is contained.
                string extension = System.IO.Path
                    .GetExtension(GetAttachmentFileName(attachment, index))
                    .Trim()
                    .TrimStart('.')
                    .ToLowerInvariant();

                var allowedTypes = (_fileTypes ?? "")
                    .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim().TrimStart('.').ToLowerInvariant())
                    .Distinct()
                    .ToHashSet();

                bool contains = allowedTypes.Contains(extension);

                if (_isIncludeFileTypeChecked)
                    typeMatched = contains;
                else if (_isExcludeFileTypeChecked)
                    typeMatched = !contains;
            }

            return sizeMatched && typeMatched;
        }

        /// <summary>
        /// SaveAttachments and CompressAttachmentsInsideMessage call this name, while the removal
        /// and count methods call IsAttachmentMatch directly, so both paths share one rule.
        /// </summary>
        private bool IsAttachmentMatched(MapiAttachment attachment, int index)
        {
            return IsAttachmentMatch(attachment, index);
        }

        /// <summary>
        /// Builds a key from a type tag plus one prefixed part for each selected field that has a
        /// value, joined with | and lowercased. Example: a mail with only Subject chosen and
        /// subject "Hello   World" gives "mail|sub:hello world". If no selected field yields a
        /// part, only the tag remains and an empty string is returned.
        /// </summary>
        private string GetDuplicateKey(MapiMessage msg)
        {
            if (msg == null)
                return "";

            var parts = new List<string>();

            switch (msg.SupportedType)
            {
                case MapiItemType.Message:
                    parts.Add("MAIL");

                    if (IsDupFieldSelected("Mail", "Subject"))
                        AddPartIfValue(parts, "SUB:", msg.Subject);

                    if (IsDupFieldSelected("Mail", "Mail Body"))
                        AddPartIfValue(parts, "BODY:", msg.Body);

                    if (IsDupFieldSelected("Mail", "To"))
                        AddPartIfValue(parts, "TO:", msg.DisplayTo);

                    if (IsDupFieldSelected("Mail", "From"))
                        AddPartIfValue(parts, "FROM:", msg.SenderEmailAddress);

                    if (IsDupFieldSelected("Mail", "CC"))
                        AddPartIfValue(parts, "CC:", msg.DisplayCc);

                    if (IsDupFieldSelected("Mail", "BCC"))
                        AddPartIfValue(parts, "BCC:", msg.DisplayBcc);

                    if (IsDupFieldSelected("Mail", "Sender Name"))
                        AddPartIfValue(parts, "SENDER:", msg.SenderName);

                    if (IsDupFieldSelected("Mail", "Internet Message ID"))
                        AddPartIfValue(parts, "MSGID:", msg.InternetMessageId);

                    // Dates are formatted to the second, so two copies that differ only in
                    // milliseconds still match.
                    if (IsDupFieldSelected("Mail", "Sent Date") &&
                        msg.DeliveryTime != DateTime.MinValue)
                        parts.Add("DATE:" + msg.DeliveryTime.ToString("yyyy-MM-dd HH:mm:ss"));

                    // Only the attachment count enters the key, not names or content, and a
                    // message with no attachments adds no part.
                    if (IsDupFieldSelected("Mail", "Attachment") &&
                        msg.Attachments != null &&
                        msg.Attachments.Count > 0)
                        parts.Add("ATT:" + msg.Attachments.Count);

                    break;

                case MapiItemType.Contact:
                    parts.Add("CONTACT");

                    var contact = msg.ToMapiMessageItem() as MapiContact;

                    if (IsDupFieldSelected("Contact", "Full Name"))
                        AddPartIfValue(parts, "NAME:", contact?.NameInfo?.DisplayName);

                    if (IsDupFieldSelected("Contact", "Email Address"))
                        AddPartIfValue(parts, "EMAIL:", contact?.ElectronicAddresses?.Email1?.EmailAddress);

                    if (IsDupFieldSelected("Contact", "Mobile Number"))
                        AddPartIfValue(parts, "PHONE:", contact?.Telephones?.MobileTelephoneNumber);

                    if (IsDupFieldSelected("Contact", "Job Title"))
                        AddPartIfValue(parts, "JOB:", contact?.ProfessionalInfo?.Title);

                    if (IsDupFieldSelected("Contact", "Company"))
                        AddPartIfValue(parts, "COMPANY:", contact?.ProfessionalInfo?.CompanyName);

                    var birthdayProp = contact.Properties[MapiPropertyTag.PR_BIRTHDAY];

                    if (IsDupFieldSelected("Contact", "Birthday"))
                        AddPartIfValue(parts, "BIRTHDAY:", birthdayProp?.ToString());
                    if (IsDupFieldSelected("Contact", "Categories"))
                        AddPartIfValue(parts, "CAT:", GetCategoriesValue(msg));
                    break;

                case MapiItemType.Calendar:
                    parts.Add("CALENDAR");

                    var calendar = msg.ToMapiMessageItem() as MapiCalendar;

                    if (IsDupFieldSelected("Calendar", "Subject"))
                        AddPartIfValue(parts, "SUB:", msg.Subject);

                    if (IsDupFieldSelected("Calendar", "To"))
                        AddPartIfValue(parts, "TO:", msg.DisplayTo);

                    if (IsDupFieldSelected("Calendar", "CC"))
                        AddPartIfValue(parts, "CC:", msg.DisplayCc);

                    if (IsDupFieldSelected("Calendar", "BCC"))
                        AddPartIfValue(parts, "BCC:", msg.DisplayBcc);

                    if (IsDupFieldSelected("Calendar", "From"))
                        AddPartIfValue(parts, "FROM:", msg.SenderEmailAddress);

                    if (IsDupFieldSelected("Calendar", "Location"))
                        AddPartIfValue(parts, "LOC:", calendar?.Location);

                    if (IsDupFieldSelected("Calendar", "Categories"))
                        AddPartIfValue(parts, "CAT:", GetCategoriesValue(msg));

                    // The Start Date part comes from GetItemDate, which for calendar items reads
                    // the creation time property.
                    if (IsDupFieldSelected("Calendar", "Start Date"))
                    {
                        var start = GetItemDate(msg);
                        if (start != DateTime.MinValue)
                            parts.Add("START:" + start.ToString("yyyy-MM-dd HH:mm:ss"));
                    }

                    if (IsDupFieldSelected("Calendar", "Attachment") &&
                        msg.Attachments != null &&
                        msg.Attachments.Count > 0)
                        parts.Add("ATT:" + msg.Attachments.Count);

                    break;

                case MapiItemType.Task:
                    parts.Add("TASK");

                    var task = msg.ToMapiMessageItem() as MapiTask;

                    if (IsDupFieldSelected("Task", "Subject"))
                        AddPartIfValue(parts, "SUB:", msg.Subject);

                    if (IsDupFieldSelected("Task", "Body"))
                        AddPartIfValue(parts, "BODY:", msg.Body);

                    if (IsDupFieldSelected("Task", "Due Date") &&
                        task != null &&
                        task.DueDate != DateTime.MinValue)
                    {
                        parts.Add("DUE:" + task.DueDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    }

                    if (IsDupFieldSelected("Task", "Companies"))
                    {
                        AddPartIfValue(
                            parts,
                            "COMPANY:",
                            task?.Companies != null ? string.Join(";", task.Companies) : null);
                    }

                    if (IsDupFieldSelected("Task", "Status"))
                        AddPartIfValue(parts, "STATUS:", task != null ? task.Status.ToString() : null);

                    if (IsDupFieldSelected("Task", "Categories"))
                        AddPartIfValue(parts, "CAT:", GetCategoriesValue(msg));

                    if (IsDupFieldSelected("Task", "Start Date"))
                    {
                        var start = GetItemDate(msg);
                        if (start != DateTime.MinValue)
                            parts.Add("START:" + start.ToString("yyyy-MM-dd HH:mm:ss"));
                    }

                    if (IsDupFieldSelected("Task", "Attachment") &&
                        msg.Attachments != null &&
                        msg.Attachments.Count > 0)
                        parts.Add("ATT:" + msg.Attachments.Count);

                    break;

                case MapiItemType.Note:
                    parts.Add("NOTE");

                    if (IsDupFieldSelected("Notes", "Body"))
                        AddPartIfValue(parts, "BODY:", msg.Body);

                    if (IsDupFieldSelected("Notes", "Categories"))
                        AddPartIfValue(parts, "CAT:", GetCategoriesValue(msg));

                    if (IsDupFieldSelected("Notes", "Creation Date") &&
                        msg.DeliveryTime != DateTime.MinValue)
                        parts.Add("DATE:" + msg.DeliveryTime.ToString("yyyy-MM-dd HH:mm:ss"));

                    // Size is the body length in characters and is added even when it is 0.
                    // Selecting Size alone therefore always yields a key; for example, every empty
                    // note gives "note|size:0".
                    if (IsDupFieldSelected("Notes", "Size"))
                    {
                        int size = msg.Body?.Length ?? 0;
                        parts.Add($"SIZE:{size}");
                    }

                    break;

                case MapiItemType.Journal:
                    parts.Add("JOURNAL");

                    if (IsDupFieldSelected("Journals", "Subject"))
                        AddPartIfValue(parts, "SUB:", msg.Subject);

                    var journal = msg.ToMapiMessageItem() as MapiJournal;

                    if (IsDupFieldSelected("Journals", "Company"))
                        AddPartIfValue(
                            parts,
                            "COMPANY:",
                            journal?.Companies == null ? null : string.Join(";", journal.Companies));

                    if (IsDupFieldSelected("Journals", "Body"))
                        AddPartIfValue(parts, "BODY:", msg.Body);

                    if (IsDupFieldSelected("Journals", "Categories"))
                        AddPartIfValue(parts, "CAT:", GetCategoriesValue(msg));

                    if (IsDupFieldSelected("Journals", "Entry Types"))
                        AddPartIfValue(parts, "ENTRY:", journal?.Description);

                    if (IsDupFieldSelected("Journals", "Start"))
                    {
                        var start = GetItemDate(msg);
                        if (start != DateTime.MinValue)
                            parts.Add("START:" + start.ToString("yyyy-MM-dd HH:mm:ss"));
                    }

                    if (IsDupFieldSelected("Journals", "Attachment") &&
                        msg.Attachments != null &&
                        msg.Attachments.Count > 0)
                        parts.Add("ATT:" + msg.Attachments.Count);

                    break;
            }

            // nothing selected -> but type selected
            if (parts.Count == 1)
                return "";

            // The type tags keep keys of different item types apart, so a mail and a task with
            // equal subjects never collide. An unhandled type leaves parts empty and also yields
            // an empty key.
            return string.Join("|", parts)
                         .Trim()
                         .ToLowerInvariant();
        }

        /// <summary>
        /// Collapses every whitespace run, line breaks included, to one space, then trims and
        /// lowercases. Values that differ only in spacing or case therefore give equal parts.
        /// </summary>
        private string NormalizeDuplicateValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            value = Regex.Replace(value, @"\s+", " ");
            return value.Trim().ToLowerInvariant();
        }
        /// <summary>
        /// Field names compare ignoring case, and the category must be present as a key in the map.
        /// </summary>
        private bool IsDupFieldSelected(string category, string fieldName)
        {
            return _selectedDuplicateFields.ContainsKey(category) &&
                   _selectedDuplicateFields[category].Any(x =>
                       x.Equals(fieldName, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Duplicate checking applies only when the item's category has at least one field chosen;
        /// items of other types are copied without a check. The category keys here must match the
        /// ones used in GetDuplicateKey.
        /// </summary>
        private bool IsDuplicateFilterApplicableForItem(MapiMessage msg)
        {
            if (msg == null)
                return false;

            switch (msg.SupportedType)
            {
                case MapiItemType.Message:
                    return _selectedDuplicateFields.ContainsKey("Mail") &&
                           _selectedDuplicateFields["Mail"].Any();

                case MapiItemType.Contact:
                    return _selectedDuplicateFields.ContainsKey("Contact") &&
                           _selectedDuplicateFields["Contact"].Any();

                case MapiItemType.Calendar:
                    return _selectedDuplicateFields.ContainsKey("Calendar") &&
                           _selectedDuplicateFields["Calendar"].Any();

                case MapiItemType.Task:
                    return _selectedDuplicateFields.ContainsKey("Task") &&
                           _selectedDuplicateFields["Task"].Any();

                case MapiItemType.Note:
                    return _selectedDuplicateFields.ContainsKey("Notes") &&
                           _selectedDuplicateFields["Notes"].Any();

                case MapiItemType.Journal:
                    return _selectedDuplicateFields.ContainsKey("Journals") &&
                           _selectedDuplicateFields["Journals"].Any();

                default:
                    return false;
            }
        }

        /// <summary>
        /// With neither a size nor a type filter on, every attachment is removed. Otherwise only
        /// matches are removed, walking from the end so that RemoveAt does not shift the indexes
        /// still to be visited.
        /// </summary>
        private void RemoveOnlyMatchedAttachments(MapiMessage msg)
        {
            if (msg.Attachments == null || msg.Attachments.Count == 0)
                return;

            // If no size/file type filter selected -> remove all attachments
            if (!_isFileSizeChecked && !_isFileTypeChecked)
            {
                msg.Attachments.Clear();
                return;
            }

            for (int i = msg.Attachments.Count - 1; i >= 0; i--)
            {
                var attachment = msg.Attachments[i];

                if (IsAttachmentMatch(attachment, i))
                {
                    msg.Attachments.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Mirrors RemoveOnlyMatchedAttachments: it returns all attachments when no filter is on,
        /// and otherwise the number that match. The grid then counts exactly what is removed, saved
        /// or zipped.
        /// </summary>
        private int GetMatchedAttachmentCount(MapiMessage msg)
        {
            if (msg.Attachments == null || msg.Attachments.Count == 0)
                return 0;

            // If no file size/file type filter applied
            // remove all attachments => processed count all attachments
            if (!_isFileSizeChecked && !_isFileTypeChecked)
                return msg.Attachments.Count;

            int matchedCount = 0;

            for (int i = 0; i < msg.Attachments.Count; i++)
            {
                var attachment = msg.Attachments[i];

                if (IsAttachmentMatch(attachment, i))
                {
                    matchedCount++;
                }
            }

            return matchedCount;
        }

        /// <summary>
        /// Removing Reply Text from body
        /// </summary>
        private void RemoveReplyText(MapiMessage msg)
        {
            // Markers are tried in list order, not by position, and the body is cut before the
            // first marker found past the start. A match at index 0 is ignored, so a body that
            // begins with a marker is not emptied. Matching ignores case, a marker must start a
            // line, and "On " counts only with "wrote:" later on its line. Example:
            // "Thanks\nFrom: x" becomes "Thanks".
            if (string.IsNullOrWhiteSpace(msg.Body))
                return;

            string body = msg.Body;

            string[] markers =
            {
                "^-----Original Message-----",
                "^From:",
                "^On .*wrote:",
                "^Sent:"
            };

            foreach (var marker in markers)
            {
                var match = Regex.Match(body, marker, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                int idx = match.Success ? match.Index : -1;

                if (idx > 0)
                {
                    msg.Body = body.Substring(0, idx).Trim();
                    break;
                }
            }
        }

        /// <summary>
        /// Setting folder container class
        /// </summary>
        private void ApplyFolderContainerClass(FolderInfo sourceFolder, FolderInfo targetFolder)
        {
            // Chooses the output folder's class from the source folder name first, then keeps the
            // source class, then falls back to IPF.Note. Checks run in order, so "Calendar notes"
            // becomes IPF.Appointment. A failure is logged, and the folder is still filled
            // afterwards.
            try
            {
                string folderName = sourceFolder.DisplayName?.Trim().ToLower() ?? "";

                string containerClass = sourceFolder.ContainerClass;

                if (folderName.Contains("calendar") || folderName.Contains("appointment"))
                    containerClass = "IPF.Appointment";
                else if (folderName.Contains("contact"))
                    containerClass = "IPF.Contact";
                else if (folderName.Contains("task") || folderName.Contains("to-do"))
                    containerClass = "IPF.Task";
                else if (folderName.Contains("note"))
                    containerClass = "IPF.StickyNote";
                else if (folderName.Contains("journal"))
                    containerClass = "IPF.Journal";
                else if (string.IsNullOrWhiteSpace(containerClass))
                    containerClass = "IPF.Note";

                targetFolder.ChangeContainerClass(containerClass);
            }
            catch (Exception ex)
            {
                CLogger.GetObject().WriteLog(ex.Message, 1651, "ApplyFolderContainerClass");
            }
        }

        /// <summary>
        /// Skips blank values both before and after normalising, so a missing field adds nothing
        /// rather than a bare prefix.
        /// </summary>
        private void AddPartIfValue(List<string> parts, string prefix, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;

            value = NormalizeDuplicateValue(value);

            if (!string.IsNullOrWhiteSpace(value))
                parts.Add(prefix + value);
        }

        /// <summary>
        /// Categories are joined with ; in their stored order, so the same categories in a
        /// different order give a different part.
        /// </summary>
        private string GetCategoriesValue(MapiMessage msg)
        {
            return msg.Categories != null && msg.Categories.Length > 0
                ? string.Join(";", msg.Categories)
                : "";
        }

        /// <summary>
        /// Runs the whole job on a thread-pool thread: licence gate, progress reset, destination
        /// and item-count checks, then one output PST per selected file. UI-bound state is changed
        /// through the dispatcher. Cancellation ends in the outer handler, which marks every row as
        /// stopped. Other errors inside a file mark that row Failed, and the loop goes on to the
        /// next file.
        /// </summary>
        private async Task ProcessCompressAsync()
        {
            try
            {
                var license = new LicenseController(CToolDetails.ToolId, CToolDetails.ToolName);
                ToolVersion version = license.GetLicenceStatus(150000);
                
                // A paid licence whose module is expired or almost expired stops the run before
                // anything is written. Trial mode only shows a warning and relies on the 20-item
                // cap in ProcessFolderItems.
                if (version == ToolVersion.Paid)
                {
                    ModuleStatus moduleStatus = license.GetModuleStatus(CToolDetails.ModuleId, CToolDetails.ModuleName);
                    if (moduleStatus == ModuleStatus.Expired)
                    {
                        System.Windows.MessageBox.Show("Your Solrevo PST Compress license is no longer valid. Please renew your license to continue using the Software.",
               CToolDetails.ToolName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        return;
                    }
                    else if (moduleStatus == ModuleStatus.AlmostExpired)
                    {
                        System.Windows.MessageBox.Show("Renew now to restore full access and continue Compressing PST file(s) without interruption.",
                            CToolDetails.ToolName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        return;
                    }
                }
                if (version == ToolVersion.Trial)
                {
                    System.Windows.MessageBox.Show("You are using trial mode of the Software. It will Compress only 20 items per folder of PST file(s).",
                        CToolDetails.ToolName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }

                // Progress and status are reset on the UI thread. The call is awaited so the reset
                // lands before work starts.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    IsProcessing = true;
                    IsCompleted = false;
                    Status = "Processing...";

                    Progress = 0;
                    ProcessedCount = 0;
                    
                });


                // An empty destination ends the run here, and a missing destination folder is
                // created.
                if (string.IsNullOrWhiteSpace(DestinationPath))
                {
                    System.Windows.MessageBox.Show("Please select destination path.", CToolDetails.ToolName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }

                if (!Directory.Exists(DestinationPath))
                    Directory.CreateDirectory(DestinationPath);


                int totalItems = GetTotalSelectedItems();

                if (totalItems <= 0)
                {
                    System.Windows.MessageBox.Show("Please select at least one folder or subfolder.",
                        CToolDetails.ToolName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return;
                }

                bool allFailed = true;
                var selectedFiles = _selectedFiles.Where(x => x.IsSelected).ToList();

                foreach (var pstFile in selectedFiles)
                {
                    // Duplicate detection is scoped to one PST file.
                    _duplicateChecker.Clear();
                    _cts.Token.ThrowIfCancellationRequested();


                    // Rows are filled in the order of the selected files, so a file's row is found
                    // by its index; a file without a row is skipped.
                    var gridRow = ProcessedFiles.ElementAtOrDefault(selectedFiles.IndexOf(pstFile));
                    if (gridRow == null) continue;

                    await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        CurrentFileName = pstFile.FileName;
                        gridRow.Status = "Processing";
                    });
                    
                    // The output name is the source name without its extension, plus Compressed_
                    // and a local timestamp to the second. Example: box.pst gives
                    // boxCompressed_<yyyyMMdd_HHmmss>.pst. An existing file with that name is
                    // deleted first.
                    string fileName =
                        System.IO.Path.GetFileNameWithoutExtension(pstFile.FileName)
                        + $"Compressed_{DateTime.Now:yyyyMMdd_HHmmss}.pst";

                    string outputFilePath =
                        System.IO.Path.Combine(DestinationPath, fileName);
                    if (System.IO.File.Exists(outputFilePath))
                    {
                        System.IO.File.Delete(outputFilePath);
                    }

                    try
                    {
                        string message = "This version only allowed limited files";
                        // If the licence refuses this file, its message is shown and the loop
                        // ends, leaving later files unprocessed; the summary below still runs.
                        var result = license.GetItemStatusOnAddItem(CToolDetails.ModuleId, CToolDetails.ModuleName, pstFile.Path, ref message);
                        if (result == ItemStatus.ItemNotExist)
                        {
                            System.Windows.MessageBox.Show(message, CToolDetails.ToolTile,
                                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            break;
                        }
                        // Both stores are disposed when this try block is left, whether it
                        // succeeds or throws.
                        using var inputPst = Aspose.Email.Storage.Pst.PersonalStorage
                            .FromFile(pstFile.Path);

                        using var outputPst = Aspose.Email.Storage.Pst.PersonalStorage
                            .Create(outputFilePath, FileFormatVersion.Unicode);

                        string rootFolderName =
                            System.IO.Path.GetFileNameWithoutExtension(outputFilePath);

                        // The output root display name is the output file name without .pst.
                        outputPst.Store.ChangeDisplayName(rootFolderName);

                        var selectedFolderPaths = GetSelectedFolderPathsForPst(pstFile.Path);

                        foreach (var selectedPath in selectedFolderPaths)
                        {
                            _cts.Token.ThrowIfCancellationRequested();

                            // Example: with the PST at D:\box.pst and a folder path of
                            // D:\box.pst\Inbox\Sub, the relative path is Inbox\Sub.
                            string relativePath =
                                selectedPath.Substring(pstFile.Path.Length)
                                            .TrimStart('\\');

                            var inputFolder =
                                GetFolderByPath(inputPst.RootFolder, relativePath);

                            // A path that does not exist in the source is skipped without counting
                            // anything.
                            if (inputFolder == null)
                                continue;

                            // For a deleted or junk path, only its top-level folder is created,
                            // empty, and none of its items are copied. Example: "Deleted
                            // Items\Old" yields an empty "Deleted Items" in the output.
                            if (ShouldEmptyFolder(relativePath))
                            {
                                string topFolderName =
                                    relativePath.Split('\\')[0];

                                GetOrCreateOutputFolder(
                                    outputPst.RootFolder,
                                    topFolderName);

                                continue;
                            }

                            var outputFolder =
                                GetOrCreateOutputFolder(
                                    outputPst.RootFolder,
                                    relativePath);

                            ProcessFolderItems(
                                inputPst,
                                inputFolder,
                                outputFolder,
                                gridRow,
                                totalItems);
                        }
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            gridRow.Status = "Completed";
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            gridRow.Status = "Stopped by User";
                        });

                        throw;
                    }
                    catch (Exception ex)
                    {
                        // An error raised while a stop is pending is reported as a stop, not a
                        // failure, so the outer handler takes the stopped path.
                        if (_cts.IsCancellationRequested)
                        {
                            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                gridRow.Status = "Stopped by User";
                            });

                            throw new OperationCanceledException();
                        }

                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            gridRow.FailCount++;
                            gridRow.Status = "Failed";


                        });
                        CLogger.GetObject().WriteLog(ex.Message, 487, "ProcessCompressAsync");
                    }
                }

                // The run counts as failed only when every row ended Failed. Otherwise the
                // Completed status and the success message need every row Completed. Example: 3
                // files with 2 failed report a partial run with some files not compressed.
                allFailed = ProcessedFiles.Any() &&
                ProcessedFiles.All(x => x.Status == "Failed");
                bool allCompleted = ProcessedFiles.All(x => x.Status == "Completed");


                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Progress is forced to 100 because skipped, failed or date-filtered items can
                    // leave the running percentage short.
                    Progress = 100;
                    IsProcessing = false;
                    IsCompleted = true;

                    if (allFailed)
                    {
                        Status = "Failed";

                        System.Windows.MessageBox.Show(
                            "Process failed. No PST file was compressed successfully.",
                            CToolDetails.ToolName,
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Information);
                    }
                    else
                    {
                        Status = allCompleted ? "Completed" : "Partially completed";

                        System.Windows.MessageBox.Show(
                            allCompleted ? $"All PST File(s) compress successfully." : "Process completed. Some PST file(s) were not compressed.",
                            CToolDetails.ToolName,
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Information);
                    }


                });
            }
            catch (OperationCanceledException)
            {
                // Rows that had not finished are relabelled Stopped by User; Completed and Failed
                // rows keep their outcome.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Status = "Stopped by User";
                    IsProcessing = false;
                    IsCompleted = true;

                    foreach (var item in ProcessedFiles.Where(x => x.Status != "Completed" && x.Status != "Failed"))
                    {
                        item.Status = "Stopped by User";
                    }

                    System.Windows.MessageBox.Show(
                        "Process stopped by user.",
                        CToolDetails.ToolName,
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Information);
                });
            }
            catch (Exception ex)
            {
                // Any other error ends the run as Failed, logs it and shows the exception message.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    Status = "Failed";
                    IsProcessing = false;
                    IsCompleted = true;
                });

                CLogger.GetObject().WriteLog(ex.Message, 549, "ProcessCompressAsync");

                System.Windows.MessageBox.Show(
                    ex.Message,
                    "Compress Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            }
        }
    }

}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using STCM.Core.Resources.Services;

namespace FileCopyExec_V2_Plugin.Services
{
    /// <summary>
    /// Service for file operations including scanning, clipboard, and editor integration
    /// </summary>
    public class FileCopyExecService
    {
        /// <summary>
        /// Strictly greater than this prompts before copying content; a file of exactly 100 MB
        /// (104,857,600 bytes) is copied without asking.
        /// </summary>
        private const long LARGE_FILE_THRESHOLD = 100 * 1024 * 1024; // 100 MB

        /// <summary>
        /// Scans a directory recursively and returns FileItems for all files
        /// </summary>
        /// <param name="basePath">Directory path to scan</param>
        /// <param name="parentDepth">Parent depth setting for display path</param>
        /// <param name="progress">Progress reporting for file count</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns>Sorted observable collection of FileItems</returns>
        public async Task<ObservableCollection<FileItem>> ScanDirectoryAsync(
            string basePath,
            int parentDepth,
            IProgress<int>? progress = null,
            CancellationToken cancelToken = default)
        {
            // Returned as-is when the path is invalid or the scan is cancelled, so those cases
            // yield an empty collection without the placeholder row.
            var items = new ObservableCollection<FileItem>();

            if (string.IsNullOrWhiteSpace(basePath) || !Directory.Exists(basePath))
            {
                LogError("ScanDirectory", basePath, new DirectoryNotFoundException("Path does not exist"));
                return items;
            }

            try
            {
                var fileCount = 0;
                // IgnoreInaccessible skips entries that deny access instead of aborting the whole
                // enumeration with an exception.
                var enumerationOptions = new EnumerationOptions
                {
                    RecurseSubdirectories = true,
                    IgnoreInaccessible = true,
                };

                // Run file enumeration on background thread to prevent UI blocking
                var fileItems = await Task.Run(() =>
                {
                    var files = new List<FileItem>();
                    try
                    {
                        foreach (var filePath in Directory.EnumerateFiles(basePath, "*", enumerationOptions))
                        {
                            // Checked once per file, so cancellation takes effect between files
                            // even deep in a large tree.
                            cancelToken.ThrowIfCancellationRequested();

                            // A file that vanishes or becomes unreadable between enumeration and
                            // the FileInfo reads is logged and skipped, and the scan goes on.
                            try
                            {
                                var fileInfo = new FileInfo(filePath);

                                var fileItem = new FileItem
                                {
                                    BasePath = basePath,
                                    FullPath = filePath,
                                    FileName = fileInfo.Name,
                                    ModifiedDate = fileInfo.LastWriteTime,
                                    FileSize = fileInfo.Length,
                                    ParentDepth = parentDepth,
                                    IsPlaceholder = false,
                                };
                                // Needed even though ParentDepth is set above: its setter
                                // recomputes only when the value differs from the default 1, so
                                // depth 1 would otherwise leave the display path empty. BasePath
                                // and FullPath must already be set.
                                fileItem.UpdateDisplayRelativePath();

                                files.Add(fileItem);
                                // Reports the running count of collected files (1, 2, 3, ...), not
                                // a percentage; skipped files are not counted.
                                progress?.Report(++fileCount);
                            }
                            catch (Exception ex)
                            {
                                LogError("FileInfo", filePath, ex);
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown so cancellation is not logged as an enumeration error; it
                        // reaches the outer handler and the partial list is discarded.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other enumeration failure keeps the files gathered so far and
                        // returns them as a partial result.
                        LogError("EnumerateFiles", basePath, ex);
                    }

                    return files;
                }, cancelToken);

                // Sort by filename in foreground
                foreach (var item in fileItems.OrderBy(f => f.FileName))
                {
                    items.Add(item);
                }

                // Add placeholder if no files found
                if (items.Count == 0)
                {
                    // IsPlaceholder must be assigned before ParentDepth: a depth other than 1
                    // triggers UpdateDisplayRelativePath, which keeps FileName for a placeholder
                    // but would otherwise clear the display text because FullPath is empty.
                    var placeholder = new FileItem
                    {
                        FileName = "No files found",
                        DisplayRelativePath = "No files found",
                        IsPlaceholder = true,
                        ParentDepth = parentDepth,
                    };
                    items.Add(placeholder);
                }

                LogInfo($"Scan complete: {fileItems.Count} files in {basePath}");
            }
            catch (OperationCanceledException)
            {
                LogInfo("Directory scan cancelled");
            }
            catch (Exception ex)
            {
                LogError("ScanDirectoryAsync", basePath, ex);
            }

            return items;
        }

        /// <summary>
        /// Copies a file to clipboard as file drop
        /// </summary>
        /// <param name="filePath">Path to file to copy</param>
        public void CopyFileToClipboard(string filePath)
        {
            CopyFilesToClipboard(new[] { filePath });
        }

        /// <summary>
        /// Copies one or more files to clipboard as a file drop
        /// </summary>
        /// <param name="filePaths">Paths to files to copy</param>
        public void CopyFilesToClipboard(IEnumerable<string> filePaths)
        {
            // Set before the try so the catch always has an array to join, empty if enumerating
            // the input itself throws.
            var filePathArray = Array.Empty<string>();
            try
            {
                filePathArray = filePaths.ToArray();
                if (filePathArray.Length == 0)
                {
                    // Thrown inside the try so an empty selection surfaces as an error
                    // notification rather than an exception to the caller.
                    throw new ArgumentException("At least one file path is required.", nameof(filePaths));
                }

                var dataObject = new DataObject(DataFormats.FileDrop, filePathArray);
                // WPF clipboard calls need an STA thread; a clipboard held by another process
                // throws and is reported by the catch below.
                Clipboard.SetDataObject(dataObject);

                NotifySuccess(filePathArray.Length == 1
                    ? "File copied to clipboard"
                    : $"{filePathArray.Length} files copied to clipboard");
                LogInfo($"{filePathArray.Length} file(s) copied to clipboard");
            }
            catch (Exception ex)
            {
                LogError("CopyFilesToClipboard", string.Join(Environment.NewLine, filePathArray), ex);
                NotifyError("Failed to copy file(s): " + ex.Message);
            }
        }

        /// <summary>
        /// Copies full file path as text to clipboard
        /// </summary>
        /// <param name="filePath">Path to file</param>
        public void CopyFullPathToClipboard(string filePath)
        {
            CopyFullPathsToClipboard(new[] { filePath });
        }

        /// <summary>
        /// Copies one or more full file paths as text to clipboard
        /// </summary>
        /// <param name="filePaths">Paths to files</param>
        public void CopyFullPathsToClipboard(IEnumerable<string> filePaths)
        {
            var filePathArray = Array.Empty<string>();
            try
            {
                filePathArray = filePaths.ToArray();
                if (filePathArray.Length == 0)
                {
                    throw new ArgumentException("At least one file path is required.", nameof(filePaths));
                }

                // One path per line, in the order given.
                Clipboard.SetText(string.Join(Environment.NewLine, filePathArray));

                NotifySuccess(filePathArray.Length == 1
                    ? "Path copied to clipboard"
                    : $"{filePathArray.Length} paths copied to clipboard");
                LogInfo($"{filePathArray.Length} path(s) copied to clipboard");
            }
            catch (Exception ex)
            {
                LogError("CopyFullPathsToClipboard", string.Join(Environment.NewLine, filePathArray), ex);
                NotifyError("Failed to copy path(s): " + ex.Message);
            }
        }

        /// <summary>
        /// Copies file content to clipboard as text
        /// </summary>
        /// <param name="filePath">Path to file</param>
        public void CopyFileContentToClipboard(string filePath)
        {
            try
            {
                // Length throws if the file does not exist; that is reported by the catch like any
                // other failure.
                var fileInfo = new FileInfo(filePath);

                if (fileInfo.Length > LARGE_FILE_THRESHOLD)
                {
                    // The MB figure uses integer division: 150,000,000 bytes shows as 143MB.
                    var confirmed = ShowConfirmation(
                        "Large File",
                        $"File is {fileInfo.Length / (1024 * 1024)}MB. Copy content anyway?");

                    if (!confirmed)
                    {
                        LogInfo("User cancelled large file copy: " + filePath);
                        return;
                    }
                }

                // Reads the whole file into memory; a byte-order mark in the file takes precedence
                // over the UTF-8 default.
                var content = File.ReadAllText(filePath, Encoding.UTF8);
                Clipboard.SetText(content);

                NotifySuccess("Content copied to clipboard");
                LogInfo("Content copied: " + filePath);
            }
            catch (Exception ex)
            {
                LogError("CopyFileContentToClipboard", filePath, ex);
                NotifyError("Failed to copy content: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens file in external editor
        /// </summary>
        /// <param name="filePath">Path to file</param>
        /// <param name="editorPath">Path to editor executable</param>
        public void EditFile(string filePath, string editorPath)
        {
            try
            {
                // Use default editor if none configured
                if (string.IsNullOrWhiteSpace(editorPath))
                {
                    editorPath = "notepad.exe";
                }

                // The path is wrapped in quotes so one containing spaces reaches the editor as a
                // single argument; UseShellExecute lets the shell locate a bare executable name.
                Process.Start(new ProcessStartInfo
                {
                    FileName = editorPath,
                    Arguments = $"\"{filePath}\"",
                    UseShellExecute = true,
                });

                LogInfo("File opened in editor: " + filePath);
            }
            catch (Exception ex)
            {
                LogError("EditFile", filePath, ex);
                NotifyError("Failed to open editor: " + ex.Message);
            }
        }

        /// <summary>
        /// Executes file using default Windows association
        /// </summary>
        /// <param name="filePath">Path to file</param>
        public void ExecuteFile(string filePath)
        {
            try
            {
                // GetDirectoryName returns null for a root or empty path; an empty
                // WorkingDirectory makes the process start in the current directory.
                var workingDirectory = Path.GetDirectoryName(filePath) ?? string.Empty;

                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = true,
                });

                // Success means the shell accepted the launch through the file's association, not
                // that the started program ran without error.
                NotifySuccess("File executed");
                LogInfo("File executed: " + filePath);
            }
            catch (Exception ex)
            {
                LogError("ExecuteFile", filePath, ex);
                NotifyError("Failed to execute file: " + ex.Message);
            }
        }

        /// <summary>
        /// Filters items by normalized name search
        /// </summary>
        /// <param name="filename">Filename to check</param>
        /// <param name="searchTerm">Search term</param>
        /// <returns>True if filename matches search term</returns>
        public bool MatchesSearch(string filename, string searchTerm)
        {
            // Blank terms match everything. A term of only punctuation also matches, since it
            // normalizes to an empty string, which GetScore scores 0.
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return true;
            }

            // No word starts are passed, so only match versus no match matters here, not ranking
            // bonuses.
            return FileNameSearch.Matches(
                FileNameSearch.Normalize(filename),
                FileNameSearch.Normalize(searchTerm));
        }

        /// <summary>
        /// Reports directory/file operation errors as notifications
        /// </summary>
        /// <param name="operationName">Operation name</param>
        /// <param name="filePath">Path involved</param>
        /// <param name="ex">Exception if any</param>
        public void LogError(string operationName, string filePath, Exception? ex = null)
        {
            // Format: "[Operation] path - Error: message"; the error part is omitted when ex is
            // null.
            var message = $"[{operationName}] {filePath}";
            if (ex != null)
            {
                message += " - Error: " + ex.Message;
            }

            NotificationService.Notifications.Raise(message, NotificationService.AlertLevel.Info, "STCM Alert", null, false, true);
        }

        /// <summary>
        /// Reports warnings as notifications
        /// </summary>
        /// <param name="message">Warning message</param>
        public void LogWarning(string message)
        {
            NotificationService.Notifications.Raise(message, NotificationService.AlertLevel.Info, "STCM Alert", null, false, true);
        }

        /// <summary>
        /// Reports informational messages as notifications
        /// </summary>
        /// <param name="message">Info message</param>
        public void LogInfo(string message)
        {
            NotificationService.Notifications.Raise(message, NotificationService.AlertLevel.Info, "STCM Alert", null, false, true);
        }

        /// <summary>
        /// Shows success notification
        /// </summary>
        public void NotifySuccess(string message)
        {
            NotificationService.Notifications.Raise(message, NotificationService.AlertLevel.Info, "STCM Alert", null, false, true);
        }

        /// <summary>
        /// Shows error notification
        /// </summary>
        public void NotifyError(string message)
        {
            NotificationService.Notifications.Raise(message, NotificationService.AlertLevel.Info, "STCM Alert", null, false, true);
        }

        /// <summary>
        /// Shows informational notification
        /// </summary>
        public void NotifyInfo(string message)
        {
            NotificationService.Notifications.Raise(message, NotificationService.AlertLevel.Info, "STCM Alert", null, false, true);
        }

        /// <summary>
        /// Shows confirmation dialog
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="message">Dialog message</param>
        /// <returns>True if user confirmed, false otherwise</returns>
        public bool ShowConfirmation(string title, string message)
        {
            var result = MessageBox.Show(
                message,
                title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            return result == MessageBoxResult.Yes;
        }
    }
}

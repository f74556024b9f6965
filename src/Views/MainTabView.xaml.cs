/*
 * Shows one tab of a file browser. The tab reads its folder, parent depth and editor path from a
 * JSON settings object and writes each edit back through the save callback. FileCopyExecService
 * fills the list with the files under that folder. Scans run asynchronously, and the shared
 * cancellation source lets a newer scan replace an older one. Search text filters and ranks the
 * last scan's items without rescanning, and selected entries other than the placeholder go back to
 * the service to copy, edit or run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using FileCopyExec_V2_Plugin.Services;
using Microsoft.Win32;
using STCM.Core.Resources.Services;

namespace FileCopyExec_V2_Plugin.Views
{
    /// <summary>
    /// One plug-in tab: a file browser over one folder.
    /// </summary>
    public partial class MainTabView : UserControl
    {
        private const string BasePathKey = "BasePath";
        private const string ParentDepthKey = "ParentDepth";
        private const string EditorPathKey = "EditorPath";

        private readonly FileCopyExecService _service = new();
        private readonly JsonObject _settings;
        private readonly Action<JsonObject> _saveSettings;
        private bool _isLoadingSettings = true;
        /// <summary>
        /// Holds the items of the last scan that finished. ScanFolder replaces the whole collection
        /// and ShowItems filters it.
        /// </summary>
        private ObservableCollection<FileItem> _items = [];
        /// <summary>
        /// Holds the source of the running scan and is null when none runs; ScanFolder compares
        /// against it to tell whether its result is still current.
        /// </summary>
        private CancellationTokenSource? _scanCancellation;

        /// <summary>
        /// Shows the tab's settings and scans its folder.
        /// </summary>
        /// <param name="settings">The tab's saved settings</param>
        /// <param name="saveSettings">Stores the whole settings object after each change</param>
        public MainTabView(JsonObject settings, Action<JsonObject> saveSettings)
        {
            _settings = settings;
            _saveSettings = saveSettings;
            InitializeComponent();

            // Reads the raw value instead of BasePath, so a blank setting shows as empty rather
            // than as the application folder.
            BasePathBox.Text = _settings[BasePathKey]?.GetValue<string>() ?? string.Empty;
            ParentDepthBox.Text = ParentDepth.ToString();
            EditorPathBox.Text = EditorPath;
            _isLoadingSettings = false;
            // ScanFolder is async void, so the constructor returns before the scan completes.
            ScanFolder();
        }

        /// <summary>
        /// Creates the settings of a new tab.
        /// </summary>
        public static JsonObject CreateDefaultSettings() => new()
        {
            [BasePathKey] = string.Empty,
            [ParentDepthKey] = 1,
            [EditorPathKey] = string.Empty,
        };

        /// <summary>
        /// A missing, empty or whitespace setting falls back to Paths.AppDir, so scanning and the
        /// folder dialog always get a folder.
        /// </summary>
        private string BasePath =>
            _settings[BasePathKey]?.GetValue<string>() is { } basePath && !string.IsNullOrWhiteSpace(basePath)
                ? basePath
                : Paths.AppDir;

        private int ParentDepth => _settings[ParentDepthKey]?.GetValue<int>() ?? 1;

        private string EditorPath => _settings[EditorPathKey]?.GetValue<string>() ?? string.Empty;

        private IEnumerable<FileItem> SelectedFiles =>
            FilesList.SelectedItems.OfType<FileItem>().Where(item => !item.IsPlaceholder);

        private async void ScanFolder()
        {
            _scanCancellation?.Cancel();
            var cancellation = _scanCancellation = new CancellationTokenSource();
            var progress = new Progress<int>(count =>
            {
                // A superseded scan can still post progress late, so only the current scan updates
                // the status text.
                if (cancellation == _scanCancellation)
                {
                    StatusText.Text = $"Scanning... {count} files";
                }
            });

            StatusText.Text = "Scanning...";
            var items = await _service.ScanDirectoryAsync(BasePath, ParentDepth, progress, cancellation.Token);
            // Another ScanFolder call replaced the source during the await, and that newer scan
            // now owns the list and the status.
            if (cancellation != _scanCancellation)
            {
                return;
            }

            // A scan stopped through Cancel_Click still gets here, because its source is still
            // current, and the status then reports the cancellation.
            _scanCancellation = null;
            _items = items;
            ShowItems();
            StatusText.Text = cancellation.IsCancellationRequested
                ? "Scan cancelled"
                : $"{items.Count(item => !item.IsPlaceholder)} files";
        }

        private void ShowItems()
        {
            // Normalize keeps only letters and digits, upper-cased, so a term made only of spaces
            // or punctuation shows the full list in scan order, unranked.
            var searchTerm = FileNameSearch.Normalize(SearchBox.Text);
            if (searchTerm.Length == 0)
            {
                FilesList.ItemsSource = _items;
                return;
            }

            // Scores are stored on the items for the sort below and are recomputed each time the
            // search text changes.
            foreach (var item in _items)
            {
                item.SearchScore = GetSearchScore(item, searchTerm);
            }

            // Misses are dropped and ties are ordered by file name; for example, two items that
            // both score 500 appear alphabetically.
            FilesList.ItemsSource = _items
                .Where(item => item.SearchScore != FileNameSearch.NoMatch)
                .OrderByDescending(item => item.SearchScore)
                .ThenBy(item => item.FileName)
                .ToList();
        }

        /// <summary>
        /// Keeps the file name score unless a path score, after PathMatchPenalty is subtracted, is
        /// higher.
        /// </summary>
        private static int GetSearchScore(FileItem item, string searchTerm)
        {
            var score = FileNameSearch.GetScore(item.SearchableFileName, searchTerm, item.SearchableFileNameWordStarts);
            int[] pathScores =
            [
                FileNameSearch.GetScore(item.SearchableRelativeFilePath, searchTerm, item.SearchableRelativeFilePathWordStarts),
                FileNameSearch.GetScore(item.SearchableParentPath, searchTerm, item.SearchableParentPathWordStarts),
            ];
            // Path misses are skipped, so the penalty is never applied to a NoMatch value.
            foreach (var pathScore in pathScores.Where(pathScore => pathScore != FileNameSearch.NoMatch))
            {
                score = Math.Max(score, pathScore - FileNameSearch.PathMatchPenalty);
            }

            return score;
        }

        /// <summary>
        /// Replaces the key in the shared settings object and passes the whole object to the
        /// callback; changes made during loading are ignored.
        /// </summary>
        private void SaveSetting(string key, JsonNode value)
        {
            if (_isLoadingSettings)
            {
                return;
            }

            _settings[key] = value;
            _saveSettings(_settings);
        }

        /// <summary>
        /// Only saves the new path; this handler does not start a scan.
        /// </summary>
        private void BasePathBox_TextChanged(object sender, TextChangedEventArgs e) =>
            SaveSetting(BasePathKey, BasePathBox.Text);

        private void EditorPathBox_TextChanged(object sender, TextChangedEventArgs e) =>
            SaveSetting(EditorPathKey, EditorPathBox.Text);

        private void ParentDepthBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Non-numbers, negative values and the stored value are ignored, so clearing the box
            // or typing "-" keeps the old depth, while 0 is accepted.
            if (_isLoadingSettings || !int.TryParse(ParentDepthBox.Text, out var parentDepth) ||
                parentDepth < 0 || parentDepth == ParentDepth)
            {
                return;
            }

            // Existing items take the new depth without a rescan.
            foreach (var item in _items)
            {
                item.ParentDepth = parentDepth;
            }

            SaveSetting(ParentDepthKey, parentDepth);
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => ShowItems();

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Opens at the folder in effect, which is the application folder when the setting is
            // blank; setting the box text then saves the choice through BasePathBox_TextChanged.
            var dialog = new OpenFolderDialog { InitialDirectory = BasePath };
            if (dialog.ShowDialog() == true)
            {
                BasePathBox.Text = dialog.FolderName;
            }
        }

        private void Scan_Click(object sender, RoutedEventArgs e) => ScanFolder();

        /// <summary>
        /// Does nothing when no scan is running, because the field is null then.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e) => _scanCancellation?.Cancel();

        private void CopyFiles_Click(object sender, RoutedEventArgs e) =>
            _service.CopyFilesToClipboard(SelectedFiles.Select(item => item.FullPath));

        private void CopyPaths_Click(object sender, RoutedEventArgs e) =>
            _service.CopyFullPathsToClipboard(SelectedFiles.Select(item => item.FullPath));

        /// <summary>
        /// Uses only the first selected real file and does nothing when none is selected; Edit and
        /// Execute below follow the same rule.
        /// </summary>
        private void CopyContent_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedFiles.FirstOrDefault() is { } item)
            {
                _service.CopyFileContentToClipboard(item.FullPath);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedFiles.FirstOrDefault() is { } item)
            {
                _service.EditFile(item.FullPath, EditorPath);
            }
        }

        private void Execute_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedFiles.FirstOrDefault() is { } item)
            {
                _service.ExecuteFile(item.FullPath);
            }
        }
    }
}

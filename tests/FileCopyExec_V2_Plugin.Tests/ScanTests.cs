/*
 * Tests ScanDirectoryAsync and FileItem's display path against a temporary folder tree that is
 * created per test and deleted in Dispose. The tests fix the sort by file name and the one
 * progress report per file. They also cover the placeholder for an empty folder, the empty results
 * for a missing folder or an already cancelled token, and how ParentDepth trims the shown folder
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FileCopyExec_V2_Plugin.Services;
using Xunit;

namespace FileCopyExec_V2_Plugin.Tests
{
    public sealed class ScanTests : IDisposable
    {
        private readonly string _basePath = Directory.CreateTempSubdirectory().FullName;
        private readonly FileCopyExecService _service = new();

        public void Dispose() => Directory.Delete(_basePath, true);

        [Fact]
        public async Task ScanListsTheFilesOfEveryFolderByNameWithTheirDisplayPaths()
        {
            Directory.CreateDirectory(Path.Combine(_basePath, "a", "b", "c"));
            File.WriteAllText(Path.Combine(_basePath, "root.txt"), "r");
            File.WriteAllText(Path.Combine(_basePath, "a", "b", "c", "x.txt"), "x");
            File.WriteAllText(Path.Combine(_basePath, "a", "b", "c", "deep.txt"), "d");
            var progress = new RecordingProgress();

            // With depth 2, the two files under a/b/c show "b/c", and root.txt, which sits
            // directly in the base folder, shows the base path itself.
            var items = await _service.ScanDirectoryAsync(_basePath, 2, progress);

            Assert.Equal(["deep.txt", "root.txt", "x.txt"], items.Select(item => item.FileName));
            // Each file reports the running total, so three files give 1, 2, 3.
            Assert.Equal([1, 2, 3], progress.Reports);
            Assert.Equal(Path.Combine("b", "c"), items[0].DisplayRelativePath);
            Assert.Equal(_basePath, items[1].DisplayRelativePath);
            Assert.Equal(Path.Combine(_basePath, "a", "b", "c", "x.txt"), items[2].FullPath);
        }

        [Fact]
        public async Task ScanGivesOnePlaceholderForAnEmptyFolderAndNothingForAMissingFolderOrACancelledScan()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is redirected only around the call, to capture the scan's summary
            // line, and is restored before any assert runs.
            Console.SetOut(output);
            var empty = await _service.ScanDirectoryAsync(_basePath, 1);
            Console.SetOut(console);
            Assert.Contains($"Scan complete: 0 files in {_basePath}", output.ToString());
            var placeholder = Assert.Single(empty);
            Assert.True(placeholder.IsPlaceholder);
            Assert.Equal("No files found", placeholder.DisplayRelativePath);

            // A missing folder gives an empty list, not a placeholder.
            Assert.Empty(await _service.ScanDirectoryAsync(Path.Combine(_basePath, "missing"), 1));

            File.WriteAllText(Path.Combine(_basePath, "file.txt"), "f");
            // The token is already cancelled, so the result is empty even though the folder now
            // holds a file.
            Assert.Empty(await _service.ScanDirectoryAsync(_basePath, 1, null, new CancellationToken(true)));
        }

        [Theory]
        [InlineData(0, "a/b/c")]
        [InlineData(2, "b/c")]
        [InlineData(5, "a/b/c")]
        public void DisplayPathShowsTheLastParentDepthFoldersOrAllForZero(int parentDepth, string expected)
        {
            var item = new FileItem
            {
                BasePath = _basePath,
                FullPath = Path.Combine(_basePath, "a", "b", "c", "x.txt"),
                FileName = "x.txt",
            };

            item.ParentDepth = parentDepth;
            item.UpdateDisplayRelativePath();

            // Expected paths are written with '/' and converted to the platform separator.
            Assert.Equal(expected.Replace('/', Path.DirectorySeparatorChar), item.DisplayRelativePath);
        }

        /// <summary>
        /// Records each value in order and runs synchronously, unlike Progress&lt;T&gt;, so the
        /// list is complete when the scan's await returns.
        /// </summary>
        private sealed class RecordingProgress : IProgress<int>
        {
            public List<int> Reports { get; } = [];

            public void Report(int value) => Reports.Add(value);
        }
    }
}

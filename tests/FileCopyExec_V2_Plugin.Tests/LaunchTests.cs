/*
 * Checks that FileCopyExecService starts processes correctly by running small shell scripts that
 * record what they observe into files in a temporary folder. The test then polls for those files.
 * Each test gets a fresh folder, which Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FileCopyExec_V2_Plugin.Services;
using Xunit;

namespace FileCopyExec_V2_Plugin.Tests
{
    // Starts shell scripts, so it runs where /bin/sh is.
    public sealed class LaunchTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly FileCopyExecService _service = new();

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void ExecuteFileStartsTheFileInItsOwnFolder()
        {
            // Writing to out.tmp and then renaming it makes out.txt appear only when complete, so
            // the poll never reads a half-written file.
            var script = WriteScript("run.sh", "pwd > out.tmp && mv out.tmp out.txt");

            _service.ExecuteFile(script);

            Assert.Equal(_folder, ReadWhenWritten("out.txt"));
        }

        [Fact]
        public void EditFileStartsTheEditorWithTheFilePathAsOneArgument()
        {
            // The script records its argument count and first argument, so "1|" plus the path
            // proves that a path containing a space arrived as one argument.
            var editor = WriteScript("editor.sh", "printf '%s|%s' \"$#\" \"$1\" > \"$(dirname \"$0\")/args.tmp\" && mv \"$(dirname \"$0\")/args.tmp\" \"$(dirname \"$0\")/args.txt\"");
            var file = Path.Combine(_folder, "my notes.txt");

            _service.EditFile(file, editor);

            Assert.Equal("1|" + file, ReadWhenWritten("args.txt"));
        }

        private string WriteScript(string name, string command)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + command + "\n");
            // The user execute bit lets the script be started directly.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        private string ReadWhenWritten(string name)
        {
            var path = Path.Combine(_folder, name);
            var stopwatch = Stopwatch.StartNew();
            // The script runs in its own process, so this waits up to 10 seconds in 50 ms steps;
            // if the file never appears, ReadAllText throws and the test fails.
            while (!File.Exists(path) && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
            }

            return File.ReadAllText(path).TrimEnd('\n');
        }
    }
}

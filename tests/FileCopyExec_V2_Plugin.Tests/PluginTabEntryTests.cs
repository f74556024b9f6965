/*
 * Exercises the rename flow of PluginTabEntry: BeginRename, an edit of EditName, then CommitRename
 * or CancelRename. Every test starts from a tab named "Tab 1".
 */
using System.Text.Json.Nodes;
using Xunit;

namespace FileCopyExec_V2_Plugin.Tests
{
    public sealed class PluginTabEntryTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so renames do not carry over between tests.
        /// </summary>
        private readonly PluginTabEntry _tab = new("id", "Tab 1", new JsonObject());

        [Fact]
        public void CommitRenameTrimsAndRenames()
        {
            _tab.BeginRename();
            _tab.EditName = "  Logs  ";

            Assert.True(_tab.CommitRename());
            Assert.Equal("Logs", _tab.Name);
            Assert.False(_tab.IsEditing);
        }

        [Theory]
        [InlineData("   ")]
        [InlineData(" Tab 1 ")]
        public void CommitRenameKeepsTheNameWhenBlankOrUnchanged(string editName)
        {
            _tab.BeginRename();
            _tab.EditName = editName;

            // A whitespace name and a name that trims to the current one both return false, and
            // EditName resets to the current name.
            Assert.False(_tab.CommitRename());
            Assert.Equal("Tab 1", _tab.Name);
            Assert.Equal("Tab 1", _tab.EditName);
        }

        [Fact]
        public void CancelRenameRestoresTheName()
        {
            _tab.BeginRename();
            _tab.EditName = "Logs";

            _tab.CancelRename();

            Assert.Equal("Tab 1", _tab.Name);
            Assert.Equal("Tab 1", _tab.EditName);
            Assert.False(_tab.IsEditing);
        }
    }
}

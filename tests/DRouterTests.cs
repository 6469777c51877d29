/*
 * xUnit tests that drive a real DRouterForm through its public fields and handlers. xUnit builds a
 * new instance for each test, so every test gets its own temporary folder and form, and Dispose
 * removes both. The constructor points the option file into that folder before any save or load
 * runs. The helpers create subfolders and enter a condition as a user would. The tests cover
 * routing, saving and loading, the defaults when no option file exists, and the rename rules.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DRouter.Tests {
    public class DRouterTests : IDisposable {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own folder
        /// name.
        /// </summary>
        readonly string temp = Path.Combine(Path.GetTempPath(), "drtest" + Guid.NewGuid().ToString("N"));
        readonly DRouterForm form = new DRouterForm();

        public DRouterTests() {
            Directory.CreateDirectory(temp);
            // Keep the user's own option file out of the tests
            form.option.defaultDataFolder = Path.Combine(temp, "data");
            form.option.defaultDataFile = Path.Combine(temp, "data", "DRouter.xml");
        }

        public void Dispose() {
            form.Dispose();
            Directory.Delete(temp, true);
        }

        string folder(string name) {
            return Directory.CreateDirectory(Path.Combine(temp, name)).FullName;
        }

        void addCondition(string type, string destination, string rename) {
            form.conditionType.Text = type;
            form.conditionDestination.Text = destination;
            // The string must equal one of the combo's items. addCondition then reads it back
            // through renameOption.Text.
            form.renameOption.SelectedItem = rename;
            form.addCondition(null, EventArgs.Empty);
        }

        [Fact]
        public void RouteMovesMatchingFilesAndRenamesOnClash() {
            string download = folder("download");
            string destination = folder("destination");
            File.WriteAllText(Path.Combine(download, "a.pdf"), "new");
            File.WriteAllText(Path.Combine(download, "b.PDF"), "b");
            File.WriteAllText(Path.Combine(download, "notes.txt"), "notes");
            File.WriteAllText(Path.Combine(download, "README"), "readme");
            // The existing "a.pdf" forces the incremental rename for the incoming file.
            File.WriteAllText(Path.Combine(destination, "a.pdf"), "old");
            form.conditionList.Items.Clear();
            form.downloadFolder.Text = download;
            addCondition("pdf", destination, drMisc.RENAME_OPTION_INCREMENTAL);

            form.routeFiles();

            Assert.Equal("b", File.ReadAllText(Path.Combine(destination, "b.PDF")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "a(2).pdf")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(destination, "a.pdf")));
            // "notes.txt" has no condition and "README" has no dot, so both stay. Ordinal order
            // puts the upper-case "README" first.
            Assert.Equal(new[] { "README", "notes.txt" }, Directory.GetFiles(download).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
        }

        [Fact]
        public void SaveKeepsOnlyFirstConditionUnregisteredAndLoadsItBack() {
            form.conditionList.Items.Clear();
            form.downloadFolder.Text = folder("download");
            addCondition("pdf", folder("pdf"), drMisc.RENAME_OPTION_INCREMENTAL);
            addCondition("zip", folder("zip"), drMisc.RENAME_OPTION_DATETIME);

            // The registeredVersion flag in drMisc is false, so only the first of the two
            // conditions is expected to be written.
            form.saveOption(null, EventArgs.Empty);
            form.option.loadOption(form.downloadFolder, form.conditionList);

            Assert.Equal(Path.Combine(temp, "download"), form.downloadFolder.Text);
            // Loading replaces the list rather than adding to it, so exactly one entry comes back.
            ListViewItem item = Assert.Single(form.conditionList.Items.Cast<ListViewItem>());
            Assert.Equal(new[] { "pdf", Path.Combine(temp, "pdf"), drMisc.RENAME_OPTION_INCREMENTAL },
                         new[] { item.SubItems[0].Text, item.SubItems[1].Text, item.SubItems[2].Text });
        }

        [Fact]
        public void LoadWithoutOptionFileGivesDefaults() {
            // This entry is added before loading to show that a load with no option file clears
            // the list.
            addCondition("pdf", temp, drMisc.RENAME_OPTION_INCREMENTAL);

            form.option.loadOption(form.downloadFolder, form.conditionList);

            Assert.Equal(form.option.defaultDownloadFolder, form.downloadFolder.Text);
            Assert.Empty(form.conditionList.Items);
        }

        [Fact]
        public void RenameRules() {
            // With "a(2).pdf" already present, the incremental rule must skip to "a(3).pdf", even
            // though "a.pdf" itself is absent.
            File.WriteAllText(Path.Combine(temp, "a(2).pdf"), "");

            Assert.Equal(Path.Combine(temp, "a(3).pdf"), FileHandler.RenameFileName(temp, "a.pdf", drMisc.RENAME_OPTION_INCREMENTAL));
            // The exact date-time text is not checked, only that the name keeps the folder and
            // extension and names no existing file.
            string dated = FileHandler.RenameFileName(temp, "a.pdf", drMisc.RENAME_OPTION_DATETIME);
            Assert.Equal(temp, Path.GetDirectoryName(dated));
            Assert.Equal(".pdf", Path.GetExtension(dated));
            Assert.False(File.Exists(dated));
            // A name with no extension yields null.
            Assert.Null(FileHandler.RenameFileName(temp, "README", drMisc.RENAME_OPTION_INCREMENTAL));
        }
    }
}

/*
 * The extern alias lets the Updater assembly's ZenveNo types sit beside the program's types of the
 * same names. Building the updater's view model runs the whole update at once. It copies the
 * update folder into the folder above the updater's location, deletes the update folder, and logs
 * each step.
 */
extern alias Updater;
using System.IO;
using System.Linq;
using Xunit;
using UpdaterPath = Updater::ZenveNo.LocalPath;
using UpdaterViewModel = Updater::ZenveNo.ViewModels.MainWindowViewModel;

namespace ZenveNo.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void CopiesTheUpdateIntoTheProgramFolderAndDeletesIt()
        {
            var update = Path.Combine(UpdaterPath.localFolder, "update");
            // The updater copies into the parent of its own location folder.
            var programFolder = Path.GetFullPath(Path.Combine(UpdaterPath.locationFolder, ".."));
            // A unique subfolder keeps the copied file apart from real files, and the finally
            // block deletes it.
            var sub = "updater-test-" + System.Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(update, sub));
            File.WriteAllText(Path.Combine(update, sub, "b.txt"), "new");
            try
            {
                // No DrasavoBot or ZenveNo beside the test assembly: the start fails and the window says so.
                var logs = new UpdaterViewModel().logs.Select(l => l.message).ToList();

                Assert.Equal("new", File.ReadAllText(Path.Combine(programFolder, sub, "b.txt")));
                Assert.False(Directory.Exists(update));
                // The first four log lines show copy and delete in that order, each followed by
                // its own Done.
                Assert.Equal(new[] { "Files copy...", "Done!", "Delete temporary files...", "Done!" }, logs.Take(4));
                Assert.StartsWith("The update program cannot find the programm", logs[4]);
            }
            finally
            {
                Directory.Delete(Path.Combine(programFolder, sub), true);
            }
        }

        [Fact]
        public void WithoutUpdateFilesSaysSo()
        {
            // This test needs no update folder to exist, and the other test deletes the one it
            // made.
            Assert.False(Directory.Exists(Path.Combine(UpdaterPath.localFolder, "update")));
            var logs = new UpdaterViewModel().logs.Select(l => l.message).ToList();
            Assert.Equal(2, logs.Count);
            Assert.StartsWith("No update files found", logs[1]);
        }
    }
}

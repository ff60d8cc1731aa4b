using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LANLALOR.CDM.ShellExtension.Tests
{
    /// <summary>
    /// The extension as Explorer joins it: selected paths in, menu out, entries clicked. No tray
    /// program listens on the pipe here, so every menu is built as if 002 did not answer.
    /// </summary>
    public class CloudDriveMapperShellTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "cdm-shell-" + Guid.NewGuid().ToString("N"));

        public CloudDriveMapperShellTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string Item(string name, bool isFolder = false)
        {
            string path = Path.Combine(folder, name);
            if (isFolder) Directory.CreateDirectory(path);
            else File.WriteAllText(path, name);
            return path;
        }

        static ContextMenuStrip Menu(params string[] selected)
        {
            return new CloudDriveMapperShell { SelectedItemPaths = selected }.QueryContextMenu();
        }

        [Fact]
        public void TuckAwayMovesTheItemsIntoANewFolderBesideThem()
        {
            ContextMenuStrip menu = Menu(Item("a.txt"), Item("Plans", true));
            var submenu = (ToolStripMenuItem)Assert.Single(menu.Items.Cast<ToolStripItem>());
            Assert.Equal("Cloud Drive Mapper", submenu.Text);
            Assert.Equal(new[] { "Tuck Away" }, submenu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            submenu.DropDownItems[0].PerformClick();

            Assert.True(File.Exists(Path.Combine(folder, "TuckedAway", "a.txt")));
            Assert.True(Directory.Exists(Path.Combine(folder, "TuckedAway", "Plans")));
            Assert.False(File.Exists(Path.Combine(folder, "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(folder, "Plans")));

            // TuckedAway now exists, so the next selection goes into TuckedAway_1.
            menu = Menu(Item("b.txt"), Item("c.txt"));
            ((ToolStripMenuItem)menu.Items[0]).DropDownItems[0].PerformClick();

            Assert.Equal(new[] { "b.txt", "c.txt" }, Directory.GetFiles(Path.Combine(folder, "TuckedAway_1")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void TuckAwayEndsWhenItsFolderCannotBeCreated()
        {
            // A file named TuckedAway stands where the folder would be created.
            string blocker = Item("TuckedAway"), a = Item("a.txt"), b = Item("b.txt");
            var clicked = new System.Threading.Thread(() =>
            {
                var user = new Timer { Interval = 500 };
                user.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                user.Start();
                ((ToolStripMenuItem)Menu(a, b).Items[0]).DropDownItems[0].PerformClick();
                user.Stop();
            }) { IsBackground = true };
            clicked.Start();

            Assert.True(clicked.Join(10000), "Tuck Away still running");
            Assert.True(File.Exists(a) && File.Exists(b) && File.Exists(blocker));
        }

        [Fact]
        public void ASingleItemGetsNoMenuWhenTheTrayProgramDoesNotAnswer()
        {
            Assert.Empty(Menu(Item("a.txt")).Items);
        }
    }
}

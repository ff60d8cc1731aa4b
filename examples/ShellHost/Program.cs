// Example host that plays Explorer's part for the context-menu extension (005):
//   ShellHost.exe <selected path>... [--click "<entry label>"]
// It hands the extension the selected paths, asks for its menu, prints the entries with their
// enabled state and clicks the named entry.
using System;
using System.Linq;
using System.Windows.Forms;
using LANLALOR.CDM.ShellExtension;

namespace ShellHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--click");
            string label = at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
            string[] paths = args.Where((a, i) => at < 0 || (i != at && i != at + 1)).ToArray();
            if (paths.Length == 0)
            {
                Console.Error.WriteLine("usage: ShellHost.exe <selected path>... [--click \"<entry label>\"]");
                return 2;
            }

            var extension = new CloudDriveMapperShell { SelectedItemPaths = paths };
            ContextMenuStrip menu = extension.QueryContextMenu();
            ToolStripItem toClick = null;
            if (menu == null || menu.Items.Count == 0)
            {
                Console.WriteLine("(no Cloud Drive Mapper entries)");
            }
            foreach (ToolStripMenuItem submenu in menu?.Items.OfType<ToolStripMenuItem>() ?? Enumerable.Empty<ToolStripMenuItem>())
            {
                Console.WriteLine(submenu.Text);
                foreach (ToolStripItem item in submenu.DropDownItems)
                {
                    Console.WriteLine("  " + item.Text + (item.Enabled ? "" : " [disabled]"));
                    if (item.Text == label) toClick = item;
                }
            }
            if (label == null) return 0;
            if (toClick == null || !toClick.Enabled)
            {
                Console.WriteLine("no enabled entry \"" + label + "\"");
                return 1;
            }

            // A message box would wait for a user who is not there: the user's part is to close it.
            var user = new Timer { Interval = 1000 };
            user.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { Console.WriteLine("(closed a message box)"); f.Close(); } };
            user.Start();
            Console.WriteLine("clicked: " + label);
            try
            {
                toClick.PerformClick();
            }
            catch (Exception e)
            {
                // Explorer survives an extension's failure; the host reports it instead.
                Console.WriteLine("the entry failed: " + e.GetType().Name + ": " + e.Message);
                return 1;
            }
            user.Stop();
            return 0;
        }
    }
}

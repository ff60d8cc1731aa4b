using System.IO;

namespace FENDAVIO.Helper.FolderIcons
{
    /// <summary>
    /// Gives a folder its own icon and tooltip through the folder's desktop.ini, which Explorer
    /// reads only when the folder is marked read-only or system.
    /// </summary>
    public class FolderIcon
    {
        private readonly string folderPath;

        public FolderIcon(string folderPath)
        {
            this.folderPath = folderPath;
        }

        /// <summary>
        /// An existing desktop.ini is kept unless overwrite is set.
        /// </summary>
        public void CreateFolderIcon(string iconFilePath, string infoTip, bool overwrite)
        {
            string ini = Path.Combine(folderPath, "desktop.ini");
            if (File.Exists(ini))
            {
                if (!overwrite) return;
                File.SetAttributes(ini, FileAttributes.Normal);
            }
            File.WriteAllLines(ini, new[]
            {
                "[.ShellClassInfo]",
                $"IconResource={iconFilePath},0",
                $"InfoTip={infoTip}"
            });
            File.SetAttributes(ini, FileAttributes.Hidden | FileAttributes.System);
            var folder = new DirectoryInfo(folderPath);
            folder.Attributes |= FileAttributes.ReadOnly;
        }
    }
}

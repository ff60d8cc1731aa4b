/*
 * Deletes files and folder trees from disk and logs each deletion that succeeds. Attributes are
 * cleared first so that read-only items do not block a recursive delete.
 */
using LANLALOR.CDM.Models;
using System;
using System.IO;

namespace FENDAVIO.Helper
{
    public class FileFolderHandler
    {
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);
        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                log.Entry(39511, System.Diagnostics.EventLogEntryType.Information, false, filePath ?? "");
            }
        }

        /// <summary>
        /// A failure of the recursive delete is swallowed, and nothing is logged. Errors while
        /// resetting attributes happen before the try and reach the caller.
        /// </summary>
        public static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                DirectoryInfo baseDir = new DirectoryInfo(path);
                setAttributesNormal(baseDir);
                try
                {
                    baseDir.Delete(true);
                    log.Entry(39538, System.Diagnostics.EventLogEntryType.Information, false, " " + path);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first, resetting each subfolder's contents before the subfolder
        /// itself, then the files, then the folder passed in.
        /// </summary>
        public static void setAttributesNormal(DirectoryInfo dir)
        {
            foreach (var subDir in dir.GetDirectories())
            {
                setAttributesNormal(subDir);
                subDir.Attributes = FileAttributes.Normal;
            }
            foreach (var file in dir.GetFiles())
                file.Attributes = FileAttributes.Normal;
            dir.Attributes = FileAttributes.Normal;
        }
    }
}

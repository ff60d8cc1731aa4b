/*
 * Decides whether a drive's folder shortcut under drivePath needs to be created. It returns false,
 * logging event 39703, when the drive letter's root is not reachable, and true when the shortcut
 * folder is absent. Otherwise it reads the folder's link through Shell32 and compares it with the
 * WebDAV UNC form of driveUrl. A link it can read always yields false, with a mismatch logged as
 * event 39704. A folder whose link cannot be read is deleted and yields true.
 */
using System;
using System.Diagnostics;
using System.IO;
using FENDAVIO.Extensions;
using Logger;
using Shell32;

namespace FENDAVIO.Helper
{
    public class ShortcutHelper
    {
        private static readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);

        public static bool CheckFolderForShouldMap(Uri driveUrl, string driveLetter, string drivePath, string driveLabel)
        {
            //verify the drive is correctly mapped
            if (!Directory.Exists(driveLetter + ":\\"))
            {
                log.Entry(39703, EventLogEntryType.Warning, false, $" {driveLetter}");
                return false;
            }
            else
            {
                //trim the space created by sanitisation to avoid conflicts
                string path = (drivePath + "\\" + driveLabel.SanitiseForFolder()).Trim();
                //verify the folder is there
                if (!Directory.Exists(path))
                {
                    return true;
                }
                else
                {
                    #region Get Linked Folder and Verify
                    string dir = Path.GetDirectoryName(path);
                    string file = Path.GetFileName(path);

                    string linkedFolder = null;

                    //To get linked folder path, create shell object
                    Shell32.Shell shell = new Shell32.Shell();
                    //In Shell object, create folder object
                    Shell32.Folder folder = shell.NameSpace(dir);
                    //In Folder object, create FolderItem object
                    Shell32.FolderItem folderItem = folder.Items().Item(file);

                    // When the shell returns no item for the folder name, the method returns false
                    // and nothing is deleted.
                    if (folderItem != null)
                    {
                        try
                        {
                            ShellLinkObject link = folderItem.GetLink;
                            linkedFolder = link.Path;

                            //build the intended path
                            string intendedPath = driveUrl.ToString()
                                .Replace("http://", "\\\\")
                                .Replace("https://", "\\\\")
                                .Replace(driveUrl.Host, driveUrl.Host + (driveUrl.Scheme == Uri.UriSchemeHttps ? "@SSL\\DavWWWRoot" : "\\DavWWWRoot"))
                                .Replace("/", "\\");

                            if (linkedFolder.Equals(intendedPath, StringComparison.InvariantCultureIgnoreCase))
                                return false;
                            else
                            {
                                // A mismatch is only logged; returning false leaves the shortcut
                                // that points elsewhere in place.
                                log.Entry(39704, EventLogEntryType.Warning, false, $" {driveLabel}");
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            // Reading the link threw, so the folder is torn down the same way as
                            // in QuickAccess.DeleteLnk: ReadOnly is cleared on two levels of
                            // subfolders, every file and the folder itself. Returning true then
                            // lets the caller map it again.
                            DirectoryInfo dirInfo = new DirectoryInfo(path);

                            foreach (DirectoryInfo childs in dirInfo.EnumerateDirectories())
                            {
                                foreach (DirectoryInfo files in childs.EnumerateDirectories())
                                {
                                    files.Attributes &= ~FileAttributes.ReadOnly;
                                    files.Delete(true);
                                }

                                childs.Attributes &= ~FileAttributes.ReadOnly;
                                childs.Delete(true);
                            }

                            foreach (FileInfo fInfo in dirInfo.EnumerateFiles())
                            {
                                fInfo.Attributes = fInfo.Attributes & ~FileAttributes.ReadOnly;
                                fInfo.Attributes = fInfo.Attributes & ~FileAttributes.ReadOnly;
                                fInfo.Delete();
                            }
                            dirInfo.Attributes &= ~FileAttributes.ReadOnly;
                            dirInfo.Delete(true);

                            return true;
                        }
                    }
                    else
                        return false;
                    #endregion
                }
            }
        }
    }
}

/*
 * Pins a container folder under the Quick Access path to the shell's home view and fills it with
 * folder shortcuts, one per label, then removes them again. AddFolderToQuickAccess does all its
 * work on a dedicated thread and blocks until it ends. On first use it creates the container and
 * gives it an icon. It pins the container through a PowerShell-created shell.application object,
 * then keeps, rebuilds or creates the label's subfolder, using DeleteLnk to clear a stale one and
 * CreateFolderShortcut to write desktop.ini and target.lnk. RemoveFolderFromQuickAccess deletes
 * one shortcut folder and, once no subfolders remain, unpins and deletes the container, swallowing
 * every error.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using LANLALOR.CDM.Models;
using FENDAVIO.Extensions;
using Shell32;
using System.IO;
using FENDAVIO.Language;

namespace FENDAVIO.Helper
{
    public class QuickAccess
    {
        [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);
        /// <summary>
        /// The token is only checked while a new container is being set up, so cancelling has no
        /// effect once the container exists. Any exception, including OperationCanceledException,
        /// is caught inside the worker thread and discarded, so the caller gets no failure signal.
        /// </summary>
        public static void AddFolderToQuickAccess(string targetFolder, string Label, string iconPath, CancellationToken token)
        {
            Thread runFolderCreationThread = new Thread(() =>
            {
                try
                {
                    //Create the Cloud Drive Mapper Folder
                    string folderPath = GeneralSettings.quickAccessPath + "\\Cloud Drive Mapper";

                    // Folder creation, the icon and the pause run only on first use; an existing
                    // container is reused as it is.
                    if (!Directory.Exists(folderPath))
                    {
                        // A failed create is ignored here; if the folder is then missing, the icon
                        // step below can throw into the outer catch, and nothing further runs.
                        try
                        {
                            DirectoryInfo folder = Directory.CreateDirectory(folderPath);
                            folder.Refresh();
                        }
                        catch (Exception) { }

                        FolderIcons.FolderIcon iconHandler = new FolderIcons.FolderIcon(folderPath);
                        iconHandler.CreateFolderIcon(IconHandler.lanlalorIconPath, "Cloud Drive Mapper", false);
                        token.ThrowIfCancellationRequested();

                        // Pauses half a second after the icon is set up, before the shell is asked
                        // to pin the folder; a cancel that arrives during the pause is caught by
                        // the check that follows.
                        Thread.Sleep(500);
                        token.ThrowIfCancellationRequested();
                    }

                    using (Runspace runspace = RunspaceFactory.CreateRunspace())
                    {
                        runspace.Open();

                        PowerShell ps = PowerShell.Create();

                        Collection<PSObject> output = ps.AddCommand("New-Object").AddParameter("ComObject", "shell.application").Invoke();
                        // If New-Object returns nothing, the null-conditional chain leaves items
                        // null and pinning is skipped without error.
                        object items = output?.FirstOrDefault()?.Methods["NameSpace"].Invoke(folderPath);

                        // The pintohome verb is invoked on the folder's own item on every call,
                        // even when the container was already there.
                        if (items != null)
                            ((dynamic)items).Self.InvokeVerb("pintohome");
                        ps.Dispose();

                    }

                    // Label is used unchanged, while RemoveFolderFromQuickAccess passes its name
                    // through SanitiseForFolder, so the two paths only match when Label is already
                    // in that form.
                    string targetPath = folderPath + "\\" + Label;

                    bool shouldFolderBeCreated = false;

                    // No folder means create it. A folder whose link resolves to targetFolder is
                    // kept. A link to anywhere else, or a link read that throws, means delete and
                    // recreate. A folder for which the shell returns no item is left alone and
                    // nothing is created.
                    if (Directory.Exists(targetPath))
                    {
                        #region Get Linked Folder and Verify
                        string dir = Path.GetDirectoryName(targetPath);
                        string file = Path.GetFileName(targetPath);

                        string linkedFolder = null;

                        //To get linked folder path, create shell object
                        Shell32.Shell shell = new Shell32.Shell();
                        //In Shell object, create folder object
                        Shell32.Folder folder = shell.NameSpace(dir);
                        //In Folder object, create FolderItem object
                        Shell32.FolderItem folderItem = folder.Items().Item(file);

                        if (folderItem != null)
                        {
                            try
                            {
                                ShellLinkObject link = folderItem.GetLink;
                                linkedFolder = link.Path;

                                // Comparison ignores case, so a link to \\Srv\DavWWWRoot\a matches
                                // a targetFolder of \\srv\davwwwroot\a and the shortcut is left
                                // untouched.
                                if (linkedFolder.Equals(targetFolder, StringComparison.InvariantCultureIgnoreCase))
                                    shouldFolderBeCreated = false;
                                else
                                {
                                    DeleteLnk(targetPath);
                                    shouldFolderBeCreated = true;
                                }
                            }
                            catch (Exception)
                            {
                                DeleteLnk(targetPath);
                                shouldFolderBeCreated = true;
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        shouldFolderBeCreated = true;
                    }

                    if (shouldFolderBeCreated) CreateFolderShortcut(targetPath, targetFolder, iconPath);

                }
                catch (Exception)
                {

                }
            });

            // Apartment state has to be set before Start because it cannot change once the thread
            // runs; Join makes the public call synchronous.
            runFolderCreationThread.SetApartmentState(ApartmentState.STA);
            runFolderCreationThread.Start();
            runFolderCreationThread.Join();
        }

        /// <summary>
        /// Clears ReadOnly on the folder's subfolders, their subfolders and files, and the folder
        /// itself before deleting each one. CreateFolderShortcut marks the shortcut folder
        /// read-only, and a read-only directory cannot be deleted; levels deeper than two are left
        /// to Delete(true).
        /// </summary>
        private static void DeleteLnk(string dir)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dir);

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
        }

        /// <summary>
        /// Makes targetPath a folder shortcut (desktop.ini and target.lnk) that opens targetFolder.
        /// Shell32 needs an STA thread.
        /// </summary>
        internal static void CreateFolderShortcut(string targetPath, string targetFolder, string iconPath)
        {
            //Create the target folder
            try
            {
                // A failed create is ignored; if the folder does not exist, the WriteAllBytes
                // below throws to the caller.
                DirectoryInfo createdFolder = Directory.CreateDirectory(targetPath);
                createdFolder.Refresh();
            }
            catch (Exception) { }

            string desktopIni = targetPath + "\\desktop.ini";

            string linkPath = targetPath + "\\target.lnk";

            // An empty target.lnk is written first so the shell can list it as a FolderItem and
            // return a ShellLinkObject for it; the real link data is written only by Save at the
            // end.
            File.WriteAllBytes(linkPath, new byte[0]);

            Shell32.Shell shell = new Shell32.Shell();
            Shell32.Folder folder = shell.NameSpace(targetPath);
            Shell32.FolderItem folderItem = folder.Items().Item("target.lnk");
            Shell32.ShellLinkObject link = folderItem.GetLink;

            //Set the folder to be a system folder so that it will be automatically styled as a shortcut
            DirectoryInfo dir = new DirectoryInfo(targetPath);
            // Marking the folder System, together with ReadOnly further down, makes the shell read
            // its desktop.ini instead of treating it as a plain folder.
            dir.Attributes |= FileAttributes.System;

            //Delete the old desktop.ini
            if (File.Exists(desktopIni)) File.Delete(desktopIni);

            // The file is created and closed first, then overwritten by the non-appending
            // StreamWriter; the written text uses bare \n line breaks.
            File.Create(desktopIni).Dispose();

            //Write the contents out for the shortcut
            using (StreamWriter sw = new StreamWriter(desktopIni, false))
            {
                sw.Write("[.ShellClassInfo]\nCLSID2={0AFACED1-E828-11D1-9187-B532F1E9575D}\nFlags=2");
            }

            FileInfo iniAttribute = new FileInfo(desktopIni);

            //Set the folder as read-only - this has to come after creation of desktop.ini
            dir.Attributes |= FileAttributes.ReadOnly;

            // Link properties are held in the COM object only; nothing on disk changes until Save.
            link.Path = targetFolder;

            // A null iconPath keeps the link's default icon; index 0 selects the first icon in the
            // given file.
            if (iconPath != null)
                link.SetIconLocation(iconPath, 0);

            // The description embeds the local time of creation, so it changes every time the
            // shortcut is rebuilt.
            link.Description = $"{Resource.ConvergeDriveDescription} - {DateTime.Now}";

            //Save the link
            link.Save();
        }

        /// <summary>
        /// The container is removed only when no subfolders are left in it; any failure, including
        /// a missing container, is swallowed.
        /// </summary>
        public static void RemoveFolderFromQuickAccess(string Name)
        {
            try
            {
                //Delete the Target Folder, but don't clean up the folder, that should be done somewhere else.
                string SafeName = Name.SanitiseForFolder();

                string folderPath = GeneralSettings.quickAccessPath + "\\Cloud Drive Mapper";

                DirectoryInfo targetFolder = new DirectoryInfo(folderPath + "\\" + SafeName);
                // A subfolder that is already gone still lets the branded folder be cleaned up.
                if (targetFolder.Exists)
                {
                    targetFolder.Attributes &= ~FileAttributes.ReadOnly;
                    targetFolder.Delete(true);
                }

                //After removing a folder, cleanup the quick access if it is empty
                int num = Directory.EnumerateDirectories(folderPath).Count();

                if (num == 0)
                {
                    using (Runspace runspace = RunspaceFactory.CreateRunspace())
                    {
                        runspace.Open();

                        PowerShell ps = PowerShell.Create();

                        // The script lists the items of a shell namespace, picks the one whose
                        // name equals the container's name and invokes unpinfromhome on it.
                        // Unpinning runs before the folder is deleted, while the item can still be
                        // found.
                        string Remove = "((New-Object -ComObject shell.application).Namespace(\"shell:::{679f85cb-0220-4080-b29b-5540cc05aab6}\").Items() | Where-Object { $_.Name -EQ \"Cloud Drive Mapper\" }).InvokeVerb(\"unpinfromhome\")";

                        ps.AddScript(Remove);
                        ps.Invoke();
                        ps.Dispose();
                    }

                    DirectoryInfo folder = new DirectoryInfo(folderPath);
                    // ReadOnly is cleared first because a read-only directory cannot be deleted;
                    // Delete(true) then removes whatever files remain inside.
                    folder.Attributes &= ~FileAttributes.ReadOnly;
                    folder.Delete(true);
                }
            }
            catch (Exception) { }
        }
    }
}

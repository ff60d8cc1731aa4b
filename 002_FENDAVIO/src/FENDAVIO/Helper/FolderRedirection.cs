/*
 * Redirects the user's shell known folders (Documents, Desktop, Pictures, Videos, Music,
 * Favorites, Downloads) to folders under a base path, and later puts them back at their defaults.
 * Each Redirect method reads a configured folder name from the shared user-details model and
 * creates the target directory. If the related known folders do not already all point there, it
 * queues one entry per folder in RedirectionActions.Paths. Action then applies the queue by
 * setting each folder's expanded path and refreshes the shell. Restore has GetDefaults queue each
 * configured folder's default path in RedirectionRestores.Paths, applies those entries, refreshes,
 * and then clears the redirection settings that GetDefaults depends on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Syroot.Windows.IO;

namespace FENDAVIO.Helper
{
    using Models = LANLALOR.CDM.Models;

    public static class FolderRedirection
    {
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);

        #region MemberVariables
        /// <summary>
        /// One pending change: the known folder to move and the absolute path to give it. It is
        /// used for redirections and restores alike.
        /// </summary>
        public class RedirectionPaths
        {
            public KnownFolderType HiveKey { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Event IDs and flag values passed to SHChangeNotify by the refresh methods below.
        /// </summary>
        const int SHCNE_ALLEVENTS = 0x7FFFFFFF;
        const int SHCNE_ASSOCCHANGED = 0x08000000;
        const int SHCNE_UPDATEDIR = 0x00001000;
        const uint SHCNF_IDLIST = 0x0000;
        const uint SHCNF_DWORD = 0x0003;
        const uint SHCNF_PATHW = 0x0005;
        #endregion

        #region DLLImports
        /// <summary>
        /// Tells the shell that something changed so open views re-read it. FullRefresh passes zero
        /// for both item pointers; FolderRefresh passes a path pointer.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Disable and revert are used as a pair around the process start in
        /// RefreshWindowsExplorer. The ref argument receives the state that has to be handed back
        /// to the revert call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
        #endregion

        #region RedirFuncs
        /// <summary>
        /// Queues Documents and DocumentsW10 for the same target and returns true. It returns false
        /// with nothing queued when no Documents name is configured or both folders already match.
        /// Example: base C:\Home with name Docs gives C:\Home\Docs. With ToRoot set it gives
        /// C:\Home\ with the trailing backslash, and the configured name is then only used as an
        /// on/off switch.
        /// </summary>
        public static bool RedirectDocuments(string folderRedirBasePath)
        {
            if (string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionDocuments))
            {
                return false;
            }
            bool result = false;

            string redirectFolderPath = string.Empty;
            if (Models.UserDetails.FolderRedirectionDocumentsToRoot)
            {
                // Docs to root, not appending sub-folder...
                redirectFolderPath = folderRedirBasePath + @"\";
            }
            else
            {
                // Docs to sub-folder, appending accordingly...
                redirectFolderPath = folderRedirBasePath + @"\" + Models.UserDetails.FolderRedirectionDocuments;
            }

            // The directory is created before the current paths are read. It is created even when
            // the method then returns false because nothing needs to change.
            CheckOrCreateDir(redirectFolderPath);

            KnownFolderType documentsHive = KnownFolderType.Documents;
            var kf = new KnownFolder(documentsHive);
            var docPath = kf.ExpandedPath;

            KnownFolderType documentsLibraryHive = KnownFolderType.DocumentsW10;
            KnownFolder kdl = new KnownFolder(documentsLibraryHive);
            var docLibPath = kdl.ExpandedPath;

            // String == is an ordinal, case-sensitive match, so a path that differs only in letter
            // case or a trailing separator counts as different. Both folders must already match to
            // skip; if only one does, both are queued.
            if (docPath == redirectFolderPath && docLibPath == redirectFolderPath)
            {
                // Already knows best, abort...
                return false;
            }

            // Entries are only appended here; the folders are not moved until Action replays the
            // list.
            RedirectionPaths tmp = new RedirectionPaths()
            {
                HiveKey = documentsHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp);

            RedirectionPaths tmp2 = new RedirectionPaths()
            {
                HiveKey = documentsLibraryHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp2);

            result = true;

            log.Entry((int)Logger.LogEventID.FolderRedir_Prep, EventLogEntryType.Information, true, " documents");
            return result;
        }

        /// <summary>
        /// Same flow as RedirectDocuments for the single Desktop folder, but the configured name is
        /// always appended. The computed path is stored in FolderRedirectionDesktopPath before the
        /// comparison, so it is set even when false is returned because Desktop already points
        /// there.
        /// </summary>
        public static bool RedirectDesktop(string folderRedirBasePath)
        {
            if (string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionDesktop))
            {
                return false;
            }

            bool result = false;

            string redirectFolderPath = folderRedirBasePath + @"\" + Models.UserDetails.FolderRedirectionDesktop;
            Models.UserDetails.FolderRedirectionDesktopPath = redirectFolderPath;

            CheckOrCreateDir(redirectFolderPath);

            KnownFolderType desktopHive = KnownFolderType.Desktop;
            var kf = new KnownFolder(desktopHive);
            var deskPath = kf.ExpandedPath;

            if (deskPath == redirectFolderPath)
            {
                // Already knows best, abort...
                return false;
            }

            RedirectionPaths tmp = new RedirectionPaths()
            {
                HiveKey = desktopHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp);
            result = true;

            log.Entry((int)Logger.LogEventID.FolderRedir_Prep, EventLogEntryType.Information, true, " desktop");
            return result;
        }

        /// <summary>
        /// Pictures, PicturesLibrary and PicturesW10 share one target. All three are queued unless
        /// every one of them already equals it exactly.
        /// </summary>
        public static bool RedirectPictures(string folderRedirBasePath)
        {
            if (string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionPictures))
            {
                return false;
            }
            bool result = false;

            string redirectFolderPath = folderRedirBasePath + @"\" + Models.UserDetails.FolderRedirectionPictures;

            CheckOrCreateDir(redirectFolderPath);

            KnownFolderType picturesHive = KnownFolderType.Pictures;
            var kf = new KnownFolder(picturesHive);
            var pixPath = kf.ExpandedPath;

            KnownFolderType picturesLibraryHive = KnownFolderType.PicturesLibrary;
            KnownFolder kpl = new KnownFolder(picturesLibraryHive);
            var pixLibPath = kpl.ExpandedPath;

            KnownFolderType picturesLibraryHive10 = KnownFolderType.PicturesW10;
            KnownFolder kpl10 = new KnownFolder(picturesLibraryHive10);
            var pixLibPath10 = kpl10.ExpandedPath;

            if (pixPath == redirectFolderPath && pixLibPath == redirectFolderPath && pixLibPath10 == redirectFolderPath)
            {
                // Already knows best, abort...
                return false;
            }

            RedirectionPaths tmp = new RedirectionPaths()
            {
                HiveKey = picturesHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp);

            RedirectionPaths tmp2 = new RedirectionPaths()
            {
                HiveKey = picturesLibraryHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp2);

            RedirectionPaths tmp3 = new RedirectionPaths()
            {
                HiveKey = picturesLibraryHive10,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp3);
            result = true;

            log.Entry((int)Logger.LogEventID.FolderRedir_Prep, EventLogEntryType.Information, true, " pictures");
            return result;
        }

        /// <summary>
        /// Same three-folder pattern as RedirectPictures, for Videos, VideosLibrary and VideosW10.
        /// </summary>
        public static bool RedirectVideos(string folderRedirBasePath)
        {
            if (string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionVideos))
            {
                return false;
            }

            bool result = false;

            string redirectFolderPath = folderRedirBasePath + @"\" + Models.UserDetails.FolderRedirectionVideos;

            CheckOrCreateDir(redirectFolderPath);

            KnownFolderType videosHive = KnownFolderType.Videos;
            var kf = new KnownFolder(videosHive);
            var vidPath = kf.ExpandedPath;

            KnownFolderType videosHive2 = KnownFolderType.VideosLibrary;
            KnownFolder kvl = new KnownFolder(videosHive2);
            var vidPath2 = kvl.ExpandedPath;

            KnownFolderType videosHive10 = KnownFolderType.VideosW10;
            KnownFolder kvl10 = new KnownFolder(videosHive10);
            var vidPath10 = kvl10.ExpandedPath;

            if (vidPath == redirectFolderPath && vidPath2 == redirectFolderPath && vidPath10 == redirectFolderPath)
            {
                // Already knows best, abort...
                return false;
            }

            RedirectionPaths tmp = new RedirectionPaths()
            {
                HiveKey = videosHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp);

            RedirectionPaths tmp2 = new RedirectionPaths()
            {
                HiveKey = videosHive2,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp2);

            RedirectionPaths tmp3 = new RedirectionPaths()
            {
                HiveKey = videosHive10,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp3);

            result = true;

            log.Entry((int)Logger.LogEventID.FolderRedir_Prep, EventLogEntryType.Information, true, " videos");
            return result;
        }

        /// <summary>
        /// Same three-folder pattern as RedirectPictures, for Music, MusicLibrary and MusicW10.
        /// </summary>
        public static bool RedirectMusic(string folderRedirBasePath)
        {
            if (string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionMusic))
            {
                return false;
            }

            bool result = false;

            string redirectFolderPath = folderRedirBasePath + @"\" + Models.UserDetails.FolderRedirectionMusic;

            CheckOrCreateDir(redirectFolderPath);

            KnownFolderType musicHive = KnownFolderType.Music;
            var kf = new KnownFolder(musicHive);
            var music = kf.ExpandedPath;

            KnownFolderType musicHive2 = KnownFolderType.MusicLibrary;
            KnownFolder kml = new KnownFolder(musicHive2);
            var music2 = kml.ExpandedPath;

            KnownFolderType musicHive10 = KnownFolderType.MusicW10;
            KnownFolder kml10 = new KnownFolder(musicHive10);
            var music10 = kml10.ExpandedPath;

            if (music == redirectFolderPath && music2 == redirectFolderPath && music10 == redirectFolderPath)
            {
                // Already knows best, abort...
                return false;
            }

            RedirectionPaths tmp = new RedirectionPaths()
            {
                HiveKey = musicHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp);

            RedirectionPaths tmp2 = new RedirectionPaths()
            {
                HiveKey = musicHive2,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp2);

            RedirectionPaths tmp3 = new RedirectionPaths()
            {
                HiveKey = musicHive10,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp3);
            result = true;

            log.Entry((int)Logger.LogEventID.FolderRedir_Prep, EventLogEntryType.Information, true, " music");
            return result;
        }

        /// <summary>
        /// Single-folder variant, like RedirectDesktop, but without storing the computed path
        /// anywhere.
        /// </summary>
        public static bool RedirectFavorites(string folderRedirBasePath)
        {
            if (string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionFavorites))
            {
                return false;
            }

            bool result = false;

            string redirectFolderPath = folderRedirBasePath + @"\" + Models.UserDetails.FolderRedirectionFavorites;
            CheckOrCreateDir(redirectFolderPath);

            KnownFolderType favoritesHive = KnownFolderType.Favorites;
            var kf = new KnownFolder(favoritesHive);
            var favPath = kf.ExpandedPath;

            if (favPath == redirectFolderPath)
            {
                // Already knows best, abort...
                return false;
            }
            RedirectionPaths tmp = new RedirectionPaths()
            {
                HiveKey = favoritesHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp);
            result = true;

            log.Entry((int)Logger.LogEventID.FolderRedir_Prep, EventLogEntryType.Information, true, " favorites");
            return result;
        }

        /// <summary>
        /// Two-folder variant, like RedirectDocuments, for Downloads and DownloadsW10, always using
        /// a subfolder.
        /// </summary>
        public static bool RedirectDownloads(string folderRedirBasePath)
        {
            if (string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionDownloads))
            {
                return false;
            }

            bool result = false;

            string redirectFolderPath = folderRedirBasePath + @"\" + Models.UserDetails.FolderRedirectionDownloads;

            CheckOrCreateDir(redirectFolderPath);

            KnownFolderType downloadHive = KnownFolderType.Downloads;
            var kf = new KnownFolder(downloadHive);
            var dwPath = kf.ExpandedPath;
            KnownFolderType downloadHive2 = KnownFolderType.DownloadsW10;
            KnownFolder kf2 = new KnownFolder(downloadHive2);
            var dwPath2 = kf2.ExpandedPath;


            if (dwPath == redirectFolderPath && dwPath2 == redirectFolderPath)
            {
                // Already knows best, abort...
                return false;
            }
            RedirectionPaths tmp = new RedirectionPaths()
            {
                HiveKey = downloadHive,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp);

            RedirectionPaths tmp2 = new RedirectionPaths()
            {
                HiveKey = downloadHive2,
                Path = redirectFolderPath
            };

            RedirectionActions.Paths.Add(tmp2);
            result = true;

            log.Entry((int)Logger.LogEventID.FolderRedir_Prep, EventLogEntryType.Information, true, " downloads");
            return result;
        }

        /// <summary>
        /// Directory.CreateDirectory creates any missing parts of the path and otherwise returns
        /// the existing directory. The method returns true, or false only when the call inside the
        /// try throws. The Redirect callers ignore the return value.
        /// </summary>
        private static bool CheckOrCreateDir(string path)
        {
            DirectoryInfo di = Directory.CreateDirectory(path);
            try
            {
                DirectoryInfo diTmp = Directory.CreateDirectory(path);
                diTmp.Refresh();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends change notifications with no item pointers, so the shell refreshes broadly rather
        /// than one path, then launches ie4uinit. Action and Restore call it only when their
        /// refresh flag is set.
        /// </summary>
        public static void FullRefresh()
        {
            SHChangeNotify(SHCNE_ALLEVENTS, SHCNF_DWORD, IntPtr.Zero, IntPtr.Zero);
            SHChangeNotify(SHCNE_UPDATEDIR, 0x0, IntPtr.Zero, IntPtr.Zero);
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0x0, IntPtr.Zero, IntPtr.Zero);
            RefreshWindowsExplorer();
        }

        /// <summary>
        /// Notifies the shell that one directory changed. The path is marshalled as UTF-16 because
        /// SHCNF_PATHW takes a wide-character path.
        /// </summary>
        public static void FolderRefresh(string folder)
        {
            // The unmanaged copy made here is released once the shell has been notified.
            IntPtr strPtr = Marshal.StringToHGlobalUni(folder);
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW, strPtr, IntPtr.Zero);
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_PATHW, IntPtr.Zero, IntPtr.Zero);
            Marshal.FreeHGlobal(strPtr);
        }

        /// <summary>
        /// Starts ie4uinit.exe with -show and does not wait for it to finish. Any exception,
        /// including a failed start, is swallowed, so a refresh problem never reaches the caller.
        /// </summary>
        public static void RefreshWindowsExplorer()
        {
            log.Entry((int)Logger.LogEventID.FolderRedir_Refreshing, EventLogEntryType.Information, true);
            try
            {
                IntPtr OldValue = IntPtr.Zero;
                // A 32-bit process on 64-bit Windows would otherwise be sent to SysWOW64;
                // disabling redirection makes the lookup use the native System32 copy. Redirection
                // is reverted right after Start, not after the process exits, and also when Start
                // throws.
                Wow64DisableWow64FsRedirection(ref OldValue);
                Process proc = new Process();
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.FileName = "ie4uinit.exe";
                proc.StartInfo.Arguments = " -show";
                try
                {
                    proc.Start();
                }
                finally
                {
                    Wow64RevertWow64FsRedirection(OldValue);
                }
                // Disposing only releases this object's handle; the started process keeps running.
                proc.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shared queue filled by the Redirect methods and read by Action. It is static, so it
        /// lasts for the process, and Action iterates it without emptying it.
        /// </summary>
        public static class RedirectionActions
        {
            public static List<RedirectionPaths> Paths = new List<RedirectionPaths>();
        }
        /// <summary>
        /// Filled by GetDefaults through BuildRestoreHives and replayed by Restore, which does not
        /// empty it either.
        /// </summary>
        public static class RedirectionRestores
        {
            public static List<RedirectionPaths> Paths = new List<RedirectionPaths>();
        }

        /// <summary>
        /// Does nothing unless redirection was applied or a refresh was detected. Each queued
        /// folder is set on its own; a failure is logged and the loop goes on. The refresh runs if
        /// any folder was set, or if RefreshDetected was already true, so a detected refresh with
        /// an empty queue still refreshes.
        /// </summary>
        public static void Action()
        {
            if (!Models.UserDetails.RedirApplied && !Models.UserDetails.RefreshDetected)
            {
                return;
            }
            bool doRefresh = Models.UserDetails.RefreshDetected;

            foreach (RedirectionPaths dir in RedirectionActions.Paths)
            {
                try
                {
                    var kf1 = new KnownFolder(dir.HiveKey);
                    // Assigning ExpandedPath is what moves the known folder. If it throws, this
                    // entry's success log and refresh flag are skipped.
                    kf1.ExpandedPath = dir.Path;
                    var defaultPath = kf1.DefaultPath;

                    log.Entry((int)Logger.LogEventID.FolderRedir_Redirected, EventLogEntryType.Information, true, " " + dir.Path);
                    doRefresh = true;
                }
                catch (Exception ex)
                {
                    log.Entry((int)Logger.LogEventID.FolderRedir_Failed, EventLogEntryType.Error, false, " " + dir.Path + " " + Language.Resource.logfill_2 + " " + ex.Message);
                }
            }

            if (doRefresh)
                FullRefresh();
        }

        /// <summary>
        /// GetDefaults must run first because it reads the settings that are cleared at the end.
        /// Restore failures are logged per folder. Afterwards every folder-redirection setting is
        /// reset, including FolderRedirectionEnabled, whether or not any restore succeeded. A
        /// second call therefore adds no new entries.
        /// </summary>
        public static void Restore()
        {
            GetDefaults();
            bool doRefresh = false;

            foreach (RedirectionPaths dir in RedirectionRestores.Paths)
            {
                try
                {
                    var kf2 = new KnownFolder(dir.HiveKey);
                    kf2.ExpandedPath = dir.Path;
                    doRefresh = true;
                }
                catch (Exception ex)
                {
                    log.Entry((int)Logger.LogEventID.FolderRedir_RestoreFail, EventLogEntryType.Error, false, string.Format(" {0} {1} {2}", dir.HiveKey, Language.Resource.logfill_2, ex.Message));
                }
            }

            if (doRefresh)
            {
                FullRefresh();
            }
            Models.UserDetails.FolderRedirectionDesktop = null;
            Models.UserDetails.FolderRedirectionDesktopPath = null;
            Models.UserDetails.FolderRedirectionDocuments = null;
            Models.UserDetails.FolderRedirectionDocumentsToRoot = false;
            Models.UserDetails.FolderRedirectionDownloads = null;
            Models.UserDetails.FolderRedirectionEnabled = false;
            Models.UserDetails.FolderRedirectionFavorites = null;
            Models.UserDetails.FolderRedirectionMusic = null;
            Models.UserDetails.FolderRedirectionPictures = null;
            Models.UserDetails.FolderRedirectionRoot = null;
            Models.UserDetails.FolderRedirectionVideos = null;
        }

        /// <summary>
        /// Queues the default path of each known folder in every configured category, using the
        /// same folder groups as the Redirect methods. For example, a Music name queues Music,
        /// MusicLibrary and MusicW10. It returns at once when redirection is disabled.
        /// </summary>
        public static void GetDefaults()
        {
            if (!Models.UserDetails.FolderRedirectionEnabled)
            {
                return;
            }

            if (!string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionDocuments))
            {
                BuildRestoreHives(KnownFolderType.Documents);
                BuildRestoreHives(KnownFolderType.DocumentsW10);
            }
            if (!string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionDesktop))
            {
                BuildRestoreHives(KnownFolderType.Desktop);
            }
            if (!string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionPictures))
            {
                BuildRestoreHives(KnownFolderType.Pictures);
                BuildRestoreHives(KnownFolderType.PicturesLibrary);
                BuildRestoreHives(KnownFolderType.PicturesW10);
            }
            if (!string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionVideos))
            {
                BuildRestoreHives(KnownFolderType.Videos);
                BuildRestoreHives(KnownFolderType.VideosLibrary);
                BuildRestoreHives(KnownFolderType.VideosW10);
            }
            if (!string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionMusic))
            {
                BuildRestoreHives(KnownFolderType.Music);
                BuildRestoreHives(KnownFolderType.MusicLibrary);
                BuildRestoreHives(KnownFolderType.MusicW10);
            }
            if (!string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionFavorites))
            {
                BuildRestoreHives(KnownFolderType.Favorites);
            }
            if (!string.IsNullOrEmpty(Models.UserDetails.FolderRedirectionDownloads))
            {
                BuildRestoreHives(KnownFolderType.Downloads);
                BuildRestoreHives(KnownFolderType.DownloadsW10);
            }

        }

        /// <summary>
        /// Reads the folder's default path and queues it. If creating the KnownFolder or reading
        /// DefaultPath throws, the folder is logged and left out, and Restore simply never sees it.
        /// </summary>
        private static void BuildRestoreHives(KnownFolderType hive)
        {
            KnownFolder kf;
            RedirectionPaths tmpFolderRestore;
            try
            {
                kf = new KnownFolder(hive);
                tmpFolderRestore = new RedirectionPaths()
                {
                    HiveKey = hive,
                    Path = kf.DefaultPath
                };
                RedirectionRestores.Paths.Add(tmpFolderRestore);
                log.Entry((int)Logger.LogEventID.FolderRedir_RestorePopulate, EventLogEntryType.Information, true, string.Format(" {0} / {1}", hive, kf.DefaultPath));
            }
            catch (Exception ex)
            {
                log.Entry((int)Logger.LogEventID.FolderRedir_RestorePopulateFail, EventLogEntryType.Error, false, string.Format(" {0} {1} {2}", hive, Language.Resource.logfill_2, ex.Message));
            }
        }
        #endregion
    }
}

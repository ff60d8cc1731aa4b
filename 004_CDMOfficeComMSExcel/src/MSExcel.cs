/*
 * Redirects Excel workbooks on a mapped drive to their online address so they open in co-authoring
 * mode. When a workbook opens, or a Save As finishes, HandleOpening looks up the drive letter in
 * the loaded mapping, builds the remote address, launches Excel on it and closes the local copy. A
 * dictionary entry keyed by the lowercased remote address blocks a second launch of the same file
 * while a background thread waits. When the online workbook opens, the same handler marks that
 * entry loaded, and the thread then removes the local path from the recent-files list. If no
 * mapping loads, nothing is redirected.
 */
using CDMOfficeComShared.Helpers;
using LANLALOR.CDM.Models;
using NetOffice.ExcelApi;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace CDMOfficeComMSExcel
{
    [ComVisible(true)]
    [Guid("7ce90a1c-19fd-4a93-a9fb-2423dd7eea5e")]
    [ProgId("CDMOfficeComMSExcel.MSExcel")]
    [NetOffice.Tools.COMAddinAttribute("CDMOfficeComMSExcel", "Fabrikam COM Add-In for MS Excel", NetOffice.Tools.LoadBehavior.LoadAtStartup)]
    public class MSExcel : NetOffice.ExcelApi.Tools.COMAddin
    {
        /// <summary>
        /// Pending launches keyed by lowercased remote address. Entries are added and flagged on
        /// Excel's event thread and removed by background threads, so a concurrent dictionary is
        /// used.
        /// </summary>
        private ConcurrentDictionary<string, CoAuthCache> docs = new ConcurrentDictionary<string, CoAuthCache>();
        private CoAuthRegistry _coAuthRegistry = new CoAuthRegistry();
        private readonly CoAuthConfig coAuthConfig;
        private readonly EventLogger _log;
        private readonly CoAuthMappings _coAuthMappings;
        private readonly GenericHelper _genericHelper;

        public MSExcel()
        {
            // Log settings are read from the registry before anything else so the logger exists
            // for every later step, including the mapping load.
            var registryValues = _coAuthRegistry.GetLogDetails();
            _log = new EventLogger(LogSource.Excel, registryValues.VerboseSetting, 
                registryValues.WriteLogToFile, registryValues.WriteToEventLog);
            _coAuthMappings = new CoAuthMappings(_log);
            _genericHelper = new GenericHelper(_log);
            _coAuthRegistry.SetLogger(_log);
            _log.Entry(22222, EventLogEntryType.Information, true, "Excel loaded");
            OnConnection += MyAddin_OnConnection;
            // A null config leaves the add-in loaded but passive: the open handler returns early
            // and GetMapping reports no match.
            coAuthConfig = _coAuthMappings.LoadConfigMappings();
            if (coAuthConfig == null)
                _log.Entry(22222, EventLogEntryType.Information, true, "Mapping not loaded");
            else
                _log.Entry(22222, EventLogEntryType.Information, true, "Mapping loaded successfully");
        }

        void MyAddin_OnConnection(object application, NetOffice.Tools.ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // The workbook events are hooked here, once the host has connected, rather than in the
            // constructor.
            Application.WorkbookOpenEvent += Application_WorkbookOpenEvent;
            Application.WorkbookBeforeSaveEvent += Application_WorkbookBeforeSaveEvent;
        }

        void Application_WorkbookBeforeSaveEvent(Workbook doc, bool saveAsUI, ref bool cancel)
        {
            // Only a save that shows the Save As dialog is followed, since that is when the
            // workbook may have moved to a mapped path.
            if (!saveAsUI) return;

            // The wait runs on its own thread so the save it is waiting for can proceed.
            var thread = new Thread(() =>
            {
                // wait for save
                while (true) 
                {
                    try 
                    {
                        // This COM call sits inside the try so that, while Excel is busy, the
                        // failure is caught and retried after 200 ms rather than ending the
                        // thread.
                        var app = doc.Application;
                        while (!doc.Saved)
                        {
                            Thread.Sleep(200);
                        }
                        break;

                    } catch
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                }

                // handover to custom save code.
                Application_DocumentAfterSave(doc, !doc.Saved);

            }); thread.Start();
        }

        void Application_DocumentAfterSave(Workbook doc, bool isCanceled)
        {
            if (isCanceled) return;

            // The workbook wrapper is disposed once handling ends.
            using (doc)
            {
                _log.Entry(22222, EventLogEntryType.Information, true, "Document " + doc.Path + " has been saved so now loading online version");
                HandleOpening(doc);
            }
        }

        private bool GetMapping(char driveLetter, out string remoteUrl)
        {
            if (coAuthConfig == null)
            {
                remoteUrl = null;
                return false;
            }
            // Slashes are trimmed from both ends of the URL. A missing drive letter or an empty
            // URL makes this return false.
            remoteUrl = coAuthConfig.MappingItems.FirstOrDefault(x => x.DriveLetter == driveLetter)?.RemoteUrl?.Trim('/');
            return !string.IsNullOrEmpty(remoteUrl);
        }

        void Application_WorkbookOpenEvent(Workbook doc)
        {
            if (coAuthConfig == null) return;
            
            using (doc)
            {
                HandleOpening(doc);
            }
        }

        void HandleOpening(Workbook doc)
        {
            // Online workbooks have a URL path and are joined with "/". Local ones are joined with
            // "\".
            var localPath = doc.Path.StartsWith("https", StringComparison.InvariantCulture)
                ? doc.Path + "/" + doc.Name
                : doc.Path + "\\" + doc.Name;
            var localKey = localPath.ToLower();

            // For "X:\folder\book.xlsx" the root is "X:\", and its first character 'X' selects the
            // mapping.
            var root = Path.GetPathRoot(localPath);

            if (!string.IsNullOrEmpty(root) && GetMapping(root[0], out var remoteUrl))
            {
                // When the path is just a drive root such as "X:", a backslash is appended first
                // so that the root is found. The root becomes a slash, so a root "/" (Mono) keeps
                // the slashes between the folders.
                var remotePath = doc.Path.Length == 2 ? (doc.Path + "\\").Replace(root, "/") : doc.Path.Replace(root, "/");
                var remote = _genericHelper.RemoteUrlGenerator(remoteUrl, remotePath, doc.Name);
                var remoteKey = remote.ToLower();
                var officeInfo = new OfficeDetails(this.Application.Path + "\\EXCEL.EXE", AppName.Excel);

                _log.Entry(22222, EventLogEntryType.Information, true,
                    $"filePath to load coauth: {localPath} with office version: {officeInfo.Version} build: {officeInfo.Build}");

                // If a launch for this address is still pending, it is not launched again.
                var isPending = docs.TryGetValue(remoteKey, out _);

                if (!isPending && TryStartInCoAuthMode(new Uri(remote), officeInfo.Path) > 0)
                {
                    _log.Entry(22222, EventLogEntryType.Information, true, $"adding {remote} to cache");
                    // The local copy is closed only once the online address is launched, so a
                    // pending load or a failed start leaves it open.
                    doc.Close();
                    // The entry starts as not loaded. The open handler in the else branch below
                    // flips it when the online workbook opens.
                    docs.TryAdd(remoteKey, new CoAuthCache(remote, false)); // wait for workbook load before trying to remove

                    var thread = new Thread(() => //remove document unless cache updated
                    {
                        // Eleven checks, one second apart, give the online workbook about eleven
                        // seconds to open before giving up.
                        for (int x = 0; x <= 10; x++)
                        {
                            if (docs.TryGetValue(remoteKey, out var value) && value.IsLoaded)
                            {
                                _log.Entry(22222, EventLogEntryType.Information, true, $"document {value.File} is loaded");
                                _coAuthRegistry.RemoveFromMRU(localPath, officeInfo);
                                break;
                            }
                            Thread.Sleep(1000);
                        }
                        // The entry is removed whether or not the load was seen, so a later open
                        // of the same file can launch again.
                        docs.TryRemove(remoteKey, out _);

                    }); thread.Start();
                }
                else if (isPending)
                {
                    _log.Entry(22222, EventLogEntryType.Warning, true, "Unable to load coauth document " + remote + " because there is one already loading, existing document stays active");
                }
                else
                {
                    _log.Entry(22222, EventLogEntryType.Warning, true, "Unable to load coauth document " + remote + ", existing document stays active");
                }
            }
            else
            {
                // A workbook counts as the awaited online copy only when its path is a URL and its
                // lowercased address matches a pending entry.
                if (!doc.Path.StartsWith("https", StringComparison.OrdinalIgnoreCase) || !docs.TryGetValue(localKey, out var cache)) return;

                _log.Entry(22222, EventLogEntryType.Information, true, localPath + " has been pulled from cache, now updating to inform of it being loaded");
                cache.IsLoaded = true;
            }
        }

        /// <summary>
        /// Try to start an instance of the app.
        /// </summary>
        private int TryStartInCoAuthMode(Uri uri, string appPath)
        {
            var officeInfo = new OfficeDetails(appPath, AppName.Excel);
            // Nothing is launched, and 0 is returned, when the Office user name does not match.
            // The caller treats 0 as failure.
            if (!_coAuthRegistry.CompareOfficeUserNameWithCDM(officeInfo)) return 0;
            _log.Entry(22222, EventLogEntryType.Information, true, $"Try to start {appPath} for {uri}");
            using (var process = Process.Start(appPath, $"\"{uri}\""))
                return process.Id;
        }

    }

    /// <summary>
    /// Tracks one pending co-authoring launch: the remote address and whether that workbook has
    /// opened yet.
    /// </summary>
    class CoAuthCache
    {
        internal CoAuthCache(string file, bool isLoaded)
        {
            File = file;
            IsLoaded = isLoaded;
        }

        internal string File { get; set; }
        internal bool IsLoaded { get; set;}
    }
}

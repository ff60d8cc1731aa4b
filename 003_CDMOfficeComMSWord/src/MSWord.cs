/*
 * Runs as a Word COM add-in that reopens documents from mapped local drives at their remote URL in
 * a separate Word process, then closes the local copy. The constructor reads log settings from the
 * registry and loads the drive mappings, and the connection handler hooks the document open and
 * before-save events. A Save As dialog triggers a background wait for saving to finish, after
 * which the document goes through the same opening logic as a freshly opened one. The docs
 * dictionary is the state shared between the opening path, the watcher thread it starts and later
 * https opens: an entry is added when a process is launched, marked loaded when a matching https
 * document opens, and removed when the watcher ends.
 */
using CDMOfficeComShared.Helpers;
using LANLALOR.CDM.Models;
using NetOffice.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Events;
using NetOffice.WordApi.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace CDMOfficeComMSWord
{
    [COMAddin("CDMOfficeComMSWord",
            "TelmeMex COM Add-In for MS Word",
            LoadBehavior.LoadAtStartup)]
    [ProgId("CDMOfficeComMSWord.MSWord")]
    [Guid("7ce90a1c-19fd-4a93-a9fb-2423dd7eea5d")]
    [ComVisible(true)]
    public class MSWord : COMAddin
    {
        /// <summary>
        /// Null when no mapping file could be loaded; the open handler then does nothing.
        /// </summary>
        private readonly CoAuthConfig coAuthConfig;

        private readonly EventLogger _log;
        private readonly CoAuthRegistry _coAuthRegistry = new CoAuthRegistry();
        private readonly CoAuthMappings _coAuthMappings;
        private readonly GenericHelper _genericHelper;
        /// <summary>
        /// Keyed by the lowercased remote URL, so keys compare case-insensitively; an entry lives
        /// from process launch until its watcher thread finishes.
        /// </summary>
        private readonly ConcurrentDictionary<string, CoAuthCache> docs = new ConcurrentDictionary<string, CoAuthCache>();

        public MSWord()
        {
            // The logger is built first because the mappings, helper and registry objects all
            // receive it.
            var logSettings = _coAuthRegistry.GetLogDetails();
            _log = new EventLogger(LogSource.Plugin, logSettings.VerboseSetting, logSettings.WriteLogToFile, logSettings.WriteToEventLog);
            _coAuthMappings = new CoAuthMappings(_log);
            _genericHelper = new GenericHelper(_log);
            _coAuthRegistry.SetLogger(_log);
            _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, "Word loaded");
            // Hooked before the config loads, so the connection handler is attached even when the
            // mappings are missing.
            OnConnection += MyAddin_OnConnection;
            coAuthConfig = _coAuthMappings.LoadConfigMappings();
            if (coAuthConfig is null)
            {
                _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, "Mapping not loaded");
                return;
            }
            _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, "Mapping loaded successfully");
        }

        private void MyAddin_OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Application.DocumentOpenEvent += Application_DocumentOpenEvent;
            Application.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;
        }

        private void Application_DocumentBeforeSaveEvent(Document doc, ref bool saveAsUI, ref bool cancel)
        {
            // Only saves that show the Save As UI are followed; plain saves return at once.
            if (!saveAsUI) { return; }

            new Thread(() =>
            {
                // Polls every 200 ms until background saving stops; a COM exception while reading
                // the status restarts the wait instead of ending it.
                while (true)
                {
                    try
                    {
                        var app = doc.Application ;
                        while (app.BackgroundSavingStatus > 0) { Thread.Sleep(200); }
                    }
                    catch { Thread.Sleep(200); continue; }
                    break;
                }
                // A document still marked unsaved after the wait is treated as a cancelled save.
                Application_DocumentAfterSave(doc, !doc.Saved);
            }).Start();
        }

        private void Application_DocumentAfterSave(Document doc, bool isCanceled)
        {
            if (isCanceled) { return; }
            // Disposing releases the COM wrapper for the document once handling ends.
            using (doc)
            {
                _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, "Document " + doc.Path + " has been saved so now loading online version");
                HandleOpening(doc);
            }
        }

        private bool GetMapping(char driveLetter, out string remoteUrl)
        {
            remoteUrl = coAuthConfig?.MappingItems.FirstOrDefault(x => x.DriveLetter == driveLetter)?.RemoteUrl?.Trim(new[] { '/' });
            return !string.IsNullOrEmpty(remoteUrl);
        }

        private void Application_DocumentOpenEvent(Document doc)
        {
            if (coAuthConfig is null) //no mapping config file present
            {
                return;
            }
            using (doc)
            {
                HandleOpening(doc);
            }
        }

        private void HandleOpening(Document doc) {
            var localPath = doc.Path.StartsWith("https", StringComparison.InvariantCulture) ? doc.Path + "/" + doc.Name : Path.Combine(doc.Path, doc.Name) ?? "";
            var keyFile = localPath.ToLower();

            //see if we have a mapping
            var root = Path.GetPathRoot(localPath);
            // root[0] is the drive letter, e.g. 'X' from "X:\".
            if (!string.IsNullOrEmpty(root) && GetMapping(root[0], out var remoteUrl))
            {
                // The root becomes a slash: removing a root "/" (Mono) would join the folders.
                var newUrl = _genericHelper.RemoteUrlGenerator(remoteUrl, doc.Path.Replace(root, "/"), doc.Name);
                var remoteKey = newUrl.ToLower();

                var officeInfo = new OfficeDetails(Application.Path + @"\WINWORD.EXE", AppName.Word);
                _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, "filePath to load coauth: " + localPath + " with office version: " + officeInfo.Version + " build: " + officeInfo.Build);

                // A pending entry for the same URL blocks a second launch.
                var isPending = docs.TryGetValue(remoteKey, out _);
                // A zero result means the user-name check failed and no process started.
                if (!isPending && TryStartInCoAuthMode(new Uri(newUrl), officeInfo.Path) > 0)
                {
                    docs.TryAdd(remoteKey, new CoAuthCache(newUrl, false));
                    _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, "adding " + newUrl + " to cache");
                    // The local copy is closed only after the remote process has been launched.
                    doc.Close();
                    var t = new Thread(() =>
                    {
                        // Checks run for i = 0 to 10, so there are 11 checks one second apart,
                        // about 11 seconds at most.
                        for (var i = 0; i <= 10; i++)
                        {
                            if (docs.TryGetValue(remoteKey, out var currentCache) && currentCache.IsLoaded)
                            {
                                _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, "document " + currentCache.File + " is loaded");
                                _coAuthRegistry.RemoveFromMRU(localPath, officeInfo);
                                // The remote document is saved only when its current RSID still
                                // equals the one recorded when it opened.
                                if (currentCache.RemoteApplication != null && currentCache.RemoteRSID != 0)
                                {
                                    var remoteDocument = currentCache.RemoteApplication.ActiveDocument;
                                    if (remoteDocument.CurrentRsid == currentCache.RemoteRSID)
                                    {
                                        remoteDocument.Save();
                                    }
                                }
                                break;
                            }
                            Thread.Sleep(1000);
                        }
                        // The entry is removed whether or not loading was seen, so a later open of
                        // the same URL can launch again.
                        docs.TryRemove(remoteKey, out _);
                    });
                    t.Start();
                }
                else if (isPending)
                {
                    _log.Entry(22222, System.Diagnostics.EventLogEntryType.Warning, true, "Unable to load coauth document " + newUrl + " because there is one already loading, existing document stays active");
                }
                else
                {
                    _log.Entry(22222, System.Diagnostics.EventLogEntryType.Warning, true, "Unable to load coauth document " + newUrl + ", existing document stays active");
                }
            }
            else
            {
                // document has been opened via remote - check for cache then update details.
                if (doc.Path.StartsWith("https", StringComparison.OrdinalIgnoreCase) && docs.TryGetValue(keyFile, out var oldCache))
                {
                    _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, localPath + " has been pulled from cache, now updating to inform of it being loaded");
                    // These values are what the watcher thread in the mapped branch polls for and
                    // compares before saving.
                    oldCache.IsLoaded = true;
                    oldCache.RemoteApplication = Application;
                    oldCache.RemoteRSID = doc.CurrentRsid;
                }
            }
        }

        /// <summary>
        /// Returns the launched process id, or 0 when the Office user name does not match the CDM
        /// one.
        /// </summary>
        private int TryStartInCoAuthMode(Uri uri, string appPath)
        {
            var officeInfo = new OfficeDetails(appPath, AppName.Word);
            if (_coAuthRegistry.CompareOfficeUserNameWithCDM(officeInfo) is false)
            {
                return 0;
            }
            _log.Entry(22222, System.Diagnostics.EventLogEntryType.Information, true, $"Try to start {appPath} for {uri}");
            // Disposing the Process object only releases its handle; the started Word keeps
            // running.
            using (var externalProcess = System.Diagnostics.Process.Start(appPath, $"/n \"{uri}\" /o \"\""))
                return externalProcess.Id;
        }
    }

    /// <summary>
    /// Mutable state written by the open handler and read by the watcher thread for one remote URL.
    /// </summary>
    internal class CoAuthCache
    {
        #region Properties
        internal string File { get; set; }
        internal bool IsLoaded { get; set; }
        internal Application RemoteApplication { get; set; }
        internal int RemoteRSID { get; set; }
        #endregion

        internal CoAuthCache(string file, bool isLoaded)
        {
            this.File = file;
            this.IsLoaded = isLoaded;
        }
    }
}

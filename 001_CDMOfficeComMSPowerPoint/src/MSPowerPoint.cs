/*
 * Hands PowerPoint presentations opened or saved from a mapped drive over to their online address,
 * then closes the local copy. The constructor sets up logging and loads drive-to-URL mappings, and
 * the connection handler attaches the open and save events, both of which run HandleOpening.
 * HandleOpening builds the remote URL, records a pending entry in a shared concurrent dictionary,
 * and starts a background thread that launches a second PowerPoint process on that URL. When a
 * presentation whose path starts with https opens, its entry is looked up by lowercased address
 * and marked loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using NetOffice.PowerPointApi;
using NetOffice.PowerPointApi.Tools;
using NetOffice.Tools;
using LANLALOR.CDM.Models;
using CDMOfficeComShared.Helpers;

namespace CDMOfficeComMSPowerPoint
{
   [SuppressMessage("Interoperability", "CA1410:COM registration methods should be matched by an unregistration method.")]
   [
    ComVisible(true),
    Guid("7ce90a1c-19fd-4a93-a9fb-2423dd7eea5f"),
    ProgId("CDMOfficeComMSPowerPoint.MSPowerPoint"),
    COMAddin("CDMOfficeComMSPowerPoint", "TelmeMex COM Add-In for MS PowerPoint", LoadBehavior.LoadAtStartup)
   ]
   public class MSPowerPoint : COMAddin
    {
        /// <summary>
        /// Null when the mappings could not be loaded; the open handler then does nothing, and
        /// GetMapping returns false.
        /// </summary>
        private readonly CoAuthConfig? coAuthConfig;
        private readonly EventLogger _log;
        private readonly CoAuthMappings _coAuthMappings;
        private readonly GenericHelper _genericHelper;
        /// <summary>
        /// Pending hand-offs keyed by lowercased remote URL, shared between the event handlers and
        /// the background threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, CoAuthCache> docs = new();
        private readonly CoAuthRegistry _coAuthRegistry = new();

        /// <summary>
        /// The logger is built first because the mappings and helper objects take it in their
        /// constructors.
        /// </summary>
        public MSPowerPoint()
        {
            LogDetails logCfg = _coAuthRegistry.GetLogDetails();
            _log = new EventLogger(LogSource.MSPowerPoint, logCfg.VerboseSetting, logCfg.WriteLogToFile, logCfg.WriteToEventLog);
            _coAuthMappings = new(_log);
            _genericHelper = new(_log);

            // Pass logger to registry helper
            _coAuthRegistry.SetLogger(_log);

            _log.Entry(22222, EventLogEntryType.Information, true, "PowerPoint loaded");

            base.OnConnection += MyAddin_OnConnection;

            coAuthConfig = _coAuthMappings.LoadConfigMappings();
            if (coAuthConfig is null)
            {
                _log.Entry(22222, EventLogEntryType.Information, true, "Mapping not loaded");
                return;
            }
            _log.Entry(22222, EventLogEntryType.Information, true, "Mapping loaded successfully");
        }

        private void MyAddin_OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            Application.PresentationOpenEvent += Application_PresentationOpenEvent;
            Application.PresentationSaveEvent += Application_PresentationSaveEvent;
        }

        /// <summary>
        /// Saves take the same path as opens, and do not check coAuthConfig first.
        /// </summary>
        private void Application_PresentationSaveEvent(Presentation doc)
        {
            using (doc)
            {
                _log.Entry(22222, EventLogEntryType.Information, true, $"Document {doc.Path} has been saved so now loading online version");
                HandleOpening(doc);
            }
        }

        private bool GetMapping(char driveLetter, out string remoteUrl)
        {
            remoteUrl = coAuthConfig?.MappingItems.FirstOrDefault(x => x.DriveLetter == driveLetter)?.RemoteUrl?.Trim('/')!;
            return !string.IsNullOrEmpty(remoteUrl);
        }

        private void Application_PresentationOpenEvent(Presentation doc)
        {
            if (coAuthConfig is null)
            {
                return;
            }

            using (doc)
            {
                HandleOpening(doc);
            }
        }

        private void HandleOpening(Presentation doc)
        {
            // Online paths are joined with a forward slash, because Path.Combine would insert a
            // backslash on Windows.
            string localPath = doc.Path.StartsWith("https", StringComparison.InvariantCulture)
                ? $"{doc.Path}/{doc.Name}"
                : Path.Combine(doc.Path, doc.Name) ?? "";

            string localKey = localPath.ToLower();
            // For "Z:\dir\deck.pptx" the root is "Z:\", and its first char 'Z' selects the
            // mapping.
            string root = Path.GetPathRoot(localPath)!;

            if (!string.IsNullOrEmpty(root) && GetMapping(root[0], out string remoteUrl))
            {
                // The root becomes a slash, so "Z:\dir\sub" and (root "/" under Mono) "/dir/sub" both
                // give "dir/sub" in the online address.
                string remotePath = _genericHelper.RemoteUrlGenerator(remoteUrl, doc.Path.Replace(root, "/"), doc.Name);
                string remoteKey = remotePath.ToLower();

                OfficeDetails officeInfo = new(Application.Path + "\\POWERPNT.EXE", AppName.PowerPoint);
                _log.Entry(22222, EventLogEntryType.Information, true, "filePath to load coauth: " + localPath + " with office version: " + officeInfo.Version + " build: " + officeInfo.Build);

                // The key already being present means another hand-off for this URL is in
                // progress, so this one is skipped.
                bool existing = docs.TryGetValue(remoteKey, out CoAuthCache? cache);

                if (!existing)
                {
                    _log.Entry(22222, EventLogEntryType.Information, true, $"adding {remotePath} to cache");
                    docs.TryAdd(remoteKey, new CoAuthCache(remotePath, false, Application, doc.FullName));
                    // This background thread starts the online copy, then closes the local copy and
                    // clears the recent-files entry. It makes at most 11 passes, one second apart,
                    // and breaks out after the first pass that handles the entry.
                    Thread t = new(() =>
                        {
                            int count = 0;
                            while (count <= 10)
                            {
                                count++;
                                // The first pass that finds the entry not yet marked loaded does
                                // the work; a missing or loaded entry leads to a one-second sleep
                                // and another pass.
                                if (docs.TryGetValue(remoteKey, out CoAuthCache? docState) && !docState.IsLoaded)
                                {
                                    _log.Entry(22222, EventLogEntryType.Information, true, $"document {docState.File} is loaded");

                                    // Searches every open presentation in the recorded application
                                    // for a full name equal to the one stored when the entry was
                                    // added.
                                    Presentation? coauthPres = docState.LocalApplication.Presentations.Cast<Presentation>().ToList()
                                        .FirstOrDefault(x => x.FullName == docState.LocalPresentationPath);
                                    // The local presentation is found by its full name, as
                                    // recorded when the entry was added; it stays open when the
                                    // online copy could not start.
                                    if (!existing && TryStartInCoAuthMode(new Uri(remotePath), officeInfo.Path) == 0)
                                    {
                                        _log.Entry(22222, EventLogEntryType.Information, true, $"Unable to load coauth document {remotePath}, new process could not start");
                                    }
                                    else
                                    {
                                        coauthPres!.Close();
                                        _coAuthRegistry.RemoveFromMRU(localPath, officeInfo);
                                    }

                                    break;
                                }
                                Thread.Sleep(1000);
                            }

                            // The entry is removed whether or not the hand-off ran, so a later
                            // open or save of the same file can start a new one.
                            docs.TryRemove(remoteKey, out _);
                            return;
                        });
                    t.Start();
                }
                else
                {
                    _log.Entry(22222, EventLogEntryType.Warning, true, $"Unable to load coauth document {remotePath} because there is one already loading, existing document stays active");
                }
            }
            else if (doc.Path.StartsWith("https", StringComparison.OrdinalIgnoreCase) && docs.TryGetValue(localKey, out CoAuthCache? cache) && cache is not null)
            {
                _log.Entry(22222, EventLogEntryType.Information, true, $"{localPath} has been pulled from cache, now updating to inform of it being loaded");
                cache!.IsLoaded = true;
            }
        }

        /// <summary>
        /// Returns 0 when the user-name check on the Office install fails, without starting
        /// anything; otherwise it starts appPath with the quoted URI followed by /ou and an empty
        /// quoted string, and returns the new process's id.
        /// </summary>
        private int TryStartInCoAuthMode(Uri uri, string appPath)
        {
            OfficeDetails officeInfo = new(appPath, AppName.PowerPoint);
            if (!_coAuthRegistry.CompareOfficeUserNameWithCDM(officeInfo))
                return 0;

            _log.Entry(22222, EventLogEntryType.Information, true, $"Try to start {appPath} for {uri}");
            using (Process process = Process.Start(appPath, $"\"{uri}\" /ou \"\""))
                return process.Id;
        }
    }

    /// <summary>
    /// State for one pending hand-off: the remote address, whether its online copy has opened, and
    /// the application and full name used to find the local presentation to close.
    /// </summary>
    internal class CoAuthCache
    {
        internal string File { get; set; }
        internal bool IsLoaded { get; set; }
        internal Application LocalApplication { get; set; }
        internal string LocalPresentationPath { get; set; }

        internal CoAuthCache(string file, bool isLoaded, Application localApplication, string localPresentationPath)
        {
            File = file;
            IsLoaded = isLoaded;
            LocalApplication = localApplication;
            LocalPresentationPath = localPresentationPath;
        }
    }
}

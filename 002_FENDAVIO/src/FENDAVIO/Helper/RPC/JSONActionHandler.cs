using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.RPC;
using Logger;
using Newtonsoft.Json.Linq;
using TelmeMex.Network;

namespace FENDAVIO.Helper.RPC
{
    /// <summary>
    /// The named-pipe server that the Explorer extension and the browser extensions call. Each
    /// connection carries one JSONRequest and gets one JSONResponse with the same Id.
    /// </summary>
    public class JSONActionHandler
    {
        private static readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);
        // Main2 creates a handler on every run; one listener serves them all.
        private static Thread listener;
        private static readonly object listenerLock = new object();

        public void Start()
        {
            lock (listenerLock)
            {
                if (listener?.IsAlive ?? false) return;
                listener = new Thread(Listen) { IsBackground = true, Name = "JSONActionHandler" };
                listener.Start();
            }
        }

        private static void Listen()
        {
            while (true)
            {
                NamedPipeServerStream pipe = null;
                try
                {
                    pipe = new NamedPipeServerStream(JSONActionNames.Namespace, PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.None);
                    pipe.WaitForConnection();
                    var connected = pipe;
                    Task.Run(() => Serve(connected));
                }
                catch (Exception ex)
                {
                    pipe?.Dispose();
                    log.Entry(39822, EventLogEntryType.Error, false, ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        private static void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    var request = new JSONRequest();
                    using (var reader = new BinaryReader(pipe, Encoding.UTF8, true))
                        request.ReadFrom(reader);

                    var response = new JSONResponse { Id = request.Id, ResponseBody = Answer(request) };
                    using (var writer = new BinaryWriter(pipe, Encoding.UTF8, true))
                    {
                        response.WriteTo(writer);
                        writer.Flush();
                    }
                    // The client closes its end once it has read the reply; waiting for that keeps
                    // the reply from being dropped with the pipe (WaitForPipeDrain is Windows-only).
                    pipe.ReadByte();
                }
                catch (Exception ex)
                {
                    log.Entry(39823, EventLogEntryType.Warning, true, ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds the reply body for one request from the program's current state.
        /// </summary>
        internal static JObject Answer(JSONRequest request)
        {
            log.Entry(39824, EventLogEntryType.Information, true, $" {request.RequestType}");
            var body = request.RequestBody ?? new JObject();
            object answer;
            switch (request.RequestType)
            {
                case RequestType.IsAlive:
                    answer = new ResponseIsAlive(true, Process.GetCurrentProcess().Id, body.ToObject<RequestIsAlive>().UniqueId);
                    break;
                case RequestType.ShellDetection:
                    answer = new ResponseShellDetection(true, MappingDataList.AllMappings.ToList());
                    break;
                case RequestType.IsMapped:
                    answer = IsMapped(body.ToObject<RequestIsMapped>());
                    break;
                case RequestType.GetDrives:
                    answer = GetDrives();
                    break;
                case RequestType.Map:
                    answer = Map(body.ToObject<RequestMap>());
                    break;
                case RequestType.Unmap:
                    answer = UnMap(body.ToObject<RequestUnMap>());
                    break;
                case RequestType.OpenExplorer:
                    answer = OpenExplorer(body.ToObject<RequestExplorer>());
                    break;
                case RequestType.OpenManagedDialog:
                    answer = OpenDialog(body.ToObject<RequestOpenDialog>());
                    break;
                case RequestType.OpenPreviewFileInSPO:
                    answer = OpenPreview(body.ToObject<RequestOpenPreviewInSPO>());
                    break;
                case RequestType.MoveItem:
                    answer = MoveItem(body.ToObject<RequestMoveItem>());
                    break;
                default:
                    return null;
            }
            return JObject.FromObject(answer);
        }

        /// <summary>
        /// A path is either a drive ("X", "X:" or "X:\…") or an address under a drive's web URL.
        /// </summary>
        private static MappingDataGeneric FindMapping(string path, string driveLetter = null)
        {
            if (string.IsNullOrEmpty(driveLetter)) driveLetter = DriveOf(path);
            if (!string.IsNullOrEmpty(driveLetter))
                return MappingDataList.AllMappings.FirstOrDefault(m => string.Equals(m.driveLetter, driveLetter.TrimEnd(':', '\\'), StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(path)) return null;
            return MappingDataList.AllMappings.FirstOrDefault(m => m.primaryWebUrl != null
                && path.TrimEnd('/').StartsWith(m.primaryWebUrl.ToString().TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }

        private static string DriveOf(string path) =>
            !string.IsNullOrEmpty(path) && (path.Length == 1 || path[1] == ':') ? path.Substring(0, 1) : null;

        private static ResponseIsMapped IsMapped(RequestIsMapped req)
        {
            var m = FindMapping(req.Path, req.DriveLetter);
            if (m == null || !m.successfullyMapped)
                return new ResponseIsMapped(false, req.DriveLetter, req.Path, null, null, null);
            var siteId = MappingDataList.SPStatic.FirstOrDefault(s => s.lanlalorId == m.lanlalorId)?.site?.id;
            return new ResponseIsMapped(true, m.driveLetter, m.primaryWebUrl?.ToString(), m.driveLabel, siteId, m.driveType);
        }

        /// <summary>
        /// The letters that neither a volume nor a mapping of this program holds.
        /// </summary>
        private static ResponseGetDrives GetDrives()
        {
            var used = DriveInfo.GetDrives().Select(d => char.ToUpperInvariant(d.Name[0]))
                .Concat(MappingDataList.AllMappings.Where(m => !string.IsNullOrEmpty(m.driveLetter)).Select(m => char.ToUpperInvariant(m.driveLetter[0])));
            return new ResponseGetDrives("DEFGHIJKLMNOPQRSTUVWXYZ".Except(used).Select(c => c.ToString()).ToArray());
        }

        /// <summary>
        /// The program maps only behind the licence gate; the pipe serves before and after it.
        /// </summary>
        private static bool Unlicensed => !GeneralSettings.IsLicenced || GeneralSettings.IsBlocked;

        private static ResponseMap Map(RequestMap req)
        {
            if (Unlicensed) return new ResponseMap(false, req.DriveLetter, req.Path, req.FriendlyName, Language.Resource.stop_1002);
            try
            {
                var drive = new NetworkDrive { LocalDrive = req.DriveLetter, DriveLabel = req.FriendlyName, ShareName = NetworkDrive.RemotePath(req.Path) };
                int result = drive.MapDrive();
                return new ResponseMap(result == 0, req.DriveLetter, req.Path, req.FriendlyName, result == 0 ? null : $"Error {result}");
            }
            catch (Exception ex)
            {
                return new ResponseMap(false, req.DriveLetter, req.Path, req.FriendlyName, ex.Message);
            }
        }

        private static ResponseUnMap UnMap(RequestUnMap req)
        {
            var m = FindMapping(req.Path);
            string letter = m?.driveLetter ?? DriveOf(req.Path);
            if (Unlicensed) return new ResponseUnMap(false, letter, Language.Resource.stop_1002);
            try
            {
                if (m != null)
                {
                    MappingHandler.UnMapDrives(m);
                    m.successfullyMapped = false;
                }
                else if (letter != null)
                    new NetworkDrive { LocalDrive = letter }.UnMapDrive(false, false, false, true);
            }
            catch (Exception ex)
            {
                return new ResponseUnMap(false, letter, ex.Message);
            }
            bool gone = letter != null && !Directory.Exists(letter + @":\");
            return new ResponseUnMap(gone, letter);
        }

        private static ResponseExplorer OpenExplorer(RequestExplorer req)
        {
            var m = FindMapping(req.Path);
            string target = req.Path;
            // An address under a mapped drive opens the same place on the drive.
            if (m?.primaryWebUrl != null && DriveOf(req.Path) == null)
                target = m.driveLetter + @":\" + Uri.UnescapeDataString(req.Path.Substring(m.primaryWebUrl.ToString().TrimEnd('/').Length)).Trim('/').Replace('/', '\\');
            try
            {
                Process.Start("explorer.exe", target);
                return new ResponseExplorer(true, m?.driveLetter);
            }
            catch (Exception ex)
            {
                return new ResponseExplorer(false, m?.driveLetter, ex.Message);
            }
        }

        private static ResponseDialog OpenDialog(RequestOpenDialog req)
        {
            if (req.DialogType != DialogTypes.ManagedDrive) return new ResponseDialog(false, $"{req.DialogType}");
            // Only where the tray offers Manage, and through its item's one-window guard.
            if (!ContextMenus.ManageMyDrivesOffered) return new ResponseDialog(false, "Manage my drives is not offered");
            try
            {
                App.Current.Dispatcher.BeginInvoke(new Action(() => ContextMenus.ManageMyDrives_Click(null, EventArgs.Empty)));
                return new ResponseDialog(true);
            }
            catch (Exception ex)
            {
                return new ResponseDialog(false, ex.Message);
            }
        }

        /// <summary>
        /// Asks Graph for the item behind the drive's web address and the drive-relative path;
        /// its webUrl opens the file's preview in SharePoint Online.
        /// </summary>
        private static ResponseOpenPreviewInSPO OpenPreview(RequestOpenPreviewInSPO req)
        {
            var m = MappingDataList.AllMappings.FirstOrDefault(x => x.lanlalorId == req.driveMappingId);
            if (m?.primaryWebUrl == null) return new ResponseOpenPreviewInSPO(false, null, "Unknown drive mapping");
            string itemUrl = m.primaryWebUrl.ToString().TrimEnd('/') + "/" + (req.Path ?? "").Replace('\\', '/').TrimStart('/');
            string shareId = "u!" + Convert.ToBase64String(Encoding.UTF8.GetBytes(itemUrl)).TrimEnd('=').Replace('/', '_').Replace('+', '-');
            try
            {
                string previewUrl = OneDriveHandler.GetPreviewLink($"/v1.0/shares/{shareId}/driveItem").GetAwaiter().GetResult();
                return new ResponseOpenPreviewInSPO(!string.IsNullOrEmpty(previewUrl), previewUrl, previewUrl == null ? "No preview available" : null);
            }
            catch (Exception ex)
            {
                return new ResponseOpenPreviewInSPO(false, null, ex.Message);
            }
        }

        /// <summary>
        /// Moves the item in the background (a large one takes a while) and leaves a shortcut to
        /// the new place where it was; the shortcut name gets _1, _2 … when the name is taken.
        /// </summary>
        private static ResponseMoveItem MoveItem(RequestMoveItem req)
        {
            bool exists = req.IsDirectory ? Directory.Exists(req.SourcePath) : File.Exists(req.SourcePath);
            if (!exists || string.IsNullOrEmpty(req.DestinationPath))
                return new ResponseMoveItem(false, "Source not found");
            Task.Run(() =>
            {
                try
                {
                    if (req.IsDirectory) MoveFolder(req.SourcePath, req.DestinationPath);
                    else File.Move(req.SourcePath, req.DestinationPath);

                    string link = req.SourcePath + ".lnk";
                    for (int i = 1; File.Exists(link); i++) link = $"{req.SourcePath}_{i}.lnk";
                    IWshRuntimeLibrary.IWshShell wsh = new IWshRuntimeLibrary.WshShell();
                    var shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(link);
                    shortcut.TargetPath = req.DestinationPath;
                    shortcut.Save();
                }
                catch (Exception ex)
                {
                    log.Entry(39825, EventLogEntryType.Error, false, $" {req.SourcePath}: {ex.Message}");
                }
            });
            return new ResponseMoveItem(true);
        }

        /// <summary>
        /// Directory.Move works only within one volume, so another drive gets a copy, then the
        /// source is deleted.
        /// </summary>
        private static void MoveFolder(string source, string destination)
        {
            if (string.Equals(Path.GetPathRoot(Path.GetFullPath(source)), Path.GetPathRoot(Path.GetFullPath(destination)), StringComparison.OrdinalIgnoreCase))
            {
                Directory.Move(source, destination);
                return;
            }
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(source))
                MoveFolder(dir, Path.Combine(destination, Path.GetFileName(dir)));
            Directory.Delete(source, true);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FENDAVIO.Extensions;
using FENDAVIO.Helper;

namespace TelmeMex.Network
{
    /// <summary>
    /// One drive letter of the program: a WebDAV network drive (mpr.dll), or for converged drives
    /// a virtual drive onto a local folder (DefineDosDevice). Both are Windows calls.
    /// </summary>
    public class NetworkDrive
    {
        private const int RESOURCETYPE_DISK = 1;
        private const int DDD_REMOVE_DEFINITION = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DefineDosDevice(int flags, string deviceName, string targetPath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int QueryDosDevice(string deviceName, StringBuilder targetPath, int max);

        /// <summary>The drive letter, without the colon.</summary>
        public string LocalDrive { get; set; }
        public string DriveLabel { get; set; }
        /// <summary>The UNC path (network drive) or local folder (virtual drive) behind the letter.</summary>
        public string ShareName { get; set; }

        private string Device => LocalDrive.Substring(0, 1).ToUpperInvariant() + ":";

        /// <summary>
        /// The WebDAV redirector's path for a web address:
        /// https://host/sites/a/Shared%20Documents → \\host@SSL\DavWWWRoot\sites\a\Shared Documents.
        /// Anything that is not an http(s) address is returned as given.
        /// </summary>
        public static string RemotePath(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.Scheme.StartsWith("http")) return url;
            string ssl = uri.Scheme == Uri.UriSchemeHttps ? "@SSL" : "";
            string port = uri.IsDefaultPort ? "" : "@" + uri.Port;
            return $@"\\{uri.Host}{ssl}{port}\DavWWWRoot" + Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/').Replace('/', '\\');
        }

        /// <summary>
        /// Maps the letter; returns 0 or the Windows error code.
        /// </summary>
        public int MapDrive(bool isConverged = false)
        {
            int result;
            if (isConverged)
                result = DefineDosDevice(0, Device, ShareName) ? 0 : Marshal.GetLastWin32Error();
            else
                result = WNetAddConnection2(new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpLocalName = Device, lpRemoteName = ShareName }, null, null, 0);
            if (result == 0 && !isConverged && !string.IsNullOrEmpty(DriveLabel))
                NetworkDriveRegistry.ChangeLabel(DriveLabel, LocalDrive);
            return result;
        }

        /// <summary>
        /// Removes what was mapped: the drive's folder (createAsFolder), its Quick Access
        /// shortcut, then the letter itself.
        /// </summary>
        public void UnMapDrive(bool isConverged, bool createAsFolder, bool addToQuickAccess, bool force)
        {
            if (createAsFolder && !string.IsNullOrEmpty(DriveLabel))
            {
                string folder = (Device + @"\" + DriveLabel.SanitiseForFolder()).Trim();
                if (Directory.Exists(folder)) FileFolderHandler.DeleteFolder(folder);
            }
            if (addToQuickAccess && !string.IsNullOrEmpty(DriveLabel))
                QuickAccess.RemoveFolderFromQuickAccess(DriveLabel);

            // Folder drives share their letter: it goes with the last folder.
            if (isConverged || createAsFolder)
            {
                string root = Device + @"\";
                if (!createAsFolder || !Directory.Exists(root) || !Directory.EnumerateFileSystemEntries(root).Any())
                    DefineDosDevice(DDD_REMOVE_DEFINITION, Device, null);
            }
            else
            {
                WNetCancelConnection2(Device, 0, force);
                NetworkDriveRegistry.DeleteLabel(LocalDrive);
            }
        }

        /// <summary>
        /// The target of a drive letter as Windows holds it, e.g. the folder behind a virtual
        /// drive ("\??\" removed); empty when the letter is not defined.
        /// </summary>
        public static string VDGetDriveMapping(char driveLetter)
        {
            var target = new StringBuilder(1024);
            if (QueryDosDevice(char.ToUpperInvariant(driveLetter) + ":", target, target.Capacity) == 0) return string.Empty;
            string path = target.ToString();
            return path.StartsWith(@"\??\") ? path.Substring(4) : path;
        }
    }
}

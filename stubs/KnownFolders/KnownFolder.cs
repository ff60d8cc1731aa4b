// Stand-in for the Syroot.Windows.IO.KnownFolders package (not served): only the members 002's
// FolderRedirection uses, over the shell's known-folder calls (shell32.dll, Windows only).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Syroot.Windows.IO
{
    public enum KnownFolderType
    {
        Desktop, Documents, DocumentsW10, Downloads, DownloadsW10, Favorites, Music, MusicLibrary, MusicW10,
        Pictures, PicturesLibrary, PicturesW10, Videos, VideosLibrary, VideosW10
    }

    public class KnownFolder
    {
        private const uint KF_FLAG_DONT_VERIFY = 0x4000;
        private const uint KF_FLAG_DEFAULT_PATH = 0x400;

        // The W10 members are the "Local…" folders that Windows 10 added beside the user folders.
        private static readonly Dictionary<KnownFolderType, Guid> Ids = new Dictionary<KnownFolderType, Guid>
        {
            { KnownFolderType.Desktop, new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641") },
            { KnownFolderType.Documents, new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7") },
            { KnownFolderType.DocumentsW10, new Guid("F42EE2D3-909F-4907-8871-4C22FC0BF756") },
            { KnownFolderType.Downloads, new Guid("374DE290-123F-4565-9164-39C4925E467B") },
            { KnownFolderType.DownloadsW10, new Guid("7D83EE9B-2244-4E70-B1F5-5393042AF1E4") },
            { KnownFolderType.Favorites, new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD") },
            { KnownFolderType.Music, new Guid("4BD8D571-6D19-48D3-BE97-422220080E43") },
            { KnownFolderType.MusicLibrary, new Guid("2112AB0A-C86A-4FFE-A368-0DE96E47012E") },
            { KnownFolderType.MusicW10, new Guid("A0C69A99-21C8-4671-8703-7934162FCF1D") },
            { KnownFolderType.Pictures, new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB") },
            { KnownFolderType.PicturesLibrary, new Guid("A990AE9F-A03B-4E80-94BC-9912D7504104") },
            { KnownFolderType.PicturesW10, new Guid("0DDD015D-B06C-45D5-8C4C-F59713854639") },
            { KnownFolderType.Videos, new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC") },
            { KnownFolderType.VideosLibrary, new Guid("491E922F-5643-4AF4-A7EB-4E7A138D8174") },
            { KnownFolderType.VideosW10, new Guid("35286A68-3C57-41A1-BBB1-0EAE73D76C95") },
        };

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        [DllImport("shell32.dll")]
        private static extern int SHSetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] string pszPath);

        private readonly Guid id;

        public KnownFolder(KnownFolderType type)
        {
            id = Ids[type];
        }

        /// <summary>The folder's current place; setting it redirects the folder.</summary>
        public string ExpandedPath
        {
            get => GetPath(KF_FLAG_DONT_VERIFY);
            set => Marshal.ThrowExceptionForHR(SHSetKnownFolderPath(id, 0, IntPtr.Zero, value));
        }

        public string DefaultPath => GetPath(KF_FLAG_DEFAULT_PATH | KF_FLAG_DONT_VERIFY);

        private string GetPath(uint flags)
        {
            Marshal.ThrowExceptionForHR(SHGetKnownFolderPath(id, flags, IntPtr.Zero, out IntPtr path));
            try { return Marshal.PtrToStringUni(path); }
            finally { Marshal.FreeCoTaskMem(path); }
        }
    }
}

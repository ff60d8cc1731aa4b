// Stand-in for the CredentialManagement package (not served): the members the tray program calls,
// over the Windows credential store (advapi32 CredRead/CredWrite/CredDelete/CredFree) as generic
// credentials. Where advapi32 does not exist (Mono on Linux) the entries live in this process only.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2
    }

    public class Credential
    {
        private const int CRED_TYPE_GENERIC = 1;
        private static readonly bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private static readonly Dictionary<string, string[]> processStore = new Dictionary<string, string[]>();

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; } = PersistanceType.Session;

        public bool Exists()
        {
            if (!windows) lock (processStore) return processStore.ContainsKey(Target);
            if (!CredRead(Target, CRED_TYPE_GENERIC, 0, out IntPtr handle)) return false;
            CredFree(handle);
            return true;
        }

        public bool Load()
        {
            if (!windows)
                lock (processStore)
                {
                    if (!processStore.TryGetValue(Target, out string[] entry)) return false;
                    Username = entry[0];
                    Password = entry[1];
                    return true;
                }
            if (!CredRead(Target, CRED_TYPE_GENERIC, 0, out IntPtr handle)) return false;
            try
            {
                NativeCredential cred = (NativeCredential)Marshal.PtrToStructure(handle, typeof(NativeCredential));
                Username = cred.UserName;
                Password = cred.CredentialBlobSize > 0 ? Marshal.PtrToStringUni(cred.CredentialBlob, (int)cred.CredentialBlobSize / 2) : string.Empty;
                return true;
            }
            finally
            {
                CredFree(handle);
            }
        }

        public bool Save()
        {
            if (!windows) lock (processStore) { processStore[Target] = new[] { Username, Password ?? string.Empty }; return true; }
            byte[] blob = Encoding.Unicode.GetBytes(Password ?? string.Empty);
            NativeCredential cred = new NativeCredential
            {
                Type = CRED_TYPE_GENERIC,
                TargetName = Target,
                UserName = Username,
                CredentialBlobSize = (uint)blob.Length,
                CredentialBlob = Marshal.AllocHGlobal(Math.Max(1, blob.Length)),
                Persist = (uint)PersistanceType
            };
            try
            {
                Marshal.Copy(blob, 0, cred.CredentialBlob, blob.Length);
                return CredWrite(ref cred, 0);
            }
            finally
            {
                Marshal.FreeHGlobal(cred.CredentialBlob);
            }
        }

        public bool Delete()
        {
            if (!windows) lock (processStore) return processStore.Remove(Target);
            return CredDelete(Target, CRED_TYPE_GENERIC, 0);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential
        {
            public uint Flags;
            public uint Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref NativeCredential credential, uint flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);
    }
}

using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FENDAVIO.Helper.MSAL
{
    /// <summary>
    /// Keeps MSAL's user token cache in two files under fileDataBase: cacheMSAL.bin holds it
    /// protected for the current Windows user, unifiedCache.bin holds the same MSAL v3 JSON
    /// unencrypted, which is read when the protected copy is missing or cannot be unprotected and
    /// which UserTokenCache parses for the refresh token.
    /// </summary>
    public static class MsalTokenCacheHelper
    {
        private static readonly object fileLock = new object();
        private static string unifiedCachePath;
        private static string protectedCachePath;

        /// <summary>
        /// The unified cache file parsed as JSON ("AccessToken", "RefreshToken", "AppMetadata", …),
        /// or null when there is none.
        /// </summary>
        public static JObject UserTokenCache
        {
            get
            {
                lock (fileLock)
                {
                    if (unifiedCachePath == null || !File.Exists(unifiedCachePath)) return null;
                    return JObject.Parse(File.ReadAllText(unifiedCachePath, Encoding.UTF8));
                }
            }
        }

        public static void EnableSerialization(ITokenCache tokenCache, string unifiedCacheFilePath, string cacheFilePath)
        {
            unifiedCachePath = unifiedCacheFilePath;
            protectedCachePath = cacheFilePath;
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (fileLock)
            {
                byte[] data = null;
                try
                {
                    if (File.Exists(protectedCachePath))
                        data = ProtectedData.Unprotect(File.ReadAllBytes(protectedCachePath), null, DataProtectionScope.CurrentUser);
                }
                catch (CryptographicException) { }
                if (data == null && File.Exists(unifiedCachePath))
                    data = File.ReadAllBytes(unifiedCachePath);
                args.TokenCache.DeserializeMsalV3(data);
            }
        }

        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (!args.HasStateChanged) return;
            lock (fileLock)
            {
                byte[] data = args.TokenCache.SerializeMsalV3();
                Directory.CreateDirectory(Path.GetDirectoryName(unifiedCachePath));
                File.WriteAllBytes(unifiedCachePath, data);
                try
                {
                    File.WriteAllBytes(protectedCachePath, ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
                }
                catch (CryptographicException) { }
            }
        }
    }
}

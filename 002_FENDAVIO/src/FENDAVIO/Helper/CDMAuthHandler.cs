/*
 * Checks whether the current user has a usable SharePoint session and works out which sign-in name
 * to use for them. Drive checks read the FedAuth and rtFa cookies from the WinINet cookie store
 * and compare them with the cookies already held for the domain, or pass the check to
 * SharePointHandler according to the drive type. Username discovery writes into the shared
 * UserDetails.Username and uses the string "NULL" as a not-yet-found marker: GetLogonFromCache
 * sets it, and later steps test for it before overwriting. Each name found goes through
 * DomainOverrideUsername and is stored in the Windows Credential Manager under a fixed target,
 * with the licence value saved as the password.
 */
using CredentialManagement;
using LANLALOR.CDM.Models;
using FENDAVIO.Helper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace FENDAVIO.Helper
{
    public class CDMAuthHandler
    {
        private static readonly Logger.EventLogger log = new Logger.EventLogger(Logger.LogSource.CloudDriveMapper);
        /// <summary>
        /// WinINet flag that lets InternetGetCookieEx return cookies marked HttpOnly, which a plain
        /// lookup leaves out.
        /// </summary>
        const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

        /// <summary>
        /// SetLastError lets CheckCookie read the failure code through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetGetCookieEx(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize, int dwFlags, IntPtr lpReserved);

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        #region Authorization Cookie Checking
        /// <summary>
        /// Returns the permission state for one mapped drive. With no Azure access token the check
        /// is skipped and Valid is returned, and drive types not listed also give Valid. The
        /// SharePoint types pass the drive's AuthCheckUrl and the domain cookies to
        /// SharePointHandler.SPCookiePermissionCheck, always with 0 as the last argument.
        /// </summary>
        internal static DrivePermission EnsureAccess(SharepointCookieContainer domainCookies, MappingDataGeneric drive)
        {
            DrivePermission permission = DrivePermission.Valid;
            log.Entry(39330, System.Diagnostics.EventLogEntryType.Information, true, $"{drive.driveType} {drive.AuthCheckUrl}");

            if (UserDetails.AzureAccessToken == null) return DrivePermission.Valid;

            switch (drive.driveType)
            {
                case DriveType.SubSite:
                    permission = SharePointHandler.SPCookiePermissionCheck(drive.AuthCheckUrl, domainCookies, 0);
                    break;
                // File system drives and deep links have no site cookie to check, so they report
                // NotApplicable rather than Valid.
                case DriveType.FSDrive:
                    permission = DrivePermission.NotApplicable;
                    break;
                case DriveType.SPFileOrFolder:
                    if(!drive.isDeepLink) permission = SharePointHandler.SPCookiePermissionCheck(drive.AuthCheckUrl, domainCookies, 0);
                    else
                    {
                        permission = DrivePermission.NotApplicable;
                    }
                    break;
                case DriveType.SPDocLibrary:
                    permission = SharePointHandler.SPCookiePermissionCheck(drive.AuthCheckUrl, domainCookies, 0);
                    break;
                case DriveType.SharepointShortcut:
                    permission = SharePointHandler.SPCookiePermissionCheck(drive.AuthCheckUrl, domainCookies, 0);
                    break;
                case DriveType.SPFileOrFolderSmall:
                case DriveType.Xdrive:
                    permission = SharePointHandler.SPCookiePermissionCheck(drive.AuthCheckUrl, domainCookies, 0);
                    break;
                default:
                    return DrivePermission.Valid;
            }
            return permission;
        }

        /// <summary>
        /// Reads one cookie for the URL from the WinINet store and returns its value, or null when
        /// the cookie is absent. The first call passes no buffer, so datasize receives the needed
        /// length. The second call fills a buffer of that size.
        /// </summary>
        private static string CheckCookie(Uri SessionHostURL, string CookieName)
        {
            string urlEscaped = Uri.EscapeUriString(SessionHostURL.ToString());
            bool success = false;
            int datasize = 0;
            success = InternetGetCookieEx(urlEscaped, CookieName, null, ref datasize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
            StringBuilder cookieData = new StringBuilder(datasize);
            success = InternetGetCookieEx(urlEscaped, CookieName, cookieData, ref datasize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
            // Read right after the second call, before logging or other calls can replace the
            // thread's last error.
            uint lastError = (uint)Marshal.GetLastWin32Error();
            string FindCookieEquals = CookieName + "=";
            // The returned data has the form Name=value. Splitting on Name= and taking the last
            // piece yields the value: FedAuth=abc splits into an empty string and abc, giving abc.
            string[] split = Regex.Split(cookieData.ToString(), FindCookieEquals);
            
            string CookieValue = null;
            if(GeneralSettings.IncludeAuthInfoInLogs) log.Entry(39231, System.Diagnostics.EventLogEntryType.Information, true, $"{CookieName} - {cookieData}");
            else log.Entry(39231, System.Diagnostics.EventLogEntryType.Information, true, $"{CookieName} - *****");


            // A single piece identical to the input means Name= was not found, which covers an
            // empty result too. The error code is logged only when it is nonzero.
            if (split.Length == 1 && split[0] == cookieData.ToString())
            {
                uint hr = lastError;
                if (hr != 0)
                    log.Entry(39232, System.Diagnostics.EventLogEntryType.Error, false, String.Format("{0}: {1}", hr, CookieName));
                return null;
            }
            CookieValue = split[split.Length - 1];
            return CookieValue;
        }

        /// <summary>
        /// Fetches both SharePoint session cookies into the out parameters, whatever the outcome.
        /// Returns false if either is missing or empty. With no stored domain cookie any pair
        /// counts; otherwise both must equal the stored FedAuth and rtFa exactly.
        /// </summary>
        internal static bool CheckAuthCookies(Uri SessionHostURL, out string FedAuth, out string rtFa, SharepointCookieContainer domainCookie)
        {
            FedAuth = CheckCookie(SessionHostURL, "FedAuth");
            rtFa = CheckCookie(SessionHostURL, "rtFa");

            if (string.IsNullOrEmpty(FedAuth) || string.IsNullOrEmpty(rtFa))
                return false;

            else
                if (domainCookie != null && FedAuth.Equals(domainCookie.SharepointFedAuth) && rtFa.Equals(domainCookie.SharepointRtFa))
                    return true;
                else
                if (domainCookie == null)
                    return true;
                return false;
        }
        #endregion

        #region Windows / Directory Login
        /// <summary>
        /// Resolves UserDetails.Username from a chain of sources. A command-line email is always
        /// applied; the credential cache, the registry identity cache and an Active Directory
        /// lookup are each tried only while the name is still the "NULL" marker. A name taken from
        /// a new source goes through DomainOverrideUsername and is saved back to the cache. If
        /// nothing is found the marker becomes null. Exceptions are logged and swallowed, and
        /// thread aborts are ignored.
        /// </summary>
        internal static void GetHRDUsername()
        {
            log.Entry(34021, EventLogEntryType.Information, true, null);

            try
            {
                // First Get CacheData
                KeyValuePair<string, string> credentials = CDMAuthHandler.GetLogonFromCache();

                
                // When credential saving is disabled, GetLogonFromCache returns an empty pair
                // without setting the "NULL" marker. The later steps that test for the marker then
                // run only if the name already held that value.
                log.Entry(34022, System.Diagnostics.EventLogEntryType.Information, true, null);

                // Optional if overide set
                if (CommandLineParameters.EmailAddress != null)
                {
                    // An email given on the command line wins over the cached name, and it is
                    // written to the cache only when it differs from that name.
                    UserDetails.Username = CDMAuthHandler.DomainOverrideUsername(CommandLineParameters.EmailAddress);

                    // DO OVERIDE - store if nessesary
                    if (UserDetails.Username != credentials.Key)
                        CDMAuthHandler.SetLogonToCache(UserDetails.Username);
                }

                // second use user cache if avaliable
                if (UserDetails.Username == "NULL")
                {
                    if (!string.IsNullOrEmpty(credentials.Key))
                        UserDetails.Username = credentials.Key;
                }


                //
                // Now check the Windows identity cache in the registry
                //
                if (!FlagsHelper.IsSet(MasterSettings.DisableWindowsLogonAccountTimeout, GeneralSettings.MasterOptions) && UserDetails.Username == "NULL")
                {
                    // The identity cache is keyed by the current user's SID, which appears twice
                    // in the path.
                    string sid = WindowsIdentity.GetCurrent().User.Value;
                    RegistryKey rk;
                    // Opening the view that matches the OS stops a 32-bit process from being
                    // redirected to the WOW6432Node copy of the key.
                    if (Environment.Is64BitOperatingSystem)
                        rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    else
                        rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                    string username;
                    using (rk)
                    using (RegistryKey identityKey = rk.OpenSubKey(@"SOFTWARE\Microsoft\IdentityStore\Cache\" + sid + @"\IdentityCache\" + sid))
                        username = (string)identityKey?.GetValue("UserName");
                    if (string.IsNullOrEmpty(username))
                        log.Entry(39422, System.Diagnostics.EventLogEntryType.Information, true, null);

                    else
                    {
                        log.Entry(39423, System.Diagnostics.EventLogEntryType.Information, true, username ?? "");

                        // A user name may be returned. 
                        //If so, handle it and store it
                        if (username.Contains('@'))
                        {
                            UserDetails.Username = CDMAuthHandler.DomainOverrideUsername(username);
                            CDMAuthHandler.SetLogonToCache(UserDetails.Username);
                        }
                    }
                }

                //
                // AD lookup method - based on attribute
                //
                if (UserDetails.Username == "NULL" || CommandLineParameters.CredentialCacheOverride)
                {
                    string identifiedUsername = string.Empty;
                    log.Entry(34024, System.Diagnostics.EventLogEntryType.Information, true, UserDetails.ADAttribute);

                    //
                    // Configure ADAttribute to use
                    //
                    bool attributeFromCommandLine = false;
                    // The attribute defaults to mail. The userPrincipalName fallback applies only
                    // to that default, so an explicit command-line attribute that yields nothing
                    // leaves the name unresolved.
                    if (CommandLineParameters.ADAttribute != null)
                    {
                        attributeFromCommandLine = true;
                        UserDetails.ADAttribute = CommandLineParameters.ADAttribute;
                    }
                    else
                        UserDetails.ADAttribute = "mail";
                    // Search for the Attribute = mail, the default if not overidden by config
                    identifiedUsername = GetLoggedOnUserAttribute(UserDetails.ADAttribute);


                    if (!attributeFromCommandLine && string.IsNullOrEmpty(identifiedUsername))
                    {
                        log.Entry(34025, System.Diagnostics.EventLogEntryType.Information, true, null);

                        identifiedUsername = GetLoggedOnUserAttribute("userPrincipalName");
                    }

                    if (!string.IsNullOrEmpty(identifiedUsername))
                    {
                        UserDetails.Username = CDMAuthHandler.DomainOverrideUsername(identifiedUsername);
                        CDMAuthHandler.SetLogonToCache(UserDetails.Username);
                    }
                }

                //
                // CHECK IF THE VALUE WAS returned - ensure it's a vlaue value
                //
                if (!String.IsNullOrEmpty(UserDetails.Username) && UserDetails.Username.Contains("@"))
                {
                    log.Entry(34026, System.Diagnostics.EventLogEntryType.Information, true, null);
                }
                else
                {
                    if (UserDetails.Username == "NULL")
                        UserDetails.Username = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch(Exception cx)
            {
                log.Entry(34028, EventLogEntryType.Information, false, cx.Message);
            }
        }
           

        /// <summary>
        /// Looks up the specified directory attribute of the logged-on user
        /// </summary>
        private static string GetLoggedOnUserAttribute(string attribute)
        {
            string sResult = string.Empty;

            try
            {
                SearchResult result = null;

                // Finds the directory account whose samAccountName matches the Windows user name,
                // searching from the searcher's default root, the current domain.
                string userName = Environment.UserName;
                string filter = "(&(samAccountName=" + EscapeLdapFilterValue(userName) + ")(objectCategory=person)(objectClass=user))";
                using (DirectorySearcher searcher = new DirectorySearcher())
                {
                    searcher.Filter = filter;
                    result = searcher.FindOne();

                    if (result != null)
                    {
                        using (DirectoryEntry de = result.GetDirectoryEntry())
                        {
                            sResult = GetDEPropertyStr(de, attribute);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any directory error the user is flagged as not authenticated, and the empty
                // result becomes null through DomainOverrideUsername.
                log.Entry(30321, EventLogEntryType.Error, false, ex.Message);
                UserDetails.IsAuthenticated = false;
            }

            // Returns null rather than empty when nothing was found, because
            // DomainOverrideUsername maps empty to null. Applying the override again in the caller
            // gives the same result.
            return DomainOverrideUsername(sResult);
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filter values as a backslash plus two
        /// hex digits, so they are matched literally. For example, a*b becomes a\2ab. Null gives an
        /// empty string.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value ?? string.Empty)
            {
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }


        /// <summary>
        /// Returns the property's value as text, or an empty string when the entry is null, lacks
        /// the property or holds a null value.
        /// </summary>
        static string GetDEPropertyStr(DirectoryEntry de, string szProperty)
        {
            string str = string.Empty;
            if (de != null && de.Properties.Contains(szProperty))
            {
                if (de.Properties[szProperty].Value != null)
                    str = de.Properties[szProperty].Value.ToString();
            }
            return str;
        }
        #endregion

        #region Windows Vault Handling
        /// <summary>
        /// Loads the cached sign-in name from the Windows Credential Manager. The entry counts only
        /// if its password equals the licence value, compared ignoring case; then the name is
        /// returned with the domain override applied, and otherwise both parts are null. It also
        /// resets UserDetails.Username to the "NULL" marker that GetHRDUsername tests for, except
        /// when credential saving is disabled, where an empty pair is returned first.
        /// </summary>
        internal static KeyValuePair<string, string> GetLogonFromCache()
        {
            if (FlagsHelper.IsSet(MasterSettings.DisableCredentialSave, GeneralSettings.MasterOptions))
                return new KeyValuePair<string, string>();

            string password = string.Empty;
            string username = string.Empty;
            UserDetails.Username = "NULL";

            //
            // CHECK FOR UserName in Windows CacheManager
            //
            var cred = new CredentialManagement.Credential { Target = "LANLALOR-CDM-Authenticate" };

            if (cred.Exists())
            {
                cred.Load();
                username = cred.Username;
                password = cred.Password;
            }
            else
            {
                log.Entry(39233, System.Diagnostics.EventLogEntryType.Information, true, null);
            }


            if (password.Equals(GeneralSettings.Licence, StringComparison.InvariantCultureIgnoreCase))
            {
                username = DomainOverrideUsername(username);
            }
            else
            {
                username = null;
                password = null;
            }



            return new KeyValuePair<string, string>(username, password);
        }

        /// <summary>
        /// checks commandline cd overide, returns modified userize
        /// </summary>
        internal static string DomainOverrideUsername(string username)
        {
            if (String.IsNullOrEmpty(username))
                return null;

            string domain = CommandLineParameters.DomainOverride;
            string finalResult = username;
            if (!String.IsNullOrEmpty(domain))
            {
                finalResult = username.Contains('@')
                    ? username.Split('@')[0] + "@" + domain
                    : username + "@" + domain;

            }
            return finalResult;
        }

        /// <summary>
        /// Stores the name under the same target that GetLogonFromCache reads, with the licence as
        /// the password so the read side accepts it. A null or empty name deletes the entry
        /// instead, and nothing is written when credential saving is disabled.
        /// </summary>
        internal static void SetLogonToCache(string username)
        {
            if (FlagsHelper.IsSet(MasterSettings.DisableCredentialSave, GeneralSettings.MasterOptions)) return;
            
            if (!string.IsNullOrEmpty(username))
            {
                var cred = new CredentialManagement.Credential
                {
                    Target = "LANLALOR-CDM-Authenticate",
                    PersistanceType = PersistanceType.LocalComputer,
                    Username = username,
                    Password = GeneralSettings.Licence
                };
                cred.Save();
            }
            else
            {
                var cred = new CredentialManagement.Credential { Target = "LANLALOR-CDM-Authenticate" };
                cred.Delete();
            }
        }
        #endregion
    }
}

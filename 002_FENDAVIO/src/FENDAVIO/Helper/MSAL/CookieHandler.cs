using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using LANLALOR.CDM.Models;
using FENDAVIO.Extensions;

namespace FENDAVIO.Helper.MSAL
{
    /// <summary>
    /// Keeps each site's sign-in cookies in one local file, kept as one JSON store keyed by site
    /// host, along with stamps that decide whether the file is still usable.
    /// </summary>
    internal static class CookieHandler
    {
        private static class NativeMethods
        {
            [DllImport(@"wininet.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool InternetGetCookieEx(
                string url,
                string cookieName,
                StringBuilder cookieData,
                ref int size,
                Int32 flags,
                IntPtr pReserved
            );
        }

        /// <summary>
        /// This flag makes the call return HttpOnly cookies too. Sign-in cookies are usually
        /// HttpOnly and would otherwise be left out.
        /// </summary>
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;


        #region external

        /// <summary>
        /// Gets the URI cookie container.
        /// </summary>
        /// <param name="url">The destination URL.</param>
        /// <returns></returns>
        public static string GetCookie(string url)
        {



            int size = 512;
            StringBuilder builder = new StringBuilder(size);

            // If 512 characters is too small, the call fails and writes the needed size into size.
            // The code then tries once more with a buffer of that size.
            if (!NativeMethods.InternetGetCookieEx(url, null, builder, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
            {
                // A negative size means no usable size came back, so no second attempt is made.
                if (size < 0)
                {
                    return null;
                }

                builder = new StringBuilder(size);
                if (!NativeMethods.InternetGetCookieEx(url, null, builder, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
                {
                    return null;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Generates a 32 byte salt.
        /// </summary>
        /// <returns></returns>
        public static byte[] GenerateSaltFromUsername()
        {
            byte[] saltKey = new byte[32];

            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider(UserDetails.Username))
            {
                //Fills an array of bytes with a cryptographically strong sequence of random values.
                rngCsp.GetBytes(saltKey);
            }

            return saltKey;
        }


        #endregion

        #region local methods

        /// <summary>
        /// Converts a normal string into a B64 string
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Converts a B64 string back into a normal string
        /// </summary>
        /// <param name="base64EncodedData"></param>
        /// <returns></returns>
        static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Deletes the cookies if they exist on file
        /// </summary>
        internal static void DeleteCookiesToDisk()
        {
            // This path must stay the same in DeleteCookiesToDisk, WriteCookiesToDisk and
            // ReadCookiesFromDiskRaw. All three use the same .dat file.
            string fullPath = GeneralSettings.fileDataBase + @".dat";

            try
            {
                var myFile = new FileInfo(fullPath);
                // FileInfo.Delete does not throw when the file is missing, and any other failure
                // is ignored, so this is safe to call when no file exists.
                myFile.Delete();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write the cookies to disk.  We do it in a very specific way to be able to add the 2 new cookies into the array.  
        /// AUTH and Federation Tokens are multiple-write cookies (they write to both Domain and subdomain).   
        /// IE handles multiple write cookies silently.  .NET Interactive handles them nicely ... writes and saves both.. but is yelling at us for doing it.
        /// We can use WebView2WV2 control to write the cookies, but SAML doesn't work (Microsoft doesnt allow it to work) so but we can run the auth in SharepointIE/Edge, 
        /// then convert the the cookies to WV2 and then allow for expected and WV2 functionality .. like editing the file.  We have to have MSAL login twice to make this happen tho.
        /// </summary>
        /// <param name="spoCookies"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        internal static void WriteCookiesToDisk(SharepointCookieContainer spoCookies, Uri domain)
        {
            SharepointCookieDiskRaw spRaw = new SharepointCookieDiskRaw();

            // The current host goes in first. The loop below copies every other host from disk but
            // skips this one, so the fresh entry replaces the stored one. Without the skip,
            // Dictionary.Add would throw on the duplicate key.
            spRaw.SPOCookies.Add(domain.Host, spoCookies);

            //Create a cookie container so it can easily be converted in and out of the file
            CookieContainer myCookieContainer = new CookieContainer { MaxCookieSize = 819200 };

            //Go grab the cookies from disk if they exist, if not it is null
            var diskCookies =
                ReadCookiesFromDiskRaw();
            //It there are disk cookies, add them into the cookie container
            if (diskCookies?.SPOCookies != null)
                foreach (var kvp in diskCookies.SPOCookies)
                    //Don't readd existing if it's the one we just recalled.  
                    if (kvp.Key.Equals(domain.Host)) continue;
                    else spRaw.SPOCookies.Add(kvp.Key, kvp.Value);



            string fileDataBase = GeneralSettings.fileDataBase + @".dat";

            //Create the directory incase it doesn't exist
            try
            {
                // Any failure here, for example a path with no parent, is ignored. File.Open below
                // then fails and is swallowed too.
                Directory.CreateDirectory(Directory.GetParent(fileDataBase).ToString()).Refresh();
            }
            catch (Exception)
            {
            }

            //Add our extra cookies ... .  
            //.Domain MUST match the webview, not the SP source!
            //We still need a version readback because in the DEV phase, the cookies wont be rewritten if the app wasnt updated, and is broken either way
            try
            {
                // If any Add throws, the file is never opened, so the previous store on disk stays
                // as it was. Domain must equal the internal app host because GetCookies below only
                // returns cookies for that host.
                myCookieContainer.Add(new Cookie("SPOCookies", Base64Encode(JsonConvert.SerializeObject(spRaw))) { Domain = App.internalCDMAppUrl.Host });
                myCookieContainer.Add(new Cookie("cdmVersion", AssemblyAccessor.AssemblyVersion) { Domain = App.internalCDMAppUrl.Host });
                myCookieContainer.Add(new Cookie("cdmLicence", GeneralSettings.Licence) { Domain = App.internalCDMAppUrl.Host });
                myCookieContainer.Add(new Cookie("AzureAppId", GeneralSettings.AzureApp.AzureAppId) { Domain = App.internalCDMAppUrl.Host }); //Connecting to different azure app id will invalidate cookies
                myCookieContainer.Add(new Cookie("LANLALORUsername", UserDetails.Username) { Domain = App.internalCDMAppUrl.Host }); //Connecting with multiple users will invalidate 

                // FileMode.Create empties the file first. A failure while writing leaves it empty
                // or partial, and the next read then treats it as no cache.
                using (FileStream stream = System.IO.File.Open(fileDataBase, FileMode.Create))
                    try
                    {
                        //put the container's cookies into the file, overwriting it.
                        var cookieValues = new Dictionary<string, string>();
                        foreach (Cookie cookie in myCookieContainer.GetCookies(App.internalCDMAppUrl))
                            cookieValues[cookie.Name] = cookie.Value;
                        // The file is a flat JSON object of cookie name to value. Example: a 6,000
                        // byte store becomes 8,000 Base64 characters. That is above
                        // CookieContainer's default 4,096 limit, which is why MaxCookieSize is
                        // raised.
                        byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cookieValues));
                        stream.Write(data, 0, data.Length);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        //Cleanup
                        stream.Flush();
                        stream.Close();
                    }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Read the cookies from disk and converts it into a CookieContainer.  If the files dont exist dont failw ith exceptions, we dont126 write it anyway
        /// </summary>
        internal static SharepointCookieContainer ReadCookiesFromDisk(Uri domain)
        {

            SharepointCookieDiskRaw spCookieRaw = ReadCookiesFromDiskRaw();
            SharepointCookieContainer value = null;
            // Returns null when there is no usable file. A host with no entry also yields null
            // through TryGetValue.
            if (spCookieRaw == null) return null;
            else spCookieRaw.SPOCookies.TryGetValue(domain.Host, out value);
            return value;
        }



        /// <summary>
        /// Read the cookies from disk and converts it into a CookieContainer.  If the files dont exist dont failw ith exceptions, we dont126 write it anyway
        /// </summary>
        internal static SharepointCookieDiskRaw ReadCookiesFromDiskRaw()
        {
            string fileDataBase = GeneralSettings.fileDataBase + @".dat";

            CookieContainer myCookieContainer = null;
            try
            {
                using (FileStream stream = System.IO.File.Open(fileDataBase, FileMode.Open, FileAccess.Read))
                    try
                    {
                        // Read the entire file into the cookie container;
                        Dictionary<string, string> cookieValues;
                        // leaveOpen is true so the reader does not dispose the stream before the
                        // finally block flushes and closes it.
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                            cookieValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
                        myCookieContainer = new CookieContainer { MaxCookieSize = 819200 };
                        // An empty file or the JSON literal null gives a null dictionary. The
                        // foreach then throws, and the catch turns that into a null result.
                        foreach (var kvp in cookieValues)
                            myCookieContainer.Add(new Cookie(kvp.Key, kvp.Value) { Domain = App.internalCDMAppUrl.Host });

                        //Bugfix - remove incomplete legacy .dat files.
                        //Or if App version changed, version number no longer matches from Cookie retrieval

                        //Note - it writes the last successful version, so O365 succeedes .. and then old cookies are still valid and cause issues
                        //Adding the version into the save does fix it but really it should just write the license in every release for when it does change
                        if (myCookieContainer.GetCookies(App.internalCDMAppUrl)[@"cdmVersion"]?.Value !=
                            AssemblyAccessor.AssemblyVersion
                            || myCookieContainer.GetCookies(App.internalCDMAppUrl)[@"cdmLicence"]?.Value !=
                            GeneralSettings.Licence
                            || myCookieContainer.GetCookies(App.internalCDMAppUrl)[@"AzureAppId"]?.Value !=
                            GeneralSettings.AzureApp.AzureAppId)
                            myCookieContainer = null;
                        else if (myCookieContainer.GetCookies(App.internalCDMAppUrl)[@"LANLALORUsername"]?.Value !=
                            UserDetails.Username)
                        {
                            // The username is only checked after version, licence and app id all
                            // match. A missing stamp reads as null and counts as a mismatch. Only
                            // a user change also calls ClearIESilently.
                            myCookieContainer = null;
                            TimerControls.ClearIESilently(1);
                        }

                    }
                    catch (Exception)
                    {
                        myCookieContainer = null;
                    }
                    finally
                    {
                        //Cleanup
                        stream.Flush();
                        stream.Close();
                    }
            }
            catch (Exception)
            {
                myCookieContainer = null;
            }

            if (myCookieContainer != null)
            {
                //Note.  GETCOOKIES searches for INTERNAL URLS for USER AGENT, not thje original ones
                //timing wise that makes sence because we dont care where the cookie came, it's now on this device.
                var cookieContainer = myCookieContainer.GetCookies(App.internalCDMAppUrl)[@"SPOCookies"]?.Value;

                if (!string.IsNullOrEmpty(cookieContainer))
                {
                    SharepointCookieDiskRaw spRaw = null;
                    try
                    {
                        // A Base64 or JSON error leaves spRaw null, so a damaged store reads the
                        // same as no store.
                        spRaw = JsonConvert.DeserializeObject<SharepointCookieDiskRaw>(Base64Decode(cookieContainer));
                    }
                    catch { }


                    return spRaw;
                }
                else return null;
            }
            else return null;
        }

        #endregion
    }

    public class SharepointCookieDiskRaw
    {
        public Dictionary<string, SharepointCookieContainer> SPOCookies { get; set; }

        public SharepointCookieDiskRaw()
        {
            // Created empty so that WriteCookiesToDisk can Add to a new instance without a null
            // check.
            SPOCookies = new Dictionary<string, SharepointCookieContainer>();
        }
    }

}

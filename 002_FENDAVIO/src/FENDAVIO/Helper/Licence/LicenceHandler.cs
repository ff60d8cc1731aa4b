/*
 * Turns an encrypted licence string into its parts, then runs one of two start-up paths. The
 * site-licence path checks the machine's network domain, builds default raw settings, and takes
 * drive mappings from the command line or the registry cache. The regular path requests a SAML
 * token with credentials built from the licence and reads the classification, metadata GUID,
 * drives and settings from its attributes. Both paths fill the shared static
 * Models.GeneralSettings and Models.UserDetails, which DriveAvailabilityCheck and AssignSettings
 * then read. Most failures are logged, stop the app through App.Stop, and throw to unwind the
 * caller.
 */
using Logger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FENDAVIO.Extensions;
using FENDAVIO.Language;
using FENDAVIO.Helper.SAML;
using TelmeMex_Library_for_encryption;

namespace FENDAVIO.Helper.Licence
{
    using Models = LANLALOR.CDM.Models;

    /// <summary>
    /// Holds no instance state; every member is static and shares data only through the Models
    /// settings and user-detail objects.
    /// </summary>
    internal class LicenceHandler
    {
        /// <summary>
        /// Shared logger for every method here; each entry is identified by a numeric event id, and
        /// some ids are written more than once with different details.
        /// </summary>
        private static readonly EventLogger log = new EventLogger(LogSource.CloudDriveMapper);
        /// <summary>
        /// Token service endpoint used only by GetRegularSettingsAndMapping for its username-mixed
        /// SAML request.
        /// </summary>
        private static Uri LANLALORLicenceEndpoint = new Uri("https://sts.example/adfs/services/trust/2005/usernamemixed/?NonLANLALOR=true");

        /// <summary>
        /// Decrypts Models.GeneralSettings.Licence and splits the plaintext into parts. It returns
        /// null when anything in the try block throws, including a null licence, because
        /// input.StartsWith then fails. As a side effect it writes the bracket-stripped licence
        /// back to the settings.
        /// </summary>
        internal static string[] DecryptLicence()
        {
            // Stays null only when an exception occurs, and in that case the method has already
            // returned, so the split below always gets the decrypted text.
            string licenceString = null;
			try
			{
                LANLALOREncDec enc2 = new LANLALOREncDec();
                // Passed as the second argument to DecryptStringFromBytes together with the
                // converted licence bytes.
                string iv2 = "<LICENCE_DECRYPTION_KEY>";
                string input = Models.GeneralSettings.Licence;
                // A licence wrapped in a matching pair such as "{ABC}" or "(ABC)" is unwrapped.
                // Pairs match by index, so "[ABC}" is left unchanged.
                var LeftBrackets = new string[] { "[", "(", "{" };
                var RightBrackets = new string[] { "]", ")", "}" };
                for (int i = 0; i < LeftBrackets.Length; i++)
                {
                    if (input.StartsWith(LeftBrackets[i]) && input.EndsWith(RightBrackets[i])) 
                    {
                        // TrimStart and TrimEnd remove every repeated copy of the bracket, so
                        // "[[AB]]" becomes "AB". Because the loop keeps going through the later
                        // pair types, "[(AB)]" becomes "(AB)" at i=0 and then "AB" at i=1.
                        // "{[AB]}" only matches at i=2 and ends as "[AB]".
                        input = input.TrimStart(LeftBrackets[i].ToCharArray()[0]).TrimEnd(RightBrackets[i].ToCharArray()[0]);
                    }
                }

                // Stores the unwrapped form so later readers, such as the proxy header built in
                // GetRegularSettingsAndMapping, see the licence without its brackets.
                Models.GeneralSettings.Licence = input;

                // Conversion and decryption are both done by the encryption library object.
                // Malformed input throws here and lands in the catch, which returns null.
                byte[] byteArray2 = enc2.StringToByteArray(input);
                licenceString = enc2.DecryptStringFromBytes(byteArray2, iv2);
            }
            catch(Exception cryptException)
            {
                // Writes the same event id three times: once bare, once with the exception
                // message, and once with the stack trace.
                log.Entry(30342, EventLogEntryType.Error);
                log.Entry(30342, EventLogEntryType.Error, details: cryptException.Message);
                log.Entry(30342, EventLogEntryType.Error, details: cryptException.StackTrace);

                return null;
            }

            // The pattern matches the literal three-character separator "[|]", so "A[|]B[|]C"
            // gives {"A","B","C"}. The site path reads parts 0 to 2 and the regular path reads
            // parts 0 and 1.
            string[] LicenceParts = Regex.Split(licenceString, "\\[\\|\\]");

            return LicenceParts;
        }

        /// <summary>
        /// Site-licence path. Part 0 must match the machine's domain, part 1 becomes the
        /// expiry-date setting, and part 2 marks a trial when it equals "Trial". At least three
        /// parts are needed, or the indexing throws. The drive map then comes from the command
        /// line, or else from the registry cache, and each entry is Base64-decoded into
        /// RawMappedDrives.
        /// </summary>
        internal static void GetSiteLicenceSettingsAndMapping(string[] LicenceParts)
        {
            //Ensure site licence matches network domain
            VerifySiteLicence(LicenceParts[0]);

            // The comparison ignores case. IsTrial is only ever set to true here, never cleared.
            if (LicenceParts[2].Equals("Trial", StringComparison.InvariantCultureIgnoreCase))
                Models.GeneralSettings.IsTrial = true;

            // Replaces any earlier raw settings with eleven fixed defaults in the "name[|]value"
            // form that AssignSettings parses. Only the expiry date and the trial flag come from
            // the licence.
            Models.GeneralSettings.RawSettings = new string[11];
            Models.GeneralSettings.RawSettings[0] = "AllowUserExit[|]true";
            Models.GeneralSettings.RawSettings[1] = "AllowCustomDrives[|]false";
            Models.GeneralSettings.RawSettings[2] = "HideBalloonTip[|]false";
            Models.GeneralSettings.RawSettings[3] = "CreateMySite[|]true";
            Models.GeneralSettings.RawSettings[4] = "SessionRefreshTimer[|]3600";
            Models.GeneralSettings.RawSettings[5] = "SessionTimeout[|]480";
            Models.GeneralSettings.RawSettings[6] = "ForceLoginPrompt[|]false";
            Models.GeneralSettings.RawSettings[7] = "IsBlocked[|]false";
            Models.GeneralSettings.RawSettings[8] = "IsLicenced[|]true";
            // Part 1 is copied verbatim, so AssignSettings can only parse it when it is in
            // dd/MM/yyyy form; otherwise that method stops the app.
            Models.GeneralSettings.RawSettings[9] = "LicenceExpiryDate[|]" + LicenceParts[1];
            if (Models.GeneralSettings.IsTrial)
                Models.GeneralSettings.RawSettings[10] = "IsTrial[|]true";
            else
                Models.GeneralSettings.RawSettings[10] = "IsTrial[|]false";

            string[] MappedDrives = null;
            // The current-user key is opened writable because the drive map is cached back there
            // later. The local-machine key is a read-only fallback. Either key is null when it
            // does not exist.
            var CurrentUserKey = Registry.CurrentUser.OpenSubKey("Software\\telmemex\\CloudDriveMapper", RegistryKeyPermissionCheck.ReadWriteSubTree);
            var LocalMachineKey = Registry.LocalMachine.OpenSubKey("Software\\telmemex\\CloudDriveMapper", RegistryKeyPermissionCheck.ReadSubTree);

            //Fall back to cached drives
            if (string.IsNullOrEmpty(Models.CommandLineParameters.Map))
            { 
                // The cache is looked up for the current user first, then for the local machine.
                // When neither has DriveMapping, only an error is logged, and the empty-map check
                // below then returns without mapping drives.
                try
                {
                    //Check if cached drives exist in registry
                    if (CurrentUserKey != null && CurrentUserKey.GetValue("DriveMapping") != null)
                    {
                        Models.CommandLineParameters.Map = CurrentUserKey.GetValue("DriveMapping").ToString();
                    }
                    else if (LocalMachineKey != null && LocalMachineKey.GetValue("DriveMapping") != null)
                    {
                        Models.CommandLineParameters.Map = LocalMachineKey.GetValue("DriveMapping").ToString();
                    }
                    else
                    {
                        log.Entry(39235, EventLogEntryType.Error);
                    }
                }
                catch (Exception cacheException)
                {
                    log.Entry(39531, EventLogEntryType.Error);

                    // A failure while reading the registry stops the app and throws, so no drive
                    // mapping continues.
                    App.Stop(Resource.stop_1043, Models.NotificationTypes.Error, 00, 00, true); //"Error encountered while trying to retrieve cached drives. Exiting application."
                    throw new Exception();
                }
            }


            //Check if drive mapping provided
            if (string.IsNullOrEmpty(Models.CommandLineParameters.Map))
                return;

            //Extract drives and persist to registry
            MappedDrives = Regex.Split(Models.CommandLineParameters.Map, "\\[[,]]");
            // Map entries are separated by the literal "[,]", matched by the pattern "\[[,]]". For
            // example, "QQ==[,]Qg==" splits into two Base64 items.
            if (MappedDrives.Count() > 0)
            {
                // Starts a fresh list, so drives from any earlier run of this method are
                // discarded.
                Models.UserDetails.RawMappedDrives = new List<Models.RawDrive>();

                //Cache drive map to registry
                try
                {
                    // The map is cached only to the current-user key. A write failure is logged as
                    // a warning and does not stop start-up.
                    if (CurrentUserKey != null)
                        CurrentUserKey.SetValue("DriveMapping", Models.CommandLineParameters.Map);
                }
                catch (Exception cacheException)
                {
                    log.Entry(39236, EventLogEntryType.Warning, details: " " +  cacheException.Message);
                }
            }
            else
            {
                //Raise exception, no drives provided
                log.Entry(39237, EventLogEntryType.Error);

                // Stops the app and throws when the split yields no entries.
                App.Stop(Resource.stop_1044, Models.NotificationTypes.Error, 00, 00, true); //"No drives found in cache or from launch options. Exiting application."
                throw new Exception();
            }


            // Ensures the list exists before the loop adds to it.
            if (Models.UserDetails.RawMappedDrives == null)
                Models.UserDetails.RawMappedDrives = new List<Models.RawDrive>();

            // Each segment is Base64-decoded and read as UTF-8 to build a RawDrive. A segment that
            // is not valid Base64 is logged at Information level and skipped, and the remaining
            // segments are still added.
            for (int i = 0; i < MappedDrives.Count(); i++)
            {
                try
                {
                    
                    Models.UserDetails.RawMappedDrives.Add(new Models.RawDrive(Encoding.UTF8.GetString(Convert.FromBase64String(MappedDrives[i]))));
                }
                catch (Exception objEx)
                {
                    log.Entry(39426, EventLogEntryType.Information, wait: true, details: objEx.Message ?? "");
                }
            }

        }

        /// <summary>
        /// Compares the licensed domain with the machine's domain. When the machine has no domain
        /// name, the computer name is compared instead, so a licence naming the computer itself
        /// passes on a workgroup machine. A mismatch or a lookup failure stops the app and throws.
        /// </summary>
        private static void VerifySiteLicence(string domainNameLicence)
        {
            log.Entry(39238, EventLogEntryType.Information); //Checking site licence

            string connected2Domain = null;
            try
            {
                // Reads the DNS domain name of the local machine. The empty result is handled
                // below by falling back to the computer name.
                connected2Domain = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch (Exception domainException)
            {
                log.Entry(39239, EventLogEntryType.Error, details: domainException.Message ?? ""); //Network not connected to a domain
                App.Stop(Resource.stop_1047, Models.NotificationTypes.SILENT_ERROR, 00, 00, true); //"Network not connected to a domain. Exiting application."
                throw new Exception();
            }

            log.Entry(39240, EventLogEntryType.Information, wait: true, details: " " + connected2Domain); //Network domain

            if (string.IsNullOrEmpty(connected2Domain))
            {
                connected2Domain = System.Environment.MachineName;
                log.Entry(39427, EventLogEntryType.Information, wait: true, details: connected2Domain ?? ""); //Workgroup membership          
            }

            // The comparison ignores case but is otherwise exact: "CORP.LOCAL" matches
            // "corp.local", but a parent or child domain does not.
            if (!domainNameLicence.Equals(connected2Domain, StringComparison.InvariantCultureIgnoreCase))
            {
                log.Entry(39241, EventLogEntryType.Error); //Network domain doesn't match licence
                App.Stop(Resource.stop_1046, Models.NotificationTypes.SILENT_ERROR, 03, 00, true); //"Network domain doesn't match licence. Exiting application."
                throw new Exception();
            }
        }

        /// <summary>
        /// Regular path. It fills ClassificationID from the command line if unset, builds
        /// credentials from licence parts 0 and 1, gathers OS telemetry, and requests a SAML token
        /// with a proxy header. It then reads SAML 1.0 Attribute elements. The only return is true,
        /// reached when a classification ID above zero was read; a missing classification, parse
        /// errors and request failures stop the app and throw.
        /// </summary>
        internal static bool GetRegularSettingsAndMapping(string[] LicenceParts)
        {
            // Convert.ToInt32 turns a null command-line value into 0. A non-numeric value throws
            // FormatException, which is not caught in this method.
            if (Models.UserDetails.ClassificationID < 1)
                Models.UserDetails.ClassificationID = Convert.ToInt32(Models.CommandLineParameters.ClassificationID);

            // Licence part 0 becomes part of the login name and part 1 is the password for the
            // token request.
            string exoEmail = "NonFENDAVIO" + LicenceParts[0] + "@accounts.example";
            string exoPassword = LicenceParts[1];

            // These defaults remain if telemetry collection throws early. A failure after osInfo
            // is rebuilt leaves it holding whatever was appended so far.
            var osInfo = "Windows";
            var deviceName = string.Empty;
            try
            {
                var version = Environment.OSVersion.VersionString;
                var productName = string.Empty;
                // A failed WMI query leaves productName empty, while a query that returns no rows
                // yields "Unknown".
                try
                {
                    // WMI query to get the exact marketing name, e.g. "Microsoft Windows 11 Pro"
                    var osCaption = new System.Management.ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem")
                        .Get()
                        .Cast<ManagementObject>()
                        .Select(x => x.GetPropertyValue("Caption"))
                        .FirstOrDefault();

                    productName = osCaption != null ? osCaption.ToString() : "Unknown";
                }
                catch { }

                // Builds the first segment as "OS: <caption>: <version string>;". Every later
                // segment also ends with ";", so the whole value is semicolon-separated.
                osInfo = "OS: " + productName + ": " + version + ";";

                var arch = "unknown";
                // OSArchitecture.ToString gives the enum name, such as "X64" or "Arm64". The empty
                // catch keeps "unknown" as the value when the call fails.
                try
                {
                    //Correct architecture (Intel64, ARM64) whether running on x64 or ARM
                    arch = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
                }
                catch { }

                osInfo += "Architecture: " + arch + ";";

                // Append licence-wide settings for telemetry
                osInfo += $"FROptions: {Models.GeneralSettings.FolderRedirectionOptions};";
                // Settings objects are formatted through their ToString as "Name: value;" pairs in
                // the same string.
                osInfo += $"MasterOptions: {Models.GeneralSettings.MasterOptions};";
                osInfo += $"ConvergeOptions: {Models.GeneralSettings.ListConvergeOptions};";
                osInfo += $"CustomDriveOptions: {Models.GeneralSettings.CustomDriveSettings};";

                // Logs the assembled telemetry and device name before the request; both values are
                // also sent in the header below.
                log.Entry(39539, EventLogEntryType.Information, wait: true, details: " " + osInfo);

                deviceName = Environment.MachineName;
                log.Entry(39540, EventLogEntryType.Information, wait: true, details: " " + deviceName);
            }
            catch (Exception)
            {
                // ignore telemetry errors
            }

            // Append telemetry/metadata to proxy header
            var proxyBytes = Encoding.UTF8.GetBytes(
                Models.UserDetails.Username?.ToLowerInvariant() +
                    "[|]" + Models.GeneralSettings.Licence +
                    "[|]" + Models.UserDetails.ClassificationID.ToString() +
                    "[|]" + AssemblyAccessor.AssemblyVersion +
                    "[|]" + osInfo +
                    "[|]" + deviceName +
                    "[|]" + Models.GeneralSettings.AzureApp.AzureAppId // Appended service principal id (telemetry for logging/triage)
            );

            // The proxy bytes join seven fields with "[|]": the lowercased username, licence,
            // classification id, assembly version, OS info, device name and app id. A null
            // username adds an empty first field, because null concatenates as empty. Base64
            // encoding lets the separators and semicolons travel inside one header value.
            Dictionary<string, string> samlProxyHeader = new Dictionary<string, string>()
            {
               { "X-MS-Proxy", Convert.ToBase64String(proxyBytes) },
               { "X-MS-Client-Application", "CDM" }
            };

            string samlResult = string.Empty;
            try
            {
                // Blocks on the async call. GetAwaiter().GetResult() rethrows the original
                // exception rather than an AggregateException, and it lands in the catch below.
                samlResult = SamlHandler.GetSAMLUsernameMixed("urn:CDM:NonLANLALOR", LANLALORLicenceEndpoint, exoEmail, exoPassword, samlProxyHeader).GetAwaiter().GetResult();



                // An empty response stops the app and throws. That throw is caught by the catch
                // below, which logs 39610, stops again and throws a new exception.
                if (string.IsNullOrEmpty(samlResult))
                {
                    App.Stop(Resource.stop_1048, Models.NotificationTypes.SILENT_ERROR, 03, 00, true); //"Login failed. Exiting application."
                    log.Entry(39242, EventLogEntryType.Error); //No SAML provided 
                    Models.UserDetails.IsAuthenticated = false;
                    throw new Exception();
                }

                // A response containing "FailedAuthentication" clears IsAuthenticated and calls
                // App.Stop without throwing at this point.
                if (samlResult.ToString().Contains("FailedAuthentication"))
                {
                    log.Entry(34071, EventLogEntryType.Error);
                    Models.UserDetails.IsAuthenticated = false;
                    App.Stop(Resource.stop_1020, Models.NotificationTypes.SILENT_ERROR, 03, 00, true); //Failed to authenticate.  Please contact your system administrator.
                }
            }
            catch (Exception objProxyEx)
            {
                // Every exception from the request or the empty-response check ends here. The flag
                // is cleared, the message is logged, the app is stopped, and a new exception with
                // no inner exception is thrown.
                Models.UserDetails.IsAuthenticated = false;
                log.Entry(39610, EventLogEntryType.Error, details: " " + objProxyEx.Message);

                App.Stop(Resource.stop_1048, Models.NotificationTypes.SILENT_ERROR, 03, 00, true); //Login failed. Exiting application."
                Models.UserDetails.IsAuthenticated = false;
                throw new Exception();
            }

            // Success entries are written only after the request completed without throwing.
            log.Entry(34040, EventLogEntryType.Information, wait: true);
            log.Entry(2, EventLogEntryType.Information, wait: true);

            try
            {
                // Invalid XML throws here and is handled by the catch at the end, which stops the
                // app with the drive-mapping error.
                XDocument xml = XDocument.Parse(samlResult);

                bool ClassificationDataLoaded = false;
                bool MappedDrivesDataLoaded = false;
                // Only elements named Attribute in the SAML 1.0 assertion namespace are examined,
                // at any depth under the root.
                XNamespace ns2 = "urn:oasis:names:tc:SAML:1.0:assertion";
                var attributes = xml.Root.Descendants().Where(x => x.Name == ns2 + "Attribute");
                foreach (var attribute in attributes)
                {
                    //Check if ClassificationID matches
                    var clssAttribute = attribute.Attributes().FirstOrDefault(y => y.Value == "classificationID");

                    //User has provided valid Workspace ID
                    if (clssAttribute != null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        // A non-numeric value throws FormatException into the final catch. A value
                        // of zero or less leaves ClassificationDataLoaded false unless a later
                        // Attribute sets a valid one.
                        Models.UserDetails.ClassificationID = Convert.ToInt32(attribute.Value);
                        if (Models.UserDetails.ClassificationID > 0)
                        {
                            log.Entry(34041, EventLogEntryType.Information, wait: true, details: Models.UserDetails.ClassificationID.ToString() ?? "");
                            ClassificationDataLoaded = true;
                        }
                    }

                    //Check if metaDBGUID arrived
                    var drvAttribute = attribute.Attributes().FirstOrDefault(y => y.Value == "metadbGUID");
                    if (drvAttribute != null && !string.IsNullOrEmpty(attribute.Value))
                    {
                        // new Guid throws on a badly formatted value, which ends in the final
                        // catch and stops the app.
                        Models.UserDetails.MetaDBGuid = new Guid(attribute.Value);
                        log.Entry(34042, EventLogEntryType.Information, wait: true, details: Models.UserDetails.MetaDBGuid.ToString() ?? "");
                    }

                    //Check if CDM Drives arrived
                    var mddAttribute = attribute.Attributes().FirstOrDefault(y => y.Value == "CDMMappedDrives");
                    if (mddAttribute != null)
                    {
                        // Every descendant element with non-empty text becomes a drive, used as-is
                        // with no Base64 decoding, unlike command-line drives. The list is
                        // replaced, so only the last matching Attribute's drives remain.
                        var drvElements = attribute.Descendants().ToArray();

                        Models.UserDetails.RawMappedDrives = new List<Models.RawDrive>();
                        foreach (var drvElement in drvElements)
                        {
                            if (!string.IsNullOrEmpty(drvElement.Value))
                            {
                                Models.UserDetails.RawMappedDrives.Add(new Models.RawDrive(drvElement.Value));
                                log.Entry(34043, EventLogEntryType.Information, wait: true, details: drvElement.Value ?? "");
                                MappedDrivesDataLoaded = true;
                            }
                        }
                    }

                    //Check if CDM Settings arrived
                    var codeAttribute = attribute.Attributes().FirstOrDefault(y => y.Value == "CDMSettings");
                    if (codeAttribute != null)
                    {
                        // indx advances for empty elements too, so positions are kept and an empty
                        // element leaves a null slot. For example, three elements with an empty
                        // middle one give {"a", null, "c"}.
                        var indx = 0;
                        var stngElements = attribute.Descendants().ToArray();
                        Models.GeneralSettings.RawSettings = new string[stngElements.Count()];
                        foreach (var stngElement in stngElements)
                        {
                            if (!string.IsNullOrEmpty(stngElement.Value))
                            {
                                Models.GeneralSettings.RawSettings[indx] = stngElement.Value;
                                log.Entry(34044, EventLogEntryType.Information, wait: true, details: stngElement.Value ?? "");
                            }
                            indx++;
                        }
                    }
                }

                // A classification is required. This throw is itself caught by the catch below,
                // which logs 30219 and stops the app again with the drive-mapping message.
                if (!ClassificationDataLoaded)
                {
                    log.Entry(30325, EventLogEntryType.Error);
                    App.Stop(Resource.stop_1006, Models.NotificationTypes.SILENT_ERROR, 00, 00, true);
                    throw new Exception();
                }

                // Missing drives are only logged; the method still returns true.
                if (!MappedDrivesDataLoaded)
                    log.Entry(34046, EventLogEntryType.Error); //"No drives received.

                return true;
            }
            catch (Exception xmlParsingException)
            {
                // Every exception from parsing or validation ends here: it is logged, the app is
                // stopped, and a new exception is thrown.
                log.Entry(30219, EventLogEntryType.Error, details: xmlParsingException.Message.ToString());
                App.Stop(Resource.stop_1039, Models.NotificationTypes.SILENT_ERROR, 00, 00, true); //"An error occurred while generating drive mappings."
                throw new Exception();
            }
        }

        /// <summary>
        /// Walks the raw drives in order and settles each one's letter. A drive keeps its letter if
        /// the letter is free, or if it is already mapped to the same target. Otherwise it moves to
        /// the next usable letter from SequentialDriveLetters. Drives that get no letter are
        /// dropped. Results go into a new list that replaces RawMappedDrives at the end.
        /// </summary>
        public static void DriveAvailabilityCheck()
        {

            //Check if drive mapping provided
            if (Models.UserDetails.RawMappedDrives == null || Models.UserDetails.RawMappedDrives.Count == 0)
                return;

            List<Models.RawDrive> clone = new List<Models.RawDrive>();
            List<char> drivesTaken = new List<char>();

            foreach (var rawDrive in Models.UserDetails.RawMappedDrives)
            {
                //Extract map details
                string[] drvDetails = Regex.Split(rawDrive.RawValue, @"\[\|\]");

                // drivesTaken holds lowercase letters claimed by earlier entries. With two entries
                // both asking for a free H, the first keeps h and the second sees it as taken.
                var driveAvalable = CheckDriveLetterAvailability(drvDetails[0].ToLowerInvariant()[0], drivesTaken);
                // The copy keeps the same id, and its RawValue is filled in by the branches below.
                var cloneRawDrive = new Models.RawDrive(rawDrive.LanlalorId);

                //if drive is NOT available then
                if (driveAvalable == false)
                {
                    //check if it's Converge EXO mapping - if it's the same - keep it
                    //if it's not the same drive, look for another available drive letter for it.

                    var isTheDriveMe = CheckDriveIsMe(drvDetails);

                    // An occupied letter that already points at this drive's target is kept
                    // unchanged and marked as claimed.
                    if (isTheDriveMe)
                    {
                        //This is Converge EXO drive map. No need to do anything.
                        cloneRawDrive.RawValue = rawDrive.RawValue;
                        drivesTaken.Add(drvDetails[0].ToLowerInvariant()[0]);

                    }
                    else
                    {
                        //Find next drive available drive letter.

                        string drive = NextAvailableDrive(drivesTaken, drvDetails);

                        //if the next available drive letter is not found then
                        if (drive == null)
                        {
                            //Mapping failure - not assigned due to undetermined drive
                            log.Entry(39775, EventLogEntryType.Information, wait: true, details: " " + drvDetails[0]);
                            // Skipping the Add drops this drive from the final list.
                            continue;

                        }
                        else
                        {
                            //drive found - assign that drive to the drive.
                            cloneRawDrive.RawValue = drive.ToUpperInvariant() + rawDrive.RawValue.Substring(1);
                            // Only the first character of RawValue is replaced. For example,
                            // "h[|]..." with "k" chosen becomes "K[|]...", and the letter is
                            // recorded so later entries cannot take it.
                            drivesTaken.Add(drive[0]);

                        }
                    }
                }
                else
                {
                    //Drive is available.  Don't do anything.
                    cloneRawDrive.RawValue = rawDrive.RawValue;
                    drivesTaken.Add(drvDetails[0].ToLowerInvariant()[0]);
                }

                clone.Add(cloneRawDrive);

            }

            // The rebuilt list replaces the original, so any dropped drives are gone for later
            // steps.
            Models.UserDetails.RawMappedDrives = clone;
            return;

        }

        /// <summary>
        /// Returns false when the letter is already in drivesTaken (an exact character match) or
        /// when a system drive with root "X:\" exists; the root comparison ignores case, so 'h'
        /// matches "H:\". NextAvailableDrive passes no list, which skips the first check.
        /// </summary>
        private static bool CheckDriveLetterAvailability(char driveLetter, List<char> drivesTaken = null)
        {
            //first check if we have taken this drive letter already for another mapped drive.
            if (drivesTaken != null)
                if (drivesTaken.Any(x => x == driveLetter))
                    return false;

            //get all drive letters
            var allDrives = System.IO.DriveInfo.GetDrives();

            //check if drive letter is available.
            var drive = allDrives.FirstOrDefault(d => d.Name.Equals($@"{driveLetter}:\", StringComparison.InvariantCultureIgnoreCase));

            //if drive is empty that means it's available to use.
            if (drive != null)
                return false;

            return true;
        }

        /// <summary>
        /// Looks up the letter's current target through TimerControls.GetDrivePath. An unmapped
        /// letter returns false. An https target counts as the same drive when its host equals the
        /// host of MapDetails[1]. Any other target counts when it starts with convergedPath.
        /// </summary>
        private static bool CheckDriveIsMe(string[] MapDetails)
        {

            //Get mapped drive path 
            var existingDrive = TimerControls.GetDrivePath(MapDetails[0] + ":");

            //if drive path is empty then drive is not mapped, 
            if (string.IsNullOrEmpty(existingDrive))
                return false;

            //If drive path present, we want to check which drive it is.
            if (existingDrive.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
            {
                // Only the hosts are compared, so two URLs on the same host with different paths
                // count as the same drive. MapDetails[1] must be an absolute URI, or the Uri
                // constructor throws out of this method.
                Uri drive1 = new Uri(existingDrive);
                Uri drive2 = new Uri(MapDetails[1]);

                if (drive1.DnsSafeHost == drive2.DnsSafeHost)
                    return true;
            }
            else
            {
                if (existingDrive.StartsWith(Models.GeneralSettings.convergedPath, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            return false;

        }

        /// <summary>
        /// Returns the next available drive letter that is not already taken.
        /// </summary>
        /// <param name="drivesTaken"></param>
        /// <param name="MapDetails"></param>
        /// <returns></returns>
        private static string NextAvailableDrive(List<char> drivesTaken, string[] MapDetails)
        {
            // An empty letter list gives null, and the caller then drops the drive.
            if (Models.GeneralSettings.SequentialDriveLetters.Count == 0)
                return null;

            // Tries letters in the configured order. A letter is skipped when any raw drive's
            // lowercased first character equals it, so a clashing drive is not moved onto a letter
            // that another entry asks for.
            foreach (var driveLetter in Models.GeneralSettings.SequentialDriveLetters)
            {

                //if user owned drive letter, ignore it.
                if (Models.UserDetails.RawMappedDrives.Any(x => x.RawValue.ToLowerInvariant()[0] == driveLetter))
                    continue;

                //check if we have not used thie drive letter for another drive.
                if (drivesTaken.Contains(driveLetter))
                {
                    // Letters already given to earlier entries in this pass are skipped.
                    continue;
                }


                //check if the drive letter is in use by another drive then check if is it from converge.
                var driveAvalable = CheckDriveLetterAvailability(driveLetter);

                //if drive letter not available
                if (driveAvalable == false)
                {
                    //Check if the drive letter is mapped for converge EXO.
                    MapDetails[0] = $"{driveLetter}";
                    // Overwrites the caller's array so CheckDriveIsMe looks up the candidate
                    // letter. The caller's drvDetails is therefore modified.
                    var isTheDriveMe = CheckDriveIsMe(MapDetails);

                    //if no then try with the next drive. if yes then allocate this drive.
                    if (isTheDriveMe == true)
                    {
                        // An occupied letter already mapped to the same target is reused.
                        return $"{driveLetter}";
                    }
                }
                else
                {
                    //drive is available.
                    return $"{driveLetter}";

                }
            }
            // Every candidate was skipped or occupied by a different target.
            return null;
        }

        /// <summary>
        /// Parses each "name[|]value" raw setting, trimmed and lowercased, into typed flags;
        /// unknown names are ignored. istrial, forceloginprompt and createmysite can only be turned
        /// on, isblocked can only be turned off, and islicenced is set either way. Any exception is
        /// logged and rethrown as a new exception.
        /// </summary>
        public static void AssignSettings()
        {
            try
            {
                if (Models.GeneralSettings.RawSettings != null)
                {
                    foreach (var setting in Models.GeneralSettings.RawSettings)
                    {
                        string[] stng = Regex.Split(setting, "\\[\\|\\]");
                        string stngType = null;
                        string stngValue = null;

                        if (stng != null)
                        {
                            stngType = stng[0].ToString().Trim().ToLowerInvariant();
                            // Values are lowercased, so "True" and "TRUE" both parse. Version
                            // strings are stored lowercased as well.
                            stngValue = stng[1].ToString().Trim().ToLowerInvariant();
                        }

                        switch (stngType)
                        {
                            case "currentversion":
                                Models.GeneralSettings.CurrentVersion = Convert.ToString(stngValue);
                                break;
                            case "minimumversion":
                                Models.GeneralSettings.MinimumVersion = Convert.ToString(stngValue);
                                break;
                            case "istrial":

                                if (Convert.ToBoolean(stngValue))
                                {
                                    Models.GeneralSettings.IsTrial = true;
                                }
                                break;

                            case "forceloginprompt":
                                // Convert.ToBoolean accepts only "true" or "false". Any other text
                                // throws FormatException, which reaches the outer catch.
                                if (Convert.ToBoolean(stngValue))
                                {
                                    Models.GeneralSettings.ForceLoginPrompt = true;
                                }
                                break;
                            case "isblocked":
                                if ((!Convert.ToBoolean(stngValue)))
                                {
                                    Models.GeneralSettings.IsBlocked = false;
                                }
                                break;
                            case "islicenced":
                                Models.GeneralSettings.IsLicenced = Convert.ToBoolean(stngValue);
                                break;

                            case "licenceexpirydate":
                                try
                                {
                                    // The value must be exactly two-digit day, two-digit month and
                                    // four-digit year, separated by slashes. A single-digit day
                                    // such as "1/..." fails.
                                    DateTime dt = DateTime.ParseExact(stngValue, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                                    // The parsed date is midnight at the start of that day and is
                                    // compared with local time. The licence therefore counts as
                                    // expired for the whole of its expiry day.
                                    if (dt < DateTime.Now)
                                    {
                                        Models.GeneralSettings.LicenceExpired = true;
                                    }
                                }
                                catch (Exception licEx)
                                {
                                    // Stops the app and throws. The outer catch then also logs
                                    // 34020 and throws again.
                                    log.Entry(30991, EventLogEntryType.Error, false, licEx.Message.ToString());
                                    App.Stop(Resource.stop_1033, Models.NotificationTypes.SILENT_ERROR, 00, 00, true); //"Unable to retrieve License Expiry Date. If this issue persists, contact your system administrator."
                                    throw new Exception();

                                }
                                break;

                            case "createmysite":
                                if (Convert.ToBoolean(stngValue))
                                {
                                    Models.GeneralSettings.CreateMySite = true;
                                }
                                break;

                        }
                    }
                }
                else
                {
                    // A null settings array is only logged, and every flag keeps its earlier
                    // value.
                    log.Entry(34019, EventLogEntryType.Error);
                }
            }
            catch (Exception genError)
            {
                // Logs the message and throws a new exception without the original attached.
                log.Entry(34020, EventLogEntryType.Error, details: genError.Message.ToString());
                throw new Exception();
            }
        }


    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENDAVIO.Helper.Licence;
using LANLALOR.CDM.Models;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Xunit;

namespace FENDAVIO.Tests
{
    public class StartupSettingsTests : IDisposable
    {
        // The values under the product key in each hive when the test began (null: no key); the
        // test runs without them and Dispose puts them back.
        readonly Dictionary<RegistryKey, Dictionary<string, object>> found = new Dictionary<RegistryKey, Dictionary<string, object>>();

        public StartupSettingsTests()
        {
            foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                using (var key = hive.OpenSubKey(StartupSettings.ProductKey, true))
                {
                    found[hive] = key?.GetValueNames().ToDictionary(name => name, name => key.GetValue(name));
                    foreach (var name in key?.GetValueNames() ?? new string[0]) key.DeleteValue(name);
                }
        }

        public void Dispose()
        {
            foreach (var hive in found)
                if (hive.Value == null) hive.Key.DeleteSubKeyTree(StartupSettings.ProductKey, false);
                else
                    using (var key = hive.Key.CreateSubKey(StartupSettings.ProductKey))
                    {
                        foreach (var name in key.GetValueNames()) key.DeleteValue(name);
                        foreach (var value in hive.Value) key.SetValue(value.Key, value.Value);
                    }
        }

        static void Set(RegistryKey hive, string name, string value)
        {
            using (var key = hive.CreateSubKey(StartupSettings.ProductKey)) key.SetValue(name, value);
        }

        [Fact]
        public void ProcessRegistryTakesTheUsersValueBeforeTheMachines()
        {
            Set(Registry.CurrentUser, "MasterSettings", "4096");
            Set(Registry.LocalMachine, "MasterSettings", "1");
            Set(Registry.LocalMachine, "SequentialDriveLetters", "H,i");
            Set(Registry.CurrentUser, "AzureAppId", "app-1");
            Set(Registry.CurrentUser, "BrowserExtensionSettings", "1");
            Set(Registry.LocalMachine, "AuthUIPromptType", "forcelogin");

            StartupSettings.ProcessRegistry();

            Assert.Equal(MasterSettings.PreCacheClearDown, GeneralSettings.MasterOptions);
            Assert.True(GeneralSettings.PreCacheClearDown);
            Assert.Equal(new[] { 'h', 'i' }, GeneralSettings.SequentialDriveLetters);
            Assert.Equal("app-1", GeneralSettings.AzureApp.AzureAppId);
            Assert.Equal(BrowserExtensionOptions.Allow, GeneralSettings.BrowserExtensionSettings);
            Assert.Equal(Prompt.ForceLogin, GeneralSettings.AuthUIPromptType);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IAM Cloud", "CloudDriveMapper", "CoAuthMappings.json"),
                GeneralSettings.CoAuthMappingConfig);
        }

        [Fact]
        public void ProcessRegistryKeepsARefreshsClearDownAndTheFutureLoggingBit()
        {
            Set(Registry.CurrentUser, "MasterSettings", $"{(int)MasterSettings.VerboseLogging}");
            Set(Registry.CurrentUser, "AzureAppId", "app-1");
            GeneralSettings.IsRefresh = true;
            try
            {
                StartupSettings.ProcessRegistry();
                Assert.True(GeneralSettings.PreCacheClearDown);
                Assert.True(GeneralSettings.Verbose);
            }
            finally
            {
                GeneralSettings.IsRefresh = false;
                GeneralSettings.Verbose = false;
            }
        }

        [Fact]
        public void SequentialLettersSkipTheLettersOfTheLicencesOwnDrives()
        {
            Set(Registry.CurrentUser, "SequentialDriveLetters", "I,J");
            Set(Registry.CurrentUser, "AzureAppId", "app-1");
            StartupSettings.ProcessRegistry();
            UserDetails.RawMappedDrives = new[] { "I[|]https://contoso.sharepoint.com/sites/hr[|]HR", "X[|]https://contoso.sharepoint.com/sites/a[|]A", "X[|]https://contoso.sharepoint.com/sites/legal[|]Legal" }
                .Select(line => new RawDrive(line)).ToList();

            LicenceHandler.DriveAvailabilityCheck();

            Assert.Equal("IXJ", string.Concat(UserDetails.RawMappedDrives.Select(d => d.RawValue[0])));
            UserDetails.RawMappedDrives = null;
        }

        [Fact]
        public void ProcessParametersReadsTheSwitches()
        {
            Set(Registry.CurrentUser, "MasterSettings", "4096");
            Set(Registry.CurrentUser, "AzureAppId", "app-1");
            StartupSettings.ProcessRegistry();
            CommandLineParameters.CredentialCacheOverride = false;

            StartupSettings.ProcessParameters(new[] { "/EmailAddress=ann@contoso.com", "/PreClear=false", "/AzureEnvironment=china", "/CredentialCacheOverride", "stray" });

            Assert.Equal("ann@contoso.com", CommandLineParameters.EmailAddress);
            Assert.False(GeneralSettings.PreCacheClearDown);
            Assert.Equal(AzureEnvironment.China, CommandLineParameters.AzureEnvironment);
            Assert.Equal(AzureCloudInstance.AzureChina, GeneralSettings.AzureApp.AzureCloudInstance);
            Assert.True(CommandLineParameters.CredentialCacheOverride);
        }
    }
}

using System;
using FENDAVIO.Helper;
using LANLALOR.CDM.Models;
using Xunit;

namespace FENDAVIO.Tests
{
    /// <summary>Who the user is (GetHRDUsername and the credential vault).</summary>
    public class UsernameTests : IDisposable
    {
        public UsernameTests()
        {
            CommandLineParameters.EmailAddress = null;
            CommandLineParameters.DomainOverride = null;
            CommandLineParameters.CredentialCacheOverride = false;
            CommandLineParameters.ADAttribute = null;
            // The Windows identity cache lives in HKLM; the directory lookup finds nothing here.
            GeneralSettings.MasterOptions = MasterSettings.DisableWindowsLogonAccountTimeout;
            GeneralSettings.Licence = "LIC-1";
        }

        public void Dispose()
        {
            GeneralSettings.MasterOptions = 0;
            CDMAuthHandler.SetLogonToCache(null);
            CommandLineParameters.EmailAddress = null;
            CommandLineParameters.DomainOverride = null;
        }

        [Fact]
        public void VaultEntryCountsOnlyForTheLicenceItWasSavedWith()
        {
            CDMAuthHandler.SetLogonToCache("ann@contoso.com");
            CDMAuthHandler.GetHRDUsername();
            Assert.Equal("ann@contoso.com", UserDetails.Username);

            GeneralSettings.Licence = "LIC-2";
            CDMAuthHandler.GetHRDUsername();
            Assert.Null(UserDetails.Username);
        }

        [Fact]
        public void CommandLineAddressWinsTakesTheDomainOverrideAndIsSaved()
        {
            CDMAuthHandler.SetLogonToCache("ann@contoso.com");
            CommandLineParameters.EmailAddress = "bob@old.example";
            CommandLineParameters.DomainOverride = "contoso.com";
            CDMAuthHandler.GetHRDUsername();
            Assert.Equal("bob@contoso.com", UserDetails.Username);
            Assert.Equal("bob@contoso.com", CDMAuthHandler.GetLogonFromCache().Key);
            Assert.Equal("carl@contoso.com", CDMAuthHandler.DomainOverrideUsername("carl"));
            Assert.Null(CDMAuthHandler.DomainOverrideUsername(""));
        }

        [Fact]
        public void DisabledVaultIsNeitherReadNorWritten()
        {
            CDMAuthHandler.SetLogonToCache("ann@contoso.com");
            GeneralSettings.MasterOptions |= MasterSettings.DisableCredentialSave;
            CDMAuthHandler.SetLogonToCache("bob@contoso.com");
            Assert.Null(CDMAuthHandler.GetLogonFromCache().Key);
            GeneralSettings.MasterOptions = MasterSettings.DisableWindowsLogonAccountTimeout;
            Assert.Equal("ann@contoso.com", CDMAuthHandler.GetLogonFromCache().Key);
        }
    }
}

using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Xml.Linq;
using GarriNia.Port;
using GarriNia.Properties;
using GarriNia.Stubs;
using Microsoft.Win32;
using Xunit;

namespace GarriNia.Tests
{
    /// <summary>
    /// The licence: only the activation server can confirm a key, and the stand-in refuses all.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        private readonly LicenseServerStandIn _server = new LicenseServerStandIn();

        public LicenseTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(License.SettingsKeyPath, false);
            using RegistryKey settings = Registry.CurrentUser.CreateSubKey(License.SettingsKeyPath);
            settings.SetValue("LicenseServer", _server.Address);
            License.IsLicensed = false;
        }

        public void Dispose()
        {
            _server.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(License.SettingsKeyPath, false);
            License.IsLicensed = false;
        }

        [Fact]
        public async Task RefusedActivationLeavesTheAddInUnlicensed()
        {
            Assert.False(await License.TryActivateOnlineAsync("WP-2024-ABCD-EFGH"));
            Assert.Equal(1, _server.Requests);

            // Nothing was stored, so the check at Word's start has no key to confirm.
            License.CheckLicense();
            Assert.False(License.IsLicensed);
            Assert.Equal(1, _server.Requests);
        }

        [Fact]
        public void CheckLicenseWithAStoredKeyIsRefusedByTheServer()
        {
            License.SaveLicense("WP-2024-ABCD-EFGH");
            License.IsLicensed = true;

            License.CheckLicense();
            Assert.False(License.IsLicensed);
            Assert.Equal(1, _server.Requests);

            // No answer at all is no confirmation either.
            _server.Dispose();
            License.IsLicensed = true;
            License.CheckLicense();
            Assert.False(License.IsLicensed);
        }

        [Fact]
        public void UnlicensedRibbonShowsOnlyLicenceHelpAndInfoWithTheirTextsAndImages()
        {
            var connect = new GarriNiaConnect();
            var assembly = typeof(GarriNiaConnect).Assembly;
            XDocument ribbon;
            using (Stream xml = assembly.GetManifestResourceStream("GarriNia.RibbonGarriNia.xml"))
            {
                ribbon = XDocument.Load(xml);
            }
            XNamespace ns = ribbon.Root.Name.Namespace;
            Assert.Equal("GarriNiaWordTab", (string)ribbon.Descendants(ns + "tab").Single().Attribute("id"));

            // Every callback the ribbon names is a public method of the add-in.
            foreach (XAttribute callback in ribbon.Descendants().Attributes()
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")))
            {
                Assert.NotNull(typeof(GarriNiaConnect).GetMethod(callback.Value));
            }

            // The visibility callbacks read only the licence state, not the control.
            bool Visible(XElement element) => element.Attribute("getVisible") is not XAttribute getVisible
                || (bool)typeof(GarriNiaConnect).GetMethod(getVisible.Value).Invoke(connect, new object[] { null });

            var visibleButtons = ribbon.Descendants(ns + "group").Where(Visible)
                .SelectMany(g => g.Elements(ns + "button")).Where(Visible)
                .Select(b => (string)b.Attribute("id")).OrderBy(id => id);
            Assert.Equal(new[] { "BtnAbout", "BtnHelp", "BtnLicense" }, visibleButtons);

            // Labels, tips and images under the names GetLabel, GetScreentip, GetSupertip and
            // OnLoadImage look up.
            var images = new ResourceManager("GarriNia.UI.ResourceImages", assembly);
            foreach (XElement element in ribbon.Descendants(ns + "group").Concat(ribbon.Descendants(ns + "button")))
            {
                string id = (string)element.Attribute("id");
                Assert.NotNull(RibbonTexts.ResourceManager.GetString(id + "_Label"));
                if (element.Name == ns + "button")
                {
                    Assert.NotNull(RibbonTexts.ResourceManager.GetString(id + "_Screentip"));
                    Assert.NotNull(RibbonTexts.ResourceManager.GetString(id + "_Supertip"));
                    Assert.IsType<Bitmap>(images.GetObject((string)element.Attribute("tag")));
                }
            }
            Assert.All(typeof(MessageTexts).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.PropertyType == typeof(string)),
                p => Assert.NotNull(p.GetValue(null)));

            // The help page and the template that OnConnection copies are there too.
            Assert.NotNull(assembly.GetManifestResourceStream("GarriNia.Resources.Help.Help.md"));
            Assert.True(File.Exists(Sample.TemplatePath));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FENDAVIO.Helper.RPC;
using LANLALOR.CDM.Models;
using LANLALOR.CDM.Models.RPC;
using LANLALOR.CDM.ShellExtension;
using Xunit;
using DriveType = LANLALOR.CDM.Models.DriveType;

namespace FENDAVIO.Tests
{
    /// <summary>
    /// The Explorer extension (005) as Explorer joins it, answered by 002's own pipe server. With
    /// MONO_IOMAP=all a drive path "S:\Plans" is the folder "S:/Plans" below the current one.
    /// </summary>
    public class ShellExtensionRpcTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "cdm-ext-" + Guid.NewGuid().ToString("N"));
        string cloudified;

        public ShellExtensionRpcTests()
        {
            new JSONActionHandler().Start();
            // Explorer and the tray program are two processes; here the extension's calls, their
            // reads and 002's replies share one thread pool, which must not make them wait for
            // threads beyond the extension's 1.5 s. The first answer (listener up, code compiled)
            // is waited for, and must come from this process: the pipe is a socket in $TMPDIR,
            // which a second test run at the same time would share.
            ThreadPool.SetMinThreads(Math.Max(8, Environment.ProcessorCount), 8);
            var alive = RpcServerTests.Ask(RequestType.IsAlive, new RequestIsAlive(), 30000).ToObject<ResponseIsAlive>();
            Assert.True(alive.PID == System.Diagnostics.Process.GetCurrentProcess().Id, "another process answers on the pipe: give each test run its own TMPDIR");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory("S:");
            Directory.CreateDirectory("O:");
            MappingDataList.AllMappings.Clear();
        }

        public void Dispose()
        {
            MappingDataList.AllMappings.Clear();
            Directory.Delete(folder, true);
            Directory.Delete("S:", true);
            Directory.Delete("O:", true);
            if (cloudified != null) File.Delete(cloudified);
        }

        static void Map(string letter, DriveType type) => MappingDataList.AllMappings.Add(new MappingDataGeneric
        {
            lanlalorId = Guid.NewGuid(),
            driveLetter = letter,
            driveType = type,
            primaryWebUrl = new Uri("https://contoso.sharepoint.com/sites/finance/shared documents"),
            successfullyMapped = true
        });

        static ToolStripItem[] Entries(params string[] selected)
        {
            var menu = new CloudDriveMapperShell { SelectedItemPaths = selected }.QueryContextMenu();
            return menu.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).ToArray();
        }

        [Fact]
        public void AFolderOnAMappedDriveOpensInSharePoint()
        {
            Map("S", DriveType.ExternalOneDrive);
            Directory.CreateDirectory("S:/Plans");
            File.WriteAllText("S:/plan.docx", "x");

            Assert.Equal("Open folder in SharePoint Online", Assert.Single(Entries(@"S:\Plans")).Text);
        }

        [Fact]
        public void APreviewAsksGraphForTheItemBehindTheDrivesAddress()
        {
            Map("S", DriveType.ExternalOneDrive);
            File.WriteAllText("S:/plan.docx", "x");
            GeneralSettings.HttpMaxRetries = 1;
            GeneralSettings.ConcurrentHttpRequests = 1;
            UserDetails.AzureAccessToken = "graph-token";
            using (var graph = new LocalServer((r, b) => (200, "{\"webUrl\":\"https://contoso.sharepoint.com/:w:/r/plan\"}")))
            {
                AzureEndpoints.GraphEndpoint = graph.Root;
                var preview = Assert.Single(Entries(@"S:\plan.docx"));
                Assert.Equal("Preview file in SharePoint Online", preview.Text);

                Click(preview);
                WaitUntil(() => { lock (graph.Requests) return graph.Requests.Count > 0; });

                // u! + base64url of "https://contoso.sharepoint.com/sites/finance/shared documents/plan.docx"
                string shareId = "u!" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("https://contoso.sharepoint.com/sites/finance/shared documents/plan.docx")).TrimEnd('=').Replace('/', '_').Replace('+', '-');
                Assert.Equal("/v1.0/shares/" + shareId + "/driveItem", Assert.Single(graph.Requests));
            }
        }

        // The extension may end with a message box; the user's part is to close it.
        static void Click(ToolStripItem item)
        {
            var user = new System.Windows.Forms.Timer { Interval = 500 };
            user.Tick += (s, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
            user.Start();
            item.PerformClick();
            user.Stop();
        }

        [Fact]
        public void CloudifyMovesALocalFileOntoTheOneDriveDrive()
        {
            Map("O", DriveType.MyOneDrive);
            string name = "cdm-" + Guid.NewGuid().ToString("N") + ".txt", source = Path.Combine(folder, name);
            File.WriteAllText(source, "data");
            var cloudify = Assert.Single(Entries(source));
            Assert.Equal("Cloudify", cloudify.Text);
            Assert.True(cloudify.Enabled);

            Click(cloudify);

            string target = cloudified = @"O:\" + name;
            WaitUntil(() => File.Exists(target) && !File.Exists(source));
            Assert.Equal("data", File.ReadAllText(target));
            Assert.False(File.Exists(source));
        }

        // 002 moves the item and asks Graph on its own threads.
        static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
        }

        [Fact]
        public void WithoutAOneDriveMappingCloudifyIsDisabled()
        {
            Map("S", DriveType.SharePointStatic);
            var cloudify = Assert.Single(Entries(Path.Combine(folder, "..")));

            Assert.Equal("Cloudify (OneDrive Mapping Required)", cloudify.Text);
            Assert.False(cloudify.Enabled);
        }
    }
}

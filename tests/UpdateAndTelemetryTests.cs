using System;
using System.Collections;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Telemetry, program update, data downloads and the purchase URL: ApiService, UpdaterService and
    /// BrandingSupportService's SeltaTraSupportService composed by MEF, talking to the API stand-in, whose address the ApiSettings
    /// setting gives. The updater program (OptimizerUpdater, WPF) cannot run here: the package is checked as it reads it.
    /// </summary>
    [Collection("ApiServer")]
    public class UpdateAndTelemetryTests
    {
        private const string PurchaseKey = @"SOFTWARE\SeltaTra\SeltaTra";
        private readonly ApiStandIn server;

        public UpdateAndTelemetryTests(ApiStandIn server)
        {
            this.server = server;
        }

        private JObject[] Received(string eventData)
        {
            var log = Path.Combine(server.DataFolder, "telemetry.jsonl");
            return (File.Exists(log) ? File.ReadAllLines(log) : new string[0])
                .Select(JObject.Parse).Where(e => ((string)e["EventData"]).StartsWith(eventData)).ToArray();
        }

        private static string Installed(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        [Fact]
        public void Telemetry_QueuedEventsAreSentAndReceived()
        {
            var container = server.Compose();
            var api = container.GetExportedValue<IApiService>();
            var data = "sent-" + Guid.NewGuid();

            api.EnqueueTelementryEvent(EventType.Scan, EventSubType.ScanCompleted, data + "-enum");
            api.EnqueueTelementryEvent(DateTime.UtcNow, 4, 0x00010000, data + "-raw", EventDataFlags.AppState);

            Assert.True(api.SendTelemetryEventsNowAsync(CancellationToken.None).Result);
            var received = Received(data);
            Assert.Equal(2, received.Length);
            var machineId = container.GetExportedValue<IOperatingEnvironmentService>().GetMachineId();
            Assert.All(received, e => Assert.Equal(machineId, (string)e["MachineId"]));
            var enumEvent = received.Single(e => (string)e["EventData"] == data + "-enum");
            Assert.Equal((uint)EventType.Scan, (uint)enumEvent["EventType"]);
            Assert.Equal((uint)EventSubType.ScanCompleted, (uint)enumEvent["EventSubType"]);
            var rawEvent = received.Single(e => (string)e["EventData"] == data + "-raw");
            Assert.Equal(0x00010000u, (uint)rawEvent["EventSubType"]);
            Assert.Equal((int)EventDataFlags.AppState, (int)rawEvent["EventDataFlags"]);
        }

        [Fact]
        public void Telemetry_UnsentEventsAreKeptOnDiskAndSentOnTheNextStart()
        {
            var data = "kept-" + Guid.NewGuid();
            server.Stop();
            try
            {
                using (var first = server.Compose())
                {
                    var api = first.GetExportedValue<IApiService>();
                    api.EnqueueTelementryEvent(EventType.App, EventSubType.Exception, data);
                    Assert.False(api.SendTelemetryEventsNowAsync(CancellationToken.None).Result);
                }
            }
            finally
            {
                server.Start();
            }
            Assert.Contains(Directory.EnumerateFiles(server.LocalAppData, "*", SearchOption.AllDirectories),
                f => f.EndsWith("eventlog.bin"));
            Assert.Empty(Received(data));

            var second = server.Compose().GetExportedValue<IApiService>();

            Assert.True(second.SendTelemetryEventsNowAsync(CancellationToken.None).Result);
            Assert.Single(Received(data));
        }

        [Fact]
        public void Update_FoundWhenAFileDiffers_NotFoundWhenNoneDoes()
        {
            var update = server.EmptyFolder("update");
            File.Copy(Installed("Newtonsoft.Json.dll"), Path.Combine(update, "newtonsoft.json.dll"));
            var updater = server.Compose("FileSystemService", "LicensingService", "UpdaterService").GetExportedValue<IUpdaterService>();

            Assert.False(updater.ProgramUpdatesAreAvailibleAsync(CancellationToken.None).Result);

            File.WriteAllText(Path.Combine(update, "log4net.dll"), "a newer log4net");

            Assert.True(updater.ProgramUpdatesAreAvailibleAsync(CancellationToken.None).Result);
        }

        [Fact]
        public void Update_PackageIsDownloadedWithTheManifestAndFilesTheUpdaterReads()
        {
            var update = server.EmptyFolder("update");
            File.Copy(Installed("Newtonsoft.Json.dll"), Path.Combine(update, "Newtonsoft.Json.dll"));
            var core = Encoding.UTF8.GetBytes("a newer log4net");
            File.WriteAllBytes(Path.Combine(update, "log4net.dll"), core);
            var module = Encoding.UTF8.GetBytes("a new module");
            Directory.CreateDirectory(Path.Combine(update, "Modules", "Extra"));
            File.WriteAllBytes(Path.Combine(update, "Modules", "Extra", "Extra.Module.dll"), module);
            var updater = server.Compose("FileSystemService", "LicensingService", "UpdaterService").GetExportedValue<IUpdaterService>();

            var package = updater.DownloadUpdatePackage(CancellationToken.None).Result;

            Assert.NotNull(package);
            // Read as the updater's MainWindow.ApplyPatch reads it.
            using (var zip = ZipFile.Read(package))
            {
                var manifest = JsonConvert.DeserializeObject<AppManifest>(
                    Encoding.UTF8.GetString(Extract(zip.Entries.Single(x => x.FileName == "manifest.json"))));

                Assert.Equal(new[] { "log4net.dll" }, manifest.CoreFiles.Keys);
                Assert.Equal(new[] { "extra/extra.module.dll" }, manifest.ModuleFiles.Keys);
                Assert.Equal(core, Extract(zip.Entries.Single(x => x.FileName == "log4net.dll")));
                Assert.Equal(module, Extract(zip.Entries.Single(x => x.FileName == "Modules/" + "extra/extra.module.dll")));
                Assert.Equal(Sha256(core), manifest.CoreFiles["log4net.dll"].Sha256Hash);
                Assert.Equal(Sha256(module), manifest.ModuleFiles["extra/extra.module.dll"].Sha256Hash);
            }
        }

        [Fact]
        public void Update_HandOverFailsWhenTheUpdaterCopyCannotBeReplaced()
        {
            // A write-protected copy from an earlier update (root ignores file modes, not the immutable flag).
            var copy = Installed("_SeltaTraUpdater.exe");
            File.WriteAllText(copy, "an earlier copy");
            System.Diagnostics.Process.Start("chattr", $"+i \"{copy}\"").WaitForExit();
            try
            {
                var updater = server.Compose("FileSystemService", "LicensingService", "UpdaterService").GetExportedValue<IUpdaterService>();
                Assert.False(updater.ApplyDownloadedPackageUpdate("update.zip"));
            }
            finally
            {
                System.Diagnostics.Process.Start("chattr", $"-i \"{copy}\"").WaitForExit();
                File.Delete(copy);
            }
        }

        [Fact]
        public void PurchaseUrl_WithoutAnAffiliate_IsTheDefaultAndIsSaved()
        {
            Registry.LocalMachine.DeleteSubKeyTree(PurchaseKey, false);

            var branding = server.Compose("LicensingService", "BrandingSupportService").GetExportedValue<IBrandingSupportService>();

            Assert.Equal("https://safecart.com/seltatra/:prod-1pc", branding.PurchaseUrl);
            using (var key = Registry.LocalMachine.OpenSubKey(PurchaseKey))
            {
                Assert.Equal(branding.PurchaseUrl, key?.GetValue("PurchaseUrl"));
            }
        }

        [Fact]
        public void PurchaseUrl_ForAnAffiliate_ComesFromTheServerAndIsSaved()
        {
            Registry.LocalMachine.DeleteSubKeyTree(PurchaseKey, false);
            File.WriteAllText(Path.Combine(server.DataFolder, "affiliates.json"),
                "{\"aff-42\":{\"PurchaseUrl\":\"https://shop.example/buy?aff=42\"}}");
            var container = server.Compose("BrandingSupportService");
            container.ComposeExportedValue<ILicensingService>(new NoLicenceWithAffiliate("aff-42"));

            var branding = container.GetExportedValue<IBrandingSupportService>();

            Assert.Equal("https://shop.example/buy?aff=42", branding.PurchaseUrl);
            using (var key = Registry.LocalMachine.OpenSubKey(PurchaseKey))
            {
                Assert.Equal(branding.PurchaseUrl, key?.GetValue("PurchaseUrl"));
            }
        }

        private static byte[] Extract(ZipEntry entry)
        {
            var stream = new MemoryStream();
            entry.Extract(stream);
            return stream.ToArray();
        }

        internal static string Sha256(byte[] data)
        {
            return BitConverter.ToString(Hasher.Sha256(data)).Replace("-", string.Empty);
        }

        /// <summary>
        /// The licence stand-in never holds a licence, so its user data never names an affiliate; this one names one
        /// and is still not licensed.
        /// </summary>
        private sealed class NoLicenceWithAffiliate : ILicensingService
        {
            private readonly string affiliateId;

            public NoLicenceWithAffiliate(string affiliateId)
            {
                this.affiliateId = affiliateId;
            }

            public bool IsLicensed => false;
            public bool IsEvaluation => false;
            public DateTime Expiry => DateTime.MinValue;
            public string ProfileName => string.Empty;
            public Hashtable UserDataValues => new Hashtable { ["affiliateId"] = affiliateId };

            public bool HasFeature(int feature)
            {
                return false;
            }

            public bool Activate(string licenseKey, out bool licenseUsedOnAnotherMachine)
            {
                licenseUsedOnAnotherMachine = false;
                return false;
            }
        }
    }
}

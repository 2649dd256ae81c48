using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using ObriNo.Business;
using ObriNo.Business.Models.Settings;
using ObriNo.Business.Models.Tables;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using Xunit;

namespace Tests
{
    /// <summary>The basic services (storage, logging, file system, OS information, processes, scanner, settings) composed by MEF as the program does.</summary>
    public class ServicesTests
    {
        private readonly System.ComponentModel.Composition.Hosting.CompositionContainer container = Parts.Compose(
            "LoggingService", "SettingsService", "ScannerService", "FileSystemService", "ProcessService",
            "OperatingSystemInformationService", "DataStorageService");

        private T Get<T>() => container.GetExportedValue<T>();

        [Fact]
        public void SettingsAreDefaultsUntilSavedThenReadBack()
        {
            var settings = Get<ISettingsService>();
            var defaults = settings.GetSettingsForType<SnackbarMessageSettings>();
            Assert.Equal(JsonOf(settings.GetDefaultSettingsForType<SnackbarMessageSettings>()), JsonOf(defaults));

            var saved = settings.GetSettingsForType<ObriNoSettings>();
            saved.AutomaticUpdateEnabled = true;
            saved.DataCollectionEnabled = false;
            Assert.True(settings.SaveSettingsForType(saved));

            var read = Get<ISettingsService>().GetSettingsForType<ObriNoSettings>();
            Assert.True(read.AutomaticUpdateEnabled);
            Assert.False(read.DataCollectionEnabled);
        }

        [Fact]
        public void LoggerWritesThroughLog4NetIntoTheLogFileIncludingPlainDebugMessages()
        {
            var logging = Get<ILoggingService>();
            var logFile = logging.GetOutputSinks().Single();
            Assert.False(string.IsNullOrEmpty(logFile));

            var logger = logging.CreateLogger<ServicesTests>();
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            var level = root.Level;
            root.Level = Level.Debug;
            try
            {
                logger.Info("info {0}", "formatted");
                logger.Debug("debug without arguments");
            }
            finally
            {
                root.Level = level;
            }

            var text = ReadShared(logFile);
            Assert.Contains("info formatted", text);
            Assert.Contains("debug without arguments", text);
        }

        /// <summary>A shell under its own name in its own folder, running until the service sees it; onTerm is
        /// what it does on the polite close (Mono's CloseMainWindow sends SIGTERM).</summary>
        private Process Shell(string onTerm, out string name, out string folder)
        {
            name = "sleeper" + new Random().Next(100000, 999999);
            folder = Parts.TempFolder();
            var program = Path.Combine(folder, name);
            File.Copy("/bin/sh", program);
            Process.Start("chmod", "+x " + program).WaitForExit();
            var script = $"-c \"trap '{onTerm}' TERM; while true; do sleep 1; done\"";
            var shell = Process.Start(new ProcessStartInfo(program, script) { UseShellExecute = false, WorkingDirectory = folder });
            for (var i = 0; i < 50 && !Get<IProcessService>().ProcessExists(name); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return shell;
        }

        [Fact]
        public void ProcessIsFoundAndClosed()
        {
            var processes = Get<IProcessService>();
            // Like a program without a window, the shell ignores the polite close, so the service has to kill it.
            using (var sleeper = Shell("", out var name, out _))
            {
                Assert.True(processes.ProcessExists(name));
                Assert.True(processes.CloseProcess(name));
                Assert.True(sleeper.WaitForExit(5000));
                Assert.False(processes.ProcessExists(name));
                Assert.False(processes.CloseProcess(name));
            }
        }

        [Fact]
        public void ProcessIsGivenTimeToCloseWhenAsked()
        {
            // Like a program that saves its work when asked to close.
            using (Shell("sleep 1; touch saved; exit 0", out var name, out var folder))
            {
                Assert.True(Get<IProcessService>().CloseProcess(name));
                Assert.True(File.Exists(Path.Combine(folder, "saved")));
            }
        }

        [Fact]
        public void ScannerPublishesTheTotalAndStartsEveryNewScanEmptyWithFreshSettings()
        {
            var scanner = Get<IScannerService>();
            var published = new List<int>();
            Action<int> onCount = published.Add;
            Get<IEventAggregator>().GetEvent<ObjectFoundCountIncrementEvent>().Subscribe(onCount);

            scanner.TotalIssuesFound = 3;
            scanner.SpeedBoosterScanResults.Add(new ObriNo.Business.Models.TempFileScanResult());
            var settings = Get<ISettingsService>();
            var changed = settings.GetSettingsForType<PrivacyProtectorSettings>();
            changed.IsEnabled = !changed.IsEnabled;
            settings.SaveSettingsForType(changed);

            Get<IEventAggregator>().GetEvent<StartNewScanEvent>().Publish(true);

            Assert.Equal(new[] { 3 }, published);
            Assert.Equal(0, scanner.TotalIssuesFound);
            Assert.Empty(scanner.SpeedBoosterScanResults);
            Assert.Equal(changed.IsEnabled, ((PrivacyProtectorSettings)scanner.PrivacyProtectorSettings).IsEnabled);
        }

        [Fact]
        public void MachineIdIsStableAcrossCallsAndInstances()
        {
            var id = Get<IOperatingEnvironmentService>().GetMachineId();
            Assert.Matches("^[0-9A-F]{64}$", id);
            Assert.Equal(id, Get<IOperatingEnvironmentService>().GetMachineId());
            Assert.Equal(id, Parts.Compose("LoggingService", "OperatingSystemInformationService")
                .GetExportedValue<IOperatingEnvironmentService>().GetMachineId());
        }

        [Fact]
        public void FilesAreWalkedRecursivelyHashedAndDeleted()
        {
            var files = Get<IFileSystemService>();
            var root = Parts.TempFolder();
            var nested = Directory.CreateDirectory(Path.Combine(root, "a", "b")).FullName;
            var top = Path.Combine(root, "top.txt");
            var deep = Path.Combine(nested, "deep.log");
            File.WriteAllText(top, "abc");
            File.WriteAllText(deep, "x");

            Assert.Equal(new[] { deep, top }.OrderBy(p => p), files.GetFilesRecursive(root, null).OrderBy(p => p));
            Assert.Equal(new[] { deep }, files.GetFilesRecursive(root, p => p.EndsWith(".log")));
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", files.GetSha256HashAsString(top));

            Assert.True(files.DeleteFile(top));
            Assert.False(File.Exists(top));
            Assert.Equal(new[] { deep }, files.GetFilesRecursive(root, null));
        }

        [Fact]
        public void WhitelistEntriesAreStoredInSqliteAndReadBackBySection()
        {
            var storage = Get<ILocalDataStorageService>();
            var section = "tests-" + Guid.NewGuid().ToString("N");
            Assert.True(storage.Insert(new Whitelist { Section = section, Value = "example.com", Enabled = true }));
            Assert.True(storage.Insert(new Whitelist { Section = section, Value = "example.org", Enabled = false }));

            var again = Parts.Compose("LoggingService", "DataStorageService").GetExportedValue<ILocalDataStorageService>();
            // The metadata rows read first name a Value column at another position than the whitelist's.
            Assert.All(again.GetAll<Metadata>(), m => Assert.NotEmpty(m.Value));
            var found = again.FindMatchingEntities<Whitelist>(w => w.Section == section).ToList();
            Assert.Equal(new[] { "example.com:True", "example.org:False" },
                found.Select(w => w.Value + ":" + w.Enabled).OrderBy(s => s));
            Assert.Contains(again.GetAll<Whitelist>(), w => w.Section == section && w.Value == "example.org");
        }

        [Fact]
        public void CommandLineSwitchesAreParsedIntoOptimizerAppArguments()
        {
            var parsed = ApplicationArguments.Parse<OptimizerAppArguments>(new[]
                { Environment.GetCommandLineArgs()[0], "-SkipKillingBrowsers", "optimizer://activate/KEY", "/purgesettings=true", "/PurgeLicense=false", "/Unknown" });

            Assert.True(parsed.SkipKillingBrowsers);
            Assert.True(parsed.PurgeSettings);
            Assert.False(parsed.PurgeLicense);
            Assert.False(parsed.PurgeUserdata);
            Assert.Equal("optimizer://activate/KEY", parsed.UrlParameter);
            Assert.Null(ApplicationArguments.Parse<OptimizerAppArguments>(new string[0]).UrlParameter);
        }

        private static string JsonOf(object o) => Newtonsoft.Json.JsonConvert.SerializeObject(o);

        private static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

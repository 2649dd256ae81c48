using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ObriNo.Business.Models;
using ObriNo.Business.Models.Settings;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using Xunit;

namespace Tests
{
    /// <summary>
    /// System cleanup: the temp files and disk check services (DiskOptimizerService), the SpeedBooster scan that starts the scan chain
    /// and its clean on "remove all" (SpeedBoosterModule; its scanner and view models load under Mono, its views are WPF), the
    /// shutdown settings (ShutdownOptimizationService) and the recycle bin (RecycleBinService), composed by MEF. chkdsk.exe and fsutil.exe are the
    /// stand-ins in stubs/WinTools, found through %SystemRoot% as on Windows; the system drive is "/".
    /// </summary>
    public class SystemCleanupTests
    {
        private readonly CompositionContainer container = Parts.Compose(
            "LoggingService", "SettingsService", "ScannerService", "FileSystemService", "ProcessService",
            "OperatingSystemInformationService", "DiskOptimizerService", "ShutdownOptimizationService", "RecycleBinService",
            "LicensingService", "ApiService");

        public SystemCleanupTests()
        {
            var bin = Path.GetDirectoryName(typeof(SystemCleanupTests).Assembly.Location);
            Environment.SetEnvironmentVariable("SystemRoot", Path.GetFullPath(Path.Combine(bin, "..", "stubs", "WinTools")));
            Environment.SetEnvironmentVariable("SYSTEMDRIVE", "/");
        }

        private T Get<T>() => container.GetExportedValue<T>();

        /// <summary>A file in folder whose last access lies the given minutes back.</summary>
        private static string TempFile(string folder, string name, int size, int minutesAgo)
        {
            var path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            File.SetLastAccessTime(path, DateTime.Now.AddMinutes(-minutesAgo));
            return path;
        }

        /// <summary>The temp files service searching only the given folder (its search paths are a public list).</summary>
        private ITempFilesCleanerService TempFilesIn(string folder)
        {
            var service = Get<ITempFilesCleanerService>();
            service.DirectorySearchPaths.Clear();
            service.DirectorySearchPaths.Add(folder);
            return service;
        }

        [Fact]
        public void TempFilesUnusedForFiveMinutesAreFoundAndCleanedWithTheBytesFreedCounted()
        {
            var folder = Parts.TempFolder();
            var old = TempFile(folder, "old.tmp", 100, 10);
            var nested = TempFile(folder, Path.Combine("sub", "nested.tmp"), 50, 60);
            var fresh = TempFile(folder, "fresh.tmp", 30, 0);
            var service = TempFilesIn(folder);

            var found = service.FindTempFiles(null, CancellationToken.None, true).Result;
            Assert.Equal(new Dictionary<string, long> { { old, 100 }, { nested, 50 } }, found.Files);

            var offered = new List<string>();
            var removed = service.CleanTempFiles(found, (file, size) => { offered.Add(file); return true; }, CancellationToken.None).Result;
            Assert.Equal(150, removed.BytesFreed);
            Assert.Empty(removed.FilesNotRemoved);
            Assert.Equal(new[] { old, nested }.OrderBy(f => f), offered.OrderBy(f => f));
            Assert.False(File.Exists(old));
            Assert.False(File.Exists(nested));
            Assert.True(File.Exists(fresh));
        }

        [Fact]
        public void CleanTempFilesRemovesOnlyTheFilesTheCallbackAccepts()
        {
            var folder = Parts.TempFolder();
            var keep = TempFile(folder, "keep.tmp", 10, 10);
            var drop = TempFile(folder, "drop.tmp", 20, 10);
            var service = TempFilesIn(folder);

            var found = service.FindTempFiles(null, CancellationToken.None, true).Result;
            var removed = service.CleanTempFiles(found, (file, size) => file == drop, CancellationToken.None).Result;

            Assert.Equal(20, removed.BytesFreed);
            Assert.True(File.Exists(keep));
            Assert.False(File.Exists(drop));
        }

        [Fact]
        public void ReadOnlyTempFilesAreSkippedWhenTheSavedSettingsSaySo()
        {
            var settings = Get<ISettingsService>();
            settings.SaveSettingsForType(new TempCleanerSettings { SkipReadOnlyFiles = true });
            try
            {
                var folder = Parts.TempFolder();
                var writable = TempFile(folder, "writable.tmp", 10, 10);
                var readOnly = TempFile(folder, "readonly.tmp", 10, 10);
                File.SetAttributes(readOnly, FileAttributes.ReadOnly);

                var found = TempFilesIn(folder).FindTempFiles(null, CancellationToken.None, true).Result;

                Assert.Equal(new[] { writable }, found.Files.Keys);
            }
            finally
            {
                settings.SaveSettingsForType(settings.GetDefaultSettingsForType<TempCleanerSettings>());
            }
        }

        [Fact]
        public void TempFilesAreStillFoundWhenASearchFolderCannotBeListed()
        {
            var folder = Parts.TempFolder();
            var old = TempFile(folder, "old.tmp", 10, 10);
            var service = TempFilesIn(folder);
            // Tests run as root, whom no folder denies: a search folder removed since the start cannot be listed either.
            service.DirectorySearchPaths.Insert(0, Path.Combine(folder, "removed"));

            Assert.Equal(new[] { old }, service.FindTempFiles(null, CancellationToken.None, true).Result.Files.Keys);
        }

        [Fact]
        public void DiskCheckReportsTheDriveStateFromChkdsksExitCode()
        {
            var disks = Get<IDiskDiagnosticsService>();

            var system = (DiskDiagnosticResult)disks.ScanDisk("/", false, CancellationToken.None).Result;
            Assert.Equal(DiskStatus.NoAbnormalities, system.DiskStatus);
            Assert.Equal("/", system.Drive);
            Assert.Contains("no problems were found", system.Output);

            var missing = (DiskDiagnosticResult)disks.ScanDisk("/no/such/drive", false, CancellationToken.None).Result;
            Assert.Equal(DiskStatus.Error, missing.DiskStatus);
        }

        [Fact]
        public void MarkAsDirtyReportsWhetherFsutilMarkedTheDrive()
        {
            var disks = Get<IDiskDiagnosticsService>();
            var drive = Parts.TempFolder();

            Assert.True(disks.MarkAsDirtyAsync(drive, null, CancellationToken.None).Result);
            Assert.False(disks.MarkAsDirtyAsync("/no/such/drive", null, CancellationToken.None).Result);

            var state = Environment.GetEnvironmentVariable("XDG_STATE_HOME");
            var marks = Path.Combine(string.IsNullOrEmpty(state) ? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local", "state") : state, "fsutil", "dirty");
            Assert.Contains(drive, File.ReadAllLines(marks));
        }

        /// <summary>
        /// Creates the SpeedBooster scanner with the parts it imports. Its assembly (WPF, not referenced here) has
        /// views that Mono cannot load, so MEF reads the scanner's type alone.
        /// </summary>
        private object CreateScanner()
        {
            var scanner = Type.GetType("SpeedBoosterModule.Services.SpeedBoosterScanner, SpeedBoosterModule", true);
            return new CompositionContainer(new TypeCatalog(scanner), container).GetExports(scanner, null, null).Single().Value;
        }

        [Fact]
        public void StartScanRunsTheSpeedBoosterScanWhichPublishesItsResultsAndCompletes()
        {
            var folder = Parts.TempFolder();
            var old = TempFile(folder, "old.tmp", 100, 10);
            TempFile(folder, "fresh.tmp", 10, 0);
            TempFilesIn(folder);
            var events = Get<IEventAggregator>();
            var scannerService = Get<IScannerService>();
            var started = new List<IScanDetails>();
            var completed = new List<KeyValuePair<string, bool>>();
            var done = new ManualResetEventSlim();
            events.GetEvent<ScanStartedEvent>().Subscribe(started.Add, true);
            events.GetEvent<ScanCompletedEvent>().Subscribe(c => { completed.Add(c); done.Set(); }, true);
            var scanner = CreateScanner();

            // The payload says whether browser scans may run; the SpeedBooster scan passes it on to the next one.
            events.GetEvent<StartScanEvent>().Publish(false);

            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(new[] { new KeyValuePair<string, bool>("SpeedBoosterModule", false) }, completed);
            Assert.Equal(ScanStatus.Running, started.Single().ScanStatus);
            var results = scannerService.SpeedBoosterScanResults;
            var tempFile = results.OfType<TempFileScanResult>().Single();
            Assert.Equal(old, tempFile.Path);
            Assert.Equal("old.tmp", tempFile.FileName);
            Assert.Equal(100, tempFile.FileSize);
            Assert.True(tempFile.IsSelected);
            Assert.Equal(DiskStatus.NoAbnormalities, results.OfType<DiskDiagnosticResult>().Single().DiskStatus);
            Assert.Equal(1, scannerService.TotalIssuesFound);
            Assert.Equal(new[] { old }, scannerService.TempFilesSearchResult.Files.Keys);
            GC.KeepAlive(scanner);
        }

        [Fact]
        public async Task RemoveAllWithoutALicenceCleansNothingAndReportsTheSpeedBoosterRemovalCompleted()
        {
            var folder = Parts.TempFolder();
            var old = TempFile(folder, "old.tmp", 100, 10);
            TempFilesIn(folder);
            var events = Get<IEventAggregator>();
            var scanned = new ManualResetEventSlim();
            var removed = new TaskCompletionSource<string>();
            events.GetEvent<ScanCompletedEvent>().Subscribe(c => scanned.Set(), true);
            events.GetEvent<RemovalCompletedEvent>().Subscribe(module => removed.TrySetResult(module), true);
            var scanner = CreateScanner();
            // The module's own view model that the card imports is given.
            var card = Parts.ViewModel(container, "SpeedBoosterModule.ViewModels.SpeedBoosterCardViewModel, SpeedBoosterModule",
                Parts.ViewModel(container, "SpeedBoosterModule.ViewModels.Results.FileSystem.SpeedBoosterFileSystemResultsViewModel, SpeedBoosterModule"));
            events.GetEvent<StartScanEvent>().Publish(true);
            Assert.True(scanned.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(Get<IScannerService>().SpeedBoosterScanResults.OfType<TempFileScanResult>().Single().IsSelected);

            // The licence stand-in refuses every licence: the clean is skipped, and the module still reports done.
            events.GetEvent<RemoveAllEvent>().Publish();

            Assert.Same(removed.Task, await Task.WhenAny(removed.Task, Task.Delay(TimeSpan.FromSeconds(60))));
            Assert.Equal("SpeedBoosterModule", removed.Task.Result);
            Assert.True(File.Exists(old));
            GC.KeepAlive(scanner);
            GC.KeepAlive(card);
        }

        [Fact]
        public void DisabledSpeedBoosterScanCompletesWithoutScanning()
        {
            var settings = Get<ISettingsService>();
            settings.SaveSettingsForType(new SystemOptimizerSettings { IsEnabled = false, TempFileScanEnabled = true, FileSystemScanEnabled = true });
            try
            {
                var folder = Parts.TempFolder();
                TempFile(folder, "old.tmp", 100, 10);
                TempFilesIn(folder);
                var events = Get<IEventAggregator>();
                var scannerService = Get<IScannerService>();
                events.GetEvent<StartNewScanEvent>().Publish(true);
                var started = new List<IScanDetails>();
                var done = new ManualResetEventSlim();
                events.GetEvent<ScanStartedEvent>().Subscribe(started.Add, true);
                events.GetEvent<ScanCompletedEvent>().Subscribe(c => done.Set(), true);
                var scanner = CreateScanner();

                events.GetEvent<StartScanEvent>().Publish(true);

                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(ScanStatus.Disabled, started.Single().ScanStatus);
                Assert.Empty(scannerService.SpeedBoosterScanResults);
                GC.KeepAlive(scanner);
            }
            finally
            {
                settings.SaveSettingsForType(settings.GetDefaultSettingsForType<SystemOptimizerSettings>());
            }
        }

        [Fact]
        public void TempFilesTotalSpaceFollowsTheSelection()
        {
            Get<IScannerService>().SpeedBoosterScanResults = new List<IScanResult>
            {
                new TempFileScanResult { FileName = "a.tmp", Path = "/a.tmp", FileSize = 3 * 1048576, IsSelected = true },
                new TempFileScanResult { FileName = "b.tmp", Path = "/b.tmp", FileSize = 1048576, IsSelected = true },
            };
            var viewModel = (ViewModelBase)Parts.ViewModel(container, "SpeedBoosterModule.ViewModels.Results.TempFiles.SpeedBoosterTempFilesResultsViewModel, SpeedBoosterModule");
            var type = viewModel.GetType();
            viewModel.OnNavigatedTo(null);
            Assert.StartsWith("Total Space Used: 4.00 MB", (string)type.GetProperty("TotalSpaceUsedString").GetValue(viewModel));

            // The list's check box clears the larger file's selection, then the view reports one item fewer and the change.
            var larger = ((System.Collections.IList)type.GetProperty("ScanResults").GetValue(viewModel))[0];
            larger.GetType().GetProperty("IsSelected").SetValue(larger, false);
            Get<IEventAggregator>().GetEvent<DecrementCountEvent>().Publish("tempfiles");
            Get<IEventAggregator>().GetEvent<UpdateResultsEvent>().Publish();

            Assert.StartsWith("Total Space Used: 1.00 MB", (string)type.GetProperty("TotalSpaceUsedString").GetValue(viewModel));
        }

        [Fact]
        public void ShutdownSettingsAreReadAtEachScanAndOptimized()
        {
            foreach (var root in new[] { Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"), Registry.Users.CreateSubKey(@".Default\Control Panel\Desktop") })
            {
                using (root)
                {
                    root.SetValue("AutoEndTasks", "0");
                    root.SetValue("WaitToKillAppTimeout", "20000");
                    root.SetValue("HungAppTimeout", "5000");
                }
            }

            using (var key = Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\Session Manager\Memory Management"))
            {
                key.SetValue("ClearPageFileAtShutdown", 1);
            }

            using (var key = Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control"))
            {
                key.SetValue("WaitToKillServiceTimeout", "5000");
            }

            var shutdown = Get<IShutdownOptimizationService>();
            var startScan = Get<IEventAggregator>().GetEvent<StartScanEvent>();

            startScan.Publish(true);
            Assert.Equal(8, shutdown.Results.Count);
            Assert.Equal("20000", shutdown.Results.OfType<RegistryScanResult>().First(r => r.Value == "WaitToKillAppTimeout").Data);
            Assert.False(shutdown.IsOptimized);

            Assert.True(shutdown.OptimizeShutdown());
            using (var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
            {
                Assert.Equal("1500", key.GetValue("WaitToKillAppTimeout"));
                Assert.Equal("1", key.GetValue("AutoEndTasks"));
            }

            // The next scan reads the values anew, in place of the last scan's.
            startScan.Publish(true);
            Assert.Equal(8, shutdown.Results.Count);
            Assert.True(shutdown.IsOptimized);
        }

        [Fact]
        public void RegistryKeyResultIsRecordedForAKeyUnderItsHiveAndForTheHive()
        {
            using (var key = Registry.CurrentUser.CreateSubKey("Software"))
            {
                var result = new RegistryKeyScanResult(key);
                Assert.Equal(new[] { "CurrentUser", "Software", "Software", "" },
                    new[] { result.Hive.ToString(), result.Key, result.Name, result.Parent }, StringComparer.OrdinalIgnoreCase);
            }
            var hive = new RegistryKeyScanResult(Registry.CurrentUser);
            Assert.Equal(new[] { "CurrentUser", "" }, new[] { hive.Hive.ToString(), hive.Key });
        }

        [Fact]
        public void RecycleBinIsCountedAndEmptied()
        {
            var data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            var trash = Path.Combine(string.IsNullOrEmpty(data) ? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local", "share") : data, "Trash");
            Directory.CreateDirectory(Path.Combine(trash, "files", "folder"));
            Directory.CreateDirectory(Path.Combine(trash, "info"));
            File.WriteAllBytes(Path.Combine(trash, "files", "a.txt"), new byte[10]);
            File.WriteAllBytes(Path.Combine(trash, "files", "folder", "b.txt"), new byte[5]);
            File.WriteAllText(Path.Combine(trash, "info", "a.txt.trashinfo"), "[Trash Info]\nPath=/tmp/a.txt\n");
            var recycleBin = Get<IRecycleBinService>();

            var before = recycleBin.GetFilesInRecycleBinAsync(new[] { "/" }).Result.Single();
            Assert.Equal(2, before.NumberOfItems);
            Assert.Equal(15, before.SizeOfObjects);

            Assert.True(recycleBin.DeleteFilesInRecycleBinAsync(new[] { "/" }).Result);
            var after = recycleBin.GetFilesInRecycleBinAsync(new[] { "/" }).Result.Single();
            Assert.Equal(0, after.NumberOfItems);
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(trash, "info")));
        }
    }
}

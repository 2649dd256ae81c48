using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading.Tasks;
using ObriNo.Business.Models;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The adware cleanup module (ToolbarScannerModule). Its assembly is WPF: MEF cannot read it under Mono, and the progress card that
    /// runs the scan holds WPF brushes, so it cannot be created here. The results card that cleans on "remove all"
    /// has no WPF member: it is created with the parts it imports (its view left out). The clean is gated by the licence,
    /// which the licence stand-in always refuses, so here "remove all" must leave the findings in place.
    /// </summary>
    public class ToolbarScannerModuleTests
    {
        private readonly CompositionContainer container = Parts.Compose("ToolbarScannerService", "FileSystemService",
            "LoggingService", "SettingsService", "ProcessService", "OperatingSystemInformationService", "ApiService",
            "BrowserService", "RegistryService", "ScannerService", "LicensingService");

        private static ScanResult Extension()
        {
            var folder = Parts.TempFolder();
            File.WriteAllText(Path.Combine(folder, "content.js"), "var toolbar = 1;");
            return new ScanResult
            {
                Path = folder, Type = ScanType.Toolbar, RecursiveRepair = true, IsSelected = true,
                ThreatName = "Test.Extension", InternalObject = new ChromeBrowserAddon { Browser = BrowserType.Chrome, Location = folder }
            };
        }

        [Fact]
        public async Task RemoveAll_WithoutALicence_RepairsNothingAndReportsTheRemovalCompleted()
        {
            var events = container.GetExportedValue<IEventAggregator>();
            var selected = Extension();
            container.GetExportedValue<IScannerService>().ToolbarRemoverScanResults.Add(selected);
            var completed = new TaskCompletionSource<string>();
            var decrements = 0;
            events.GetEvent<RemovalCompletedEvent>().Subscribe(module => completed.TrySetResult(module), true);
            events.GetEvent<TotalObjectFoundCountDecrementEvent>().Subscribe(() => decrements++, true);
            var card = Parts.ViewModel(container, "ToolbarScannerModule.ViewModels.ToolbarScannerCardViewModel, ToolbarScannerModule");
            events.GetEvent<ScanCompletedEvent>().Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", true));

            events.GetEvent<RemoveAllEvent>().Publish();

            Assert.Same(completed.Task, await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromSeconds(60))));
            Assert.Equal("ToolbarScannerModule", completed.Task.Result);
            Assert.True(Directory.Exists(selected.Path));
            Assert.Equal(0, decrements);
            GC.KeepAlive(card);
        }
    }
}

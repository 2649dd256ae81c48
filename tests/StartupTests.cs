using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using ObriNo.Infrastructure.Events;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using Prism.Events;
using Prism.Mef.Modularity;
using Prism.Regions;
using Xunit;

namespace Tests
{
    /// <summary>The start: licensing (LicensingService), the registry service module, the modules' dependency graph, the scan screen (ScanProgressModule).</summary>
    public class StartupTests
    {
        [Theory]
        [InlineData("ABCDE-FGHIJ-KLMNO-PQRST")]
        [InlineData("AAEAAQgBvjLE7Q9pWcU1bHn3vzOeAdmq2Hw4gT1N5bXlPZx0Qq8WbRdcSYV3aXNvbg==")]
        public void ActivationIsRefusedForAnyKeyAndNothingIsSavedAsLicensed(string key)
        {
            var container = Parts.Compose("LicensingService", "LoggingService");
            var published = new List<ActivationStatus>();
            container.GetExportedValue<IEventAggregator>().GetEvent<ActivationStatusChangeEvent>().Subscribe(published.Add, true);
            var licensing = container.GetExportedValue<ILicensingService>();

            Assert.False(licensing.Activate(key, out var usedOnAnotherMachine));

            Assert.False(usedOnAnotherMachine);
            Assert.False(licensing.IsLicensed);
            Assert.False(licensing.HasFeature(LicenseFeature.PrivacyProtector));
            Assert.Empty(published);
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            using (var product = hklm.OpenSubKey($@"SOFTWARE\{AssemblyHelpers.GetAssemblyCompanyName()}\{AssemblyHelpers.GetAssemblyProductName()}"))
            {
                Assert.Null(product?.GetValue("LicenseKey"));
            }

            // The next start loads what the first one saved: still no licence.
            Assert.False(Parts.Compose("LicensingService", "LoggingService").GetExportedValue<ILicensingService>().IsLicensed);
        }

        /// <summary>
        /// Reads the module classes of every part assembly in the program folder that Mono can load (WPF views
        /// cannot load here, module classes can) and hands them to the module manager, which refuses a dependency
        /// on a module that no part exports.
        /// </summary>
        [Fact]
        public void EveryModuleDependencyNamesAModuleThatAPartExports()
        {
            var folder = Path.GetDirectoryName(typeof(Parts).Assembly.Location);
            var moduleTypes = Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe"))
                .SelectMany(LoadableTypes)
                .Where(t => t.GetCustomAttributesData().Any(a => a.AttributeType == typeof(ModuleExportAttribute)))
                .ToList();

            var container = new CompositionContainer(new TypeCatalog(moduleTypes), CompositionOptions.DisableSilentRejection);
            var exception = Record.Exception(() => new MefModuleManager(container));

            Assert.Null(exception);
            Assert.Contains(moduleTypes, t => t.Name == "ScanProgressModule");
            Assert.Contains(moduleTypes, t => t.Name == "StartupModule");
        }

        /// <summary>
        /// The scan screen (ScanProgressModule): three scans at 100 fill the bar, and "Scan Again" starts it from nothing.
        /// </summary>
        [Fact]
        public void ScanProgressIsFullWhenTheThreeScansEndAndStartsAfreshOnScanAgain()
        {
            var viewModel = ScanScreenViewModel(out var container);
            var type = viewModel.GetType();
            var events = container.GetExportedValue<IEventAggregator>().GetEvent<ScanProgressChangedEvent>();

            foreach (var module in new[] { "SpeedBoosterModule", "ToolbarScannerModule", "PrivacyProtectorModule" })
            {
                events.Publish(new Dictionary<string, int> { { module, 100 } });
            }

            Assert.Equal(100f, type.GetProperty("ProgressPercent").GetValue(viewModel));
            container.GetExportedValue<IEventAggregator>().GetEvent<StartNewScanEvent>().Publish(true);
            events.Publish(new Dictionary<string, int> { { "SpeedBoosterModule", 30 } });
            Assert.Equal(10f, type.GetProperty("ProgressPercent").GetValue(viewModel));
            GC.KeepAlive(viewModel);
        }

        /// <summary>
        /// The scan screen (ScanProgressModule) shows the results screen once three different scans have completed; a scan that
        /// reports its completion twice counts once.
        /// </summary>
        [Fact]
        public async Task TheResultsScreenIsShownWhenThreeDifferentScansHaveCompleted()
        {
            var viewModel = ScanScreenViewModel(out var container);
            var content = container.GetExportedValue<IRegionManager>().Regions["ContentRegion"];
            var scanScreen = new NamedView("ScanProgressModule.Views.ScanProgressContentView");
            var results = new NamedView("MainModule.Views.ContentMainView");
            content.Add(scanScreen);
            content.Add(results);
            var completed = container.GetExportedValue<IEventAggregator>().GetEvent<ScanCompletedEvent>();

            completed.Publish(new KeyValuePair<string, bool>("SpeedBoosterModule", true));
            completed.Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", false));
            completed.Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", true));
            await Task.Delay(2000);
            Assert.Same(scanScreen, content.ActiveViews.Single());

            completed.Publish(new KeyValuePair<string, bool>("PrivacyProtectorModule", true));
            for (var i = 0; i < 50 && content.ActiveViews.Single() != results; i++)
            {
                await Task.Delay(100);
            }

            Assert.Same(results, content.ActiveViews.Single());
            GC.KeepAlive(viewModel);
        }

        /// <summary>
        /// The scan screen's view model created with the parts it imports: its WPF view left out, the shell's view
        /// model taken from the exe.
        /// </summary>
        private static object ScanScreenViewModel(out CompositionContainer container)
        {
            container = Parts.Compose("LoggingService", "LicensingService", "ApiService", "BrandingSupportService",
                "ScannerService", "ProcessService", "RegistryService", "OperatingSystemInformationService", "SettingsService");
            ((AggregateCatalog)container.Catalog).Catalogs.Add(new TypeCatalog(Type.GetType("Optimizer.ShellViewModel, Optimizer", true)));
            return Parts.ViewModel(container, "ScanProgressModule.ViewModels.ScanProgressContentViewModel, ScanProgressModule");
        }

        /// <summary>A view of the content region, known by its type name as the program's views are.</summary>
        private class NamedView
        {
            private readonly string name;

            public NamedView(string name)
            {
                this.name = name;
            }

            public override string ToString() => name;
        }

        private static IEnumerable<Type> LoadableTypes(string file)
        {
            try
            {
                return Assembly.LoadFrom(file).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch (BadImageFormatException)
            {
                return Enumerable.Empty<Type>();
            }
        }
    }
}

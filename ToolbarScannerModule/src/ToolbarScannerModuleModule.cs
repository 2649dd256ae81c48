using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using ToolbarScannerModule.ViewModels;
using ToolbarScannerModule.ViewModels.Results;
using ToolbarScannerModule.ViewModels.Settings;

namespace ToolbarScannerModule
{
    /// <summary>
    /// Puts the adware cleanup screens into the shell's regions. The progress card's view model is created here, so
    /// it already listens when the speed booster scan completes and the chain goes on to this scan.
    /// </summary>
    [ModuleDependency("LoggingServiceModule")]
    [ModuleDependency("SettingsServiceModule")]
    [ModuleDependency("ScannerServiceModule")]
    [ModuleDependency("ProcessServiceModule")]
    [ModuleDependency("BrowserServiceModule")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ModuleExport(typeof(ToolbarScannerModuleModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class ToolbarScannerModuleModule : IModule
    {
        private readonly IRegionManager regionManager;

        [ImportingConstructor]
        public ToolbarScannerModuleModule(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            regionManager.Regions["ScanProgressInformationRegion"].Add(
                ServiceLocator.Current.GetInstance<IToolbarScannerProgressInformationViewModel>().View);
            regionManager.Regions["SettingsContentRegion"].Add(
                ServiceLocator.Current.GetInstance<IToolbarScannerSettingsContentViewModel>().View);
            regionManager.Regions["ContentRegion"].Add(
                ServiceLocator.Current.GetInstance<IToolbarScannerScanResultsViewModel>().View);
            regionManager.Regions["ContentRegion"].Add(
                ServiceLocator.Current.GetInstance<IToolbarScannerBrowserSelectViewModel>().View);
            regionManager.Regions["ToolbarScannerProgressCardRegion"].Add(
                ServiceLocator.Current.GetInstance<IToolbarScannerProgressCardViewModel>().View);
            regionManager.Regions["ToolbarScannerCardRegion"].Add(
                ServiceLocator.Current.GetInstance<IToolbarScannerCardViewModel>().View);
        }
    }
}

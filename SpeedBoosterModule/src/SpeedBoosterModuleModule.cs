/*
 * The system cleanup module. Importing the scanner creates it, so its StartScanEvent subscription is in place
 * before the first scan; Initialize puts the module's views into the regions of the results screen, the scan
 * screen and the settings screen.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using SpeedBoosterModule.Services;
using SpeedBoosterModule.ViewModels;
using SpeedBoosterModule.ViewModels.Results.FileSystem;
using SpeedBoosterModule.ViewModels.Results.TempFiles;
using SpeedBoosterModule.ViewModels.Settings;

namespace SpeedBoosterModule
{
    [ModuleExport(typeof(SpeedBoosterModuleModule), InitializationMode = InitializationMode.WhenAvailable)]
    [ModuleDependency("ScannerServiceModule")]
    [ModuleDependency("DiskOptimizerServiceModule")]
    public class SpeedBoosterModuleModule : IModule
    {
        private readonly IRegionManager regionManager;

        [ImportingConstructor]
        public SpeedBoosterModuleModule(IRegionManager regionManager, SpeedBoosterScanner scanner)
        {
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            regionManager.Regions["SpeedBoosterCardRegion"].Add(ServiceLocator.Current.GetInstance<ISpeedBoosterCardViewModel>().View);
            regionManager.Regions["SpeedBoosterProgressCardRegion"].Add(ServiceLocator.Current.GetInstance<ISpeedBoosterProgressCardViewModel>().View);
            regionManager.Regions["ScanProgressInformationRegion"].Add(ServiceLocator.Current.GetInstance<ISpeedBoosterProgressInformationViewModel>().View);
            regionManager.Regions["SettingsContentRegion"].Add(ServiceLocator.Current.GetInstance<ISpeedBoosterSettingsContentViewModel>().View);
            regionManager.Regions["ContentRegion"].Add(ServiceLocator.Current.GetInstance<ISpeedBoosterTempFilesResultsViewModel>().View);
            regionManager.Regions["SpeedBoosterFileSystemResultsRegion"].Add(ServiceLocator.Current.GetInstance<ISpeedBoosterFileSystemResultsViewModel>().View);
        }
    }
}

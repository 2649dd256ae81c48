using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using PrivacyProtectorModule.ViewModels;
using PrivacyProtectorModule.ViewModels.Results;
using PrivacyProtectorModule.ViewModels.Settings;

namespace PrivacyProtectorModule
{
    /// <summary>
    /// Puts the browser cleanup screens into their regions: the results into the content region, the progress
    /// information into the scan screen, the settings into the settings screen, and the two cards into their card
    /// regions. Resolving the card view models here creates them before the first scan, whose events they follow.
    /// </summary>
    [ModuleExport(typeof(PrivacyProtectorModuleModule), InitializationMode = InitializationMode.WhenAvailable)]
    [ModuleDependency("ScannerServiceModule")]
    [ModuleDependency("SettingsServiceModule")]
    [ModuleDependency("ProcessServiceModule")]
    [ModuleDependency("BrowserServiceModule")]
    public class PrivacyProtectorModuleModule : IModule
    {
        private readonly IRegionManager regionManager;

        [ImportingConstructor]
        public PrivacyProtectorModuleModule(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            var cardViewModel = ServiceLocator.Current.GetInstance<IPrivacyProtectorCardViewModel>();
            var progressCardViewModel = ServiceLocator.Current.GetInstance<IPrivacyProtectorProgressCardViewModel>();
            var resultsViewModel = ServiceLocator.Current.GetInstance<IPrivacyProtectorScanResultsViewModel>();
            var progressInformationViewModel = ServiceLocator.Current.GetInstance<IPrivacyProtectorProgressInformationViewModel>();
            var settingsContentViewModel = ServiceLocator.Current.GetInstance<IPrivacyProtectorSettingsContentViewModel>();

            regionManager.Regions["ContentRegion"].Add(resultsViewModel.View);
            regionManager.Regions["ScanProgressInformationRegion"].Add(progressInformationViewModel.View);
            regionManager.Regions["SettingsContentRegion"].Add(settingsContentViewModel.View);
            regionManager.Regions["PrivacyProtectorCardRegion"].Add(cardViewModel.View);
            regionManager.Regions["PrivacyProtectorProgressCardRegion"].Add(progressCardViewModel.View);
        }
    }
}

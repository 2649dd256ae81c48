/*
 * Places this module's screens into the shell once Prism has loaded the modules it depends on.
 * Initialize looks up two named regions and resolves four view models from the service locator. It
 * then adds each view model's View to a region: the results and about views go into ContentRegion,
 * and the two settings views go into SettingsContentRegion.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Modularity;
using Prism.Mef.Modularity;
using Prism.Regions;
using Prism;
using System.ComponentModel.Composition;
using MainModule.ViewModels;
using MainModule.ViewModels.Settings;
using MainModule.ViewModels.About;

namespace MainModule
{
    /// <summary>
    /// Prism initializes this module only after every module named in the ModuleDependency
    /// attributes has been initialized.
    /// </summary>
    [ModuleDependency("LicensingServiceModule")]
    [Module(ModuleName = "MainModuleModule")]
    [ModuleExport(typeof(MainModuleModule), InitializationMode = InitializationMode.WhenAvailable)]
    [ModuleDependency("SettingsModule")]
    [ModuleDependency("ScannerServiceModule")]
    [ModuleDependency("OperatingSystemInformationServiceModule")]
    [ModuleDependency("BrandingSupportModule")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ModuleDependency("LoggingServiceModule")]
    public class MainModuleModule : IModule
    {
        /// <summary>
        /// Supplied by MEF through the importing constructor; Initialize reads it but never
        /// replaces it.
        /// </summary>
        private readonly IRegionManager regionManager;

        [ImportingConstructor]
        public MainModuleModule(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            // The Regions indexer throws when no region with that name has been registered, so the
            // shell must have created both regions before this method runs.
            var contentRegion = this.regionManager.Regions["ContentRegion"];
            var settingsContentRegion = this.regionManager.Regions["SettingsContentRegion"];

            var contentViewModel = ServiceLocator.Current.GetInstance<IContentMainViewModel>();
            var settingsContentView = ServiceLocator.Current.GetInstance<IMainModuleSettingsContentViewModel>();
            var restoreSettingsContentView = ServiceLocator.Current.GetInstance<IMainModuleRestoreSettingsViewModel>();
            var aboutView = ServiceLocator.Current.GetInstance<IAboutViewModel>();

            // Each region receives its views in the order they are added here.
            contentRegion.Add(contentViewModel.View);
            contentRegion.Add(aboutView.View);

            settingsContentRegion.Add(settingsContentView.View);
            settingsContentRegion.Add(restoreSettingsContentView.View);
        }
    }
}

/*
 * Registers the scan progress screen with Prism after the process and registry service modules
 * have loaded. Initialize resolves the content view model and adds its view to the ContentRegion,
 * where the view model later switches views.
 */
using Prism.Mef.Modularity;
using Prism.Modularity;
using Prism.Regions;
using ScanProgressModule.ViewModels;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Microsoft.Practices.ServiceLocation;

namespace ScanProgressModule
{
    [ModuleExport(typeof(ScanProgressModule))]
    [ModuleDependency("ProcessServiceModule")]
    [ModuleDependency("RegistryServiceModule")]
    public class ScanProgressModule : IModule
    {
        private readonly IRegionManager regionManager;

        [ImportingConstructor]
        public ScanProgressModule(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            Trace.WriteLine("ScanProgress Initialized.");
            
            var regionHost = regionManager.Regions["ContentRegion"];
            // Resolved from the service locator rather than imported, so the view model and its
            // constructor's event subscriptions exist once this module initializes.
            var scanProgressViewModel = ServiceLocator.Current.GetInstance<IScanProgressContentViewModel>();
            regionHost.Add(scanProgressViewModel.View);
        }
    }
}

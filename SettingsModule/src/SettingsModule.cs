/*
 * Registers the settings screen as a Prism module that MEF exports and loads once its four named
 * dependency modules are loaded. On initialization it first places the settings container view in
 * "ContentRegion", then the general settings view in "SettingsContentRegion". Each region is
 * looked up by name, so that name must already be registered with the region manager when its
 * lookup runs.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Prism.Modularity;
using Prism.Mef.Modularity;
using Prism.Regions;
using SettingsModule.ViewModels;
using SettingsModule.Views;

namespace SettingsModule
{
	/// <summary>
	/// Loading waits until every module named in these attributes has been loaded, so their
	/// services can be resolved from the container.
	/// </summary>
	[ModuleDependency("LoggingServiceModule")]
	[ModuleDependency("OperatingSystemInformationServiceModule")]
	[ModuleDependency("ApiServiceModule")]
    [ModuleDependency("LicensingServiceModule")]
    [PartCreationPolicy(CreationPolicy.Shared)]
	[ModuleExport(typeof(SettingsModule), InitializationMode = InitializationMode.WhenAvailable)]
	public class SettingsModule : IModule
	{
		private readonly IRegionManager regionManager;

		[ImportingConstructor]
		public SettingsModule(IRegionManager regionManager)
		{
			this.regionManager = regionManager;
		}

		public void Initialize()
		{
			// Settings Module
			var settingsContentRegion = regionManager.Regions["ContentRegion"];
			// The view model is resolved from the service locator, and its View is the element
			// added to the region.
			var settingsContentViewModel = ServiceLocator.Current.GetInstance<ISettingsContentViewModel>();
			settingsContentRegion.Add(settingsContentViewModel.View);
			var generalSettingsRegion = regionManager.Regions["SettingsContentRegion"];
			var generalSettingsViewModel = ServiceLocator.Current.GetInstance<IGeneralSettingsViewModel>();
			generalSettingsRegion.Add(generalSettingsViewModel.View);
		}
	}
}

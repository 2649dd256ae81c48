// Stand-in for Prism 6's Prism.Mef.MefBootstrapper (Prism is not served). Run builds the MEF container over the
// catalog that ConfigureAggregateCatalog fills, exports the IEventAggregator and the IRegionManager into it, sets
// ServiceLocator.Current to the container, creates and initialises the shell, then initialises the modules in
// dependency order.
extern alias PrismCore;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using Microsoft.Practices.ServiceLocation;
using PrismCore::Prism.Events;
using PrismCore::Prism.Mef;
using PrismCore::Prism.Mef.Modularity;
using PrismCore::Prism.Regions;

namespace Prism.Mef
{
    public abstract class MefBootstrapper
    {
        protected AggregateCatalog AggregateCatalog { get; set; }

        protected CompositionContainer Container { get; set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            AggregateCatalog = new AggregateCatalog();
            ConfigureAggregateCatalog();
            Container = new CompositionContainer(AggregateCatalog,
                CompositionOptions.DisableSilentRejection | CompositionOptions.IsThreadSafe);

            Container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            Container.ComposeExportedValue<IRegionManager>(new PrismCore::Prism.Regions.RegionManager());
            var moduleManager = new MefModuleManager(Container);

            var locator = new MefServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);

            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }

            moduleManager.Run();
        }

        /// <summary>Adds the catalogs of the program's parts to AggregateCatalog.</summary>
        protected virtual void ConfigureAggregateCatalog()
        {
        }

        /// <summary>Creates the shell (its regions register as its XAML loads).</summary>
        protected abstract DependencyObject CreateShell();

        /// <summary>Makes the shell the application's main window and shows it.</summary>
        protected virtual void InitializeShell()
        {
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Prism.Mef;
using Prism.Regions;

// The parts share one registry, one HOME and one API address per run: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Composes the built parts the way the bootstrapper does: one MEF container over the named part
    /// assemblies, the event aggregator and region manager exported, ServiceLocator set.</summary>
    public static class Parts
    {
        public static CompositionContainer Compose(params string[] assemblyNames)
        {
            var folder = Path.GetDirectoryName(typeof(Parts).Assembly.Location);
            var catalog = new AggregateCatalog(assemblyNames.Select(name =>
                new AssemblyCatalog(Assembly.LoadFrom(Path.Combine(folder, name + ".dll")))));
            var container = new CompositionContainer(catalog,
                CompositionOptions.DisableSilentRejection | CompositionOptions.IsThreadSafe);
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            container.ComposeExportedValue<IRegionManager>(new RegionManager());
            var locator = new MefServiceLocatorAdapter(container);
            ServiceLocator.SetLocatorProvider(() => locator);
            return container;
        }

        /// <summary>
        /// Creates the view model of the assembly-qualified type name with the parts it imports, its WPF view (the first
        /// constructor parameter) left out; imports that one of the given objects fits are given that object.
        /// </summary>
        public static object ViewModel(CompositionContainer container, string typeName, params object[] given)
        {
            var constructor = Type.GetType(typeName, true).GetConstructors().Single();
            return constructor.Invoke(constructor.GetParameters().Select(p => p.Position == 0 ? null
                : given.FirstOrDefault(p.ParameterType.IsInstanceOfType) ?? container.GetExports(p.ParameterType, null, null).Single().Value).ToArray());
        }

        /// <summary>A new empty folder under the system temp folder.</summary>
        public static string TempFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "optimizer-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

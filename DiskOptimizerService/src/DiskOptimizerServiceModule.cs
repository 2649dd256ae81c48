/*
 * Declares a Prism module, exported through MEF, that loads when available after the module named
 * in DependantModuleName. Its initialization only writes a trace line and registers nothing.
 */
using Prism.Mef.Modularity;
using Prism.Modularity;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace DiskOptimizerService
{
    [ModuleExport(typeof(DiskOptimizerServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
    [ModuleDependency(DependantModuleName)]
    public class DiskOptimizerServiceModule : Prism.Modularity.IModule
    {
        const string DependantModuleName = "OperatingSystemInformationServiceModule";

        [ImportingConstructor]
        public DiskOptimizerServiceModule()
        {
        }

        public void Initialize()
        {
            Trace.WriteLine("DiskOptimizer Service Initialized.");
        }
    }
}

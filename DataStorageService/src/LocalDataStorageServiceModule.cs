/*
 * Registers the data storage assembly with Prism through MEF as a module that loads once
 * available, and its initialization only writes a trace line.
 */
using System.Diagnostics;
using System.ComponentModel.Composition;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Mef.Modularity;
using Prism.Modularity;

namespace DataStorageService
{
    [ModuleExport(typeof(LocalDataStorageServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class LocalDataStorageServiceModule : IModule
    {
        [ImportingConstructor]
        public LocalDataStorageServiceModule()
        {
        }

        public void Initialize()
        {
            Trace.WriteLine("LocalDataStorageServiceModule initialized.");
        }

    }
}

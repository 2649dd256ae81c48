/*
 * Declares a Prism MEF module for the recycle bin service that depends on the logging module;
 * initializing it only writes a trace message.
 */
namespace RecycleBinService
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using Prism.Mef.Modularity;
    using Prism.Modularity;

    /// <summary>
    /// OnDemand means Prism does not initialize this module at startup; it runs only when the
    /// module is requested.
    /// </summary>
    [ModuleExport(typeof(RecycleBinServiceModule), InitializationMode = InitializationMode.OnDemand)]
    [ModuleDependency("LoggingServiceModule")]
    public class RecycleBinServiceModule : IModule
    {
        [ImportingConstructor]
        public RecycleBinServiceModule()
        {
        }

        public void Initialize()
        {
            Trace.WriteLine("RecycleBinServiceModule Service Initialized.");
        }
    }
}

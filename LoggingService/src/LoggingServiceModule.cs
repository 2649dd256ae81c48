/*
 * A Prism module that is initialized as soon as it becomes available. Its Initialize only writes
 * one line straight to Trace.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using Prism.Mef.Modularity;
using Prism.Modularity;

namespace LoggingService
{
    [ModuleExport(typeof(LoggingServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class LoggingServiceModule : IModule
    {
        [ImportingConstructor]
        public LoggingServiceModule()
        {

        }

        public void Initialize()
        {
            Trace.WriteLine("Logging Service Init Start.");
        }
    }
}

/*
 * Registers the updater as a shared Prism module loaded through MEF as soon as available, after
 * the logging, licensing, file-system and operating-system-information modules it depends on;
 * initialization only writes a trace line.
 */
using Prism.Mef.Modularity;
using Prism.Modularity;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace UpdaterService
{
    [ModuleExport(typeof(UpdaterServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
    [ModuleDependency("LoggingServiceModule")]
    [ModuleDependency("LicensingServiceModule")]
    [ModuleDependency("FileSystemServiceModule")]
    [ModuleDependency("OperatingSystemInformationServiceModule")]
    
    [PartCreationPolicy( CreationPolicy.Shared )]
    public class UpdaterServiceModule : IModule
    {
        [ImportingConstructor]
        public UpdaterServiceModule()
        {
            // left-blank intentionally
        }

        public void Initialize()
        {
            Trace.WriteLine("Updater Module Initialized.");
        }
    }
}

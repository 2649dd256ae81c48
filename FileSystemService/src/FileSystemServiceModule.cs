/*
 * MEF module that is initialized once available and after LoggingServiceModule, which the
 * service's logger depends on; initialization only writes a trace line.
 */
using System.Diagnostics;
using System.ComponentModel.Composition;
using Prism.Mef.Modularity;
using Prism.Modularity;

namespace FileSystemService
{
    [ModuleExport(typeof (FileSystemServiceModule),
        InitializationMode = InitializationMode.WhenAvailable)]
    [ModuleDependency("LoggingServiceModule")]
    public class FileSystemServiceModule : IModule
    {
        [ImportingConstructor]
        public FileSystemServiceModule()
        {
        }

        public void Initialize()
        {
            Trace.WriteLine("File System Service Initialized.");
        }
    }
}

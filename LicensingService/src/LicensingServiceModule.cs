/*
 * Registers a Prism MEF module that initializes once available, after the logging module, and only
 * writes a trace line; LicensingService is exported separately.
 */
using Prism.Mef.Modularity;
using Prism.Modularity;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace LicensingService
{
  [ModuleExport(typeof(LicensingServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
  [ModuleDependency("LoggingServiceModule")]
  public class LicensingServiceModule : IModule
  {
    [ImportingConstructor]
    public LicensingServiceModule()
    {
    }

    public void Initialize()
    {
      Trace.WriteLine("Licensing Service Initialized.");
    }
  }
}

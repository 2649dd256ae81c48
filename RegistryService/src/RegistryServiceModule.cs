using Prism.Mef.Modularity;
using Prism.Modularity;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace RegistryService
{
  [ModuleExport(typeof(RegistryServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
  public class RegistryServiceModule : IModule
  {
    [ImportingConstructor]
    public RegistryServiceModule()
    {
    }

    public void Initialize()
    {
      Trace.WriteLine("Registry Service Initialized.");
    }
  }
}

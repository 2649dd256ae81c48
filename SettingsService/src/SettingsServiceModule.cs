/*
 * Registers the settings module with Prism through MEF so it is initialized once it is available;
 * initialization only writes a trace message.
 */
namespace SettingsService
{
   using System.Diagnostics;

   using Prism.Modularity;
   using Prism.Mef.Modularity;
   using System.ComponentModel.Composition;

   [ModuleExport(typeof(SettingsServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
   public class SettingsServiceModule : IModule
   {
      [ImportingConstructor]
      public SettingsServiceModule()
      {
      }

      public void Initialize()
      {
         Trace.WriteLine("Settings service initialized.");
      }
   }
}

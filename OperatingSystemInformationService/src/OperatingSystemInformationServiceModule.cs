/*
 * Registers this assembly as a Prism MEF module that loads once available; its Initialize only
 * writes a trace message.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Mef.Modularity;
using Prism.Modularity;

namespace OperatingSystemInformationService
{
    [ModuleExport(typeof (OperatingSystemInformationServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class OperatingSystemInformationServiceModule : IModule
    {
        [ImportingConstructor]
        public OperatingSystemInformationServiceModule()
        {
        }

        /// <summary>
        /// Nothing is set up here; the service exports itself to MEF through its own attribute.
        /// </summary>
        public void Initialize()
        {
            Trace.WriteLine("Operating System Information Intialized.");
        }
    }
}

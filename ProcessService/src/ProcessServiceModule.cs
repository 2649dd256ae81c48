using System.ComponentModel.Composition;
using System.Diagnostics;
using Prism.Mef.Modularity;
using Prism.Modularity;

namespace ProcessService
{
    /// <summary>
    /// Module that hosts the process service.
    /// </summary>
    [ModuleExport(typeof(ProcessServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class ProcessServiceModule : IModule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessServiceModule"/> class.
        /// </summary>
        [ImportingConstructor]
        public ProcessServiceModule()
        {
        }

        /// <summary>
        /// Initializes this module.
        /// </summary>
        public void Initialize()
        {
            Trace.WriteLine("Process Service Initialized.");
        }
    }
}

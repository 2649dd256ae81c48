/*
 * Registers the API service assembly as a shared Prism module that loads when available, after the
 * logging and system-information modules, and only writes a trace line when it is initialized.
 */
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics;
using Prism.Modularity;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Mef.Modularity;

namespace ApiService
{
	[ModuleExport(typeof(ApiServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[ModuleDependency("LoggingServiceModule")]
	[ModuleDependency("OperatingSystemInformationServiceModule")]
	public class ApiServiceModule : IModule
	{
		[ImportingConstructor]
		public ApiServiceModule()
		{
		}


		public void Initialize()
		{
			Trace.WriteLine("ApiServiceModule Service Initialized.");
		}
	}
}

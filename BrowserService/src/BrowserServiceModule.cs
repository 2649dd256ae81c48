/*
 * A Prism module loaded on demand after the logging, settings and file system modules; Initialize
 * only writes a trace line, since the services are registered through their MEF export attributes.
 */
using System.ComponentModel.Composition;
using Optimizer.Infrastructure.Contracts;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Modularity;
using System.Diagnostics;
using Prism.Mef.Modularity;

namespace BrowserService
{
	[ModuleExport(typeof(BrowserServiceModule), InitializationMode = InitializationMode.OnDemand)]
	[ModuleDependency("LoggingServiceModule")]
	[ModuleDependency("SettingsServiceModule")]
	[ModuleDependency("FileSystemServiceModule")]
	public class BrowserServiceModule : IModule
	{
	    [ImportingConstructor]
		public BrowserServiceModule()
		{
		}
		
		public void Initialize()
		{
		    Trace.WriteLine($"{GetType().Name} Service Initialized.");
		}
	}
}

/*
 * Puts the startup screen into the shell and keeps app telemetry flowing while the module is
 * loaded. The constructor sets up three things. It starts a timer that sends queued telemetry. It
 * re-publishes every message raised by a PipeServer as an IpcMessageEvent. It subscribes to scan
 * start and scan completion events so that each one is queued as a telemetry event. When Prism
 * calls Initialize, three view models are resolved from the container, and each one's View is
 * added to and activated in the content, toolbar and ad-bar regions.
 */
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Ipc;
using Prism.Events;
using Prism.Modularity;
using Prism.Mef.Modularity;
using Prism.Regions;
using StartupModule.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;

namespace StartupModule
{
    /// <summary>
    /// Provides a startup module for loading the startup (splash) page
    /// </summary>
    [ModuleExport(typeof(StartupModule), InitializationMode = InitializationMode.WhenAvailable)]
    [ModuleDependency("ScanProgressModule")]
    [ModuleDependency("LicensingServiceModule")]
    [ModuleDependency("LoggingServiceModule")]
    [ModuleDependency("ApiServiceModule")]
    [ModuleDependency("UpdaterServiceModule")]
    [ModuleDependency("SettingsModule")]
    public class StartupModule : IModule
    {
        /// <summary>Holds a reference to the region manager responsible for regions within the scope of this module</summary>
        private readonly IRegionManager regionManager;
        /// <summary>
        /// Held in a field so the server and its MessageRecv handler stay referenced for as long as
        /// the module exists.
        /// </summary>
        private readonly PipeServer ipcServer;
        private readonly IApiService apiService;
        /// <summary>
        /// Held in a field because a System.Threading.Timer that nothing references can be
        /// garbage-collected and stop firing.
        /// </summary>
        private readonly Timer apiTelemetryTimer;
        /// <summary>
        /// Its token is passed to the timer as the state object and reaches every Callback
        /// invocation.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly IEventAggregator eventAggregator;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupModule"/> class
        /// </summary>
        /// <param name="regionManager">An instance of <see cref="IRegionManager"/> responsible for regions within the scope of this module.</param>
        [ImportingConstructor]
        public StartupModule(IRegionManager regionManager, IEventAggregator eventAggregator, IApiService apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.apiService = apiService;
            this.cancellationTokenSource = new CancellationTokenSource();
            // The first tick comes after 10,000 ms and later ticks every 60,000 ms. The token is
            // boxed as the state argument, and Callback unboxes it.
            this.apiTelemetryTimer = new Timer(this.Callback, cancellationTokenSource.Token, 10000, 60000);

            this.ipcServer = new PipeServer();
            // Forwarding through the event aggregator lets any subscriber receive pipe messages
            // without holding a reference to the server.
            this.ipcServer.MessageRecv += (sender, message) => { this.eventAggregator.GetEvent<IpcMessageEvent>().Publish(message); };

            // Scan start and completion are only enqueued here; they are sent in batches on the
            // next timer tick.
            this.eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(this.ScanCompleted);
            this.eventAggregator.GetEvent<ScanStartedEvent>().Subscribe(this.ScanStarted);
        }
        #endregion
        #region Methods
        public void Initialize()
        {
            // Each of these region names must already be registered with the region manager before
            // Initialize runs, or the indexer lookup fails.
            IRegion contentRegion = this.regionManager.Regions["ContentRegion"];
            IRegion toolbarRegion = this.regionManager.Regions["ToolbarRegion"];
            IRegion adbarRegion = this.regionManager.Regions["AdbarRegion"];

            var startupContent = ServiceLocator.Current.GetInstance<IStartupContentViewModel>();
            // Add places the view in the region, and Activate makes it the one displayed. Both
            // calls are repeated for each region below.
            contentRegion.Add(startupContent.View);
            contentRegion.Activate(startupContent.View);

            var startupToolbar = ServiceLocator.Current.GetInstance<IStartupToolbarViewModel>();
            toolbarRegion.Add(startupToolbar.View);
            toolbarRegion.Activate(startupToolbar.View);

            var startupAdbar = ServiceLocator.Current.GetInstance<IStartupAdbarViewModel>();
            adbarRegion.Add(startupAdbar.View);
            adbarRegion.Activate(startupAdbar.View);

            this.apiService.ApplicationName = "SeltaTra";
        }

        /// <summary>
        /// Runs on a thread-pool thread for every timer tick. The cast reverses the boxing done
        /// when the token was given as timer state.
        /// </summary>
        private async void Callback(object state)
        {
            CancellationToken ct = (CancellationToken)state;
            await this.apiService.SendTelemetryEventsNowAsync(ct);
        }

        private void ScanStarted(IScanDetails scanDetails)
        {
            // The full scan details object is serialized by the API service and sent as the event
            // data, with the ObriNo flag.
            this.apiService.EnqueueTelementryEvent(EventType.App, EventSubType.Scanner, this.apiService.SerializeObject(scanDetails), EventDataFlags.ObriNo);
        }

        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            // Only the pair's key is recorded; the bool value of the completed scan is not sent.
            this.apiService.EnqueueTelementryEvent(EventType.App, EventSubType.ScanCompleted, completedScan.Key, EventDataFlags.None);
        }
        #endregion



    }
}

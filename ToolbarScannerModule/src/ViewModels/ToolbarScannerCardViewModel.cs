using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Microsoft.Practices.ServiceLocation;
using ObriNo.Business.Models;
using ObriNo.Business.Models.Settings;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToolbarScannerModule.ViewModels.Results;
using ToolbarScannerModule.Views;

namespace ToolbarScannerModule.ViewModels
{
    /// <summary>
    /// The adware cleanup card of the results screen: shows what the scan found, opens its details and settings, and
    /// cleans on "remove all" when licensed: the selected findings are repaired into quarantine, selected tracking
    /// cookies deleted.
    /// </summary>
    [Export(typeof(IToolbarScannerCardViewModel))]
    public class ToolbarScannerCardViewModel : ViewModelBase, IToolbarScannerCardViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IScannerService scannerService;
        private readonly IToolbarScannerService toolbarScannerService;
        private readonly IBrowserCleanerService browserCleanerService;
        private readonly ISettingsService settingsService;
        private readonly ILicensingService licensingService;
        private readonly ILogger logger;
        private int objectsFoundCount;
        private string description;
        private bool detailsButtonVisible;

        public int ObjectsFoundCount
        {
            get { return objectsFoundCount; }
            set
            {
                if (objectsFoundCount == value)
                    return;
                objectsFoundCount = value;
                OnPropertyChanged(nameof(ObjectsFoundCount));
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool DetailsButtonVisible
        {
            get { return detailsButtonVisible; }
            set
            {
                if (detailsButtonVisible == value)
                    return;
                detailsButtonVisible = value;
                OnPropertyChanged(nameof(DetailsButtonVisible));
            }
        }

        public DelegateCommand ShowDetailsCommand { get; }

        public DelegateCommand ShowSettingsCommand { get; }

        [ImportingConstructor]
        public ToolbarScannerCardViewModel(IToolbarScannerCardView view, IRegionManager regionManager,
            IEventAggregator eventAggregator, IScannerService scannerService, IToolbarScannerService toolbarScannerService,
            IBrowserCleanerService browserCleanerService, ISettingsService settingsService,
            ILicensingService licensingService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.scannerService = scannerService;
            this.toolbarScannerService = toolbarScannerService;
            this.browserCleanerService = browserCleanerService;
            this.settingsService = settingsService;
            this.licensingService = licensingService;
            logger = loggingService.CreateLogger<ToolbarScannerCardViewModel>();

            ShowDetailsCommand = new DelegateCommand(ShowDetails);
            ShowSettingsCommand = new DelegateCommand(ShowSettings);
            StartNewScan(true);

            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
            eventAggregator.GetEvent<RemoveAllEvent>().Subscribe(RemoveAll);
        }

        private void StartNewScan(bool obj)
        {
            ObjectsFoundCount = 0;
            Description = "Scanning...";
            DetailsButtonVisible = false;
        }

        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key != "ToolbarScannerModule")
                return;

            ObjectsFoundCount = scannerService.ToolbarRemoverScanResults.Count(r => !(r is SkippedScan));
            if (!settingsService.GetSettingsForType<ToolbarScannerSettings>().IsEnabled)
                Description = "Scan Disabled";
            else if (scannerService.ToolbarRemoverScanResults.Any(r => r is SkippedScan))
                Description = "Scan Skipped";
            else
                Description = ObjectsFoundCount == 0 ? "All Clean" : $"{ObjectsFoundCount:N0} Items Found";
            DetailsButtonVisible = ObjectsFoundCount > 0;
        }

        private async void RemoveAll()
        {
            if (!licensingService.IsLicensed)
            {
                eventAggregator.GetEvent<RemovalCompletedEvent>().Publish("ToolbarScannerModule");
                return;
            }

            var results = scannerService.ToolbarRemoverScanResults.Where(r => !(r is SkippedScan)).ToList();
            Description = "Cleaning...";
            DetailsButtonVisible = false;

            var cookies = results.OfType<BrowserCookieItem>().Where(c => c.IsSelected).Cast<BrowserItemBase>().ToList();
            if (cookies.Any())
                await browserCleanerService.DeleteItemsAsync(cookies, item => true, CancellationToken.None);

            foreach (var item in results.Where(r => r.IsSelected && !(r is BrowserCookieItem)))
            {
                try
                {
                    await toolbarScannerService.RepairAsync(item, CancellationToken.None);
                }
                catch (Exception e)
                {
                    logger.Error("Adware Cleaner: failed to repair an item", e);
                }
            }

            for (; ObjectsFoundCount > 0; ObjectsFoundCount--)
            {
                eventAggregator.GetEvent<TotalObjectFoundCountDecrementEvent>().Publish();
            }

            Description = "All Clean";
            eventAggregator.GetEvent<RemovalCompletedEvent>().Publish("ToolbarScannerModule");
        }

        private void ShowDetails()
        {
            var resultsView = ServiceLocator.Current.GetInstance<IToolbarScannerScanResultsViewModel>().View;
            regionManager.RequestNavigate("ContentRegion", new Uri(resultsView.ToString(), UriKind.Relative));
        }

        private void ShowSettings()
        {
            eventAggregator.GetEvent<ShowSettingsEvent>().Publish("ToolbarScannerModule");
            var settingsView = regionManager.Regions["ContentRegion"].Views.FirstOrDefault(v => v.ToString().Contains("SettingsModule"));
            if (settingsView != null)
                regionManager.RequestNavigate("ContentRegion", new Uri(settingsView.ToString(), UriKind.Relative));
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using Prism.Regions;
using SpeedBoosterModule.Services;
using SpeedBoosterModule.Views;

namespace SpeedBoosterModule.ViewModels
{
    /// <summary>
    /// The system cleanup card of the scan screen: when the system cleanup scan starts it shows the module's page of
    /// the information carousel, then the scan's state and what it found.
    /// </summary>
    [Export(typeof(ISpeedBoosterProgressCardViewModel))]
    public class SpeedBoosterProgressCardViewModel : ViewModelBase, ISpeedBoosterProgressCardViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IScannerService scannerService;
        private string objectBeingScanned;
        private int objectsFoundCount;
        private int borderThickness;

        public string ObjectBeingScanned
        {
            get { return objectBeingScanned; }
            set
            {
                if (string.Equals(objectBeingScanned, value, StringComparison.Ordinal)) return;
                objectBeingScanned = value;
                OnPropertyChanged(nameof(ObjectBeingScanned));
            }
        }

        public int ObjectsFoundCount
        {
            get { return objectsFoundCount; }
            set
            {
                if (objectsFoundCount == value) return;
                objectsFoundCount = value;
                OnPropertyChanged(nameof(ObjectsFoundCount));
            }
        }

        public int BorderThickness
        {
            get { return borderThickness; }
            set
            {
                if (borderThickness == value) return;
                borderThickness = value;
                OnPropertyChanged(nameof(BorderThickness));
            }
        }

        [ImportingConstructor]
        public SpeedBoosterProgressCardViewModel(ISpeedBoosterProgressCardView view, IRegionManager regionManager,
            IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.scannerService = scannerService;
            ObjectBeingScanned = "Waiting...";
            eventAggregator.GetEvent<ScanStartedEvent>().Subscribe(ScanStarted);
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScansCompleted);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Subscribe(ProgressInformationViewChanged);
        }

        private void ScanStarted(IScanDetails details)
        {
            if (details.Name != nameof(SpeedBoosterModule)) return;
            const string targetModule = nameof(SpeedBoosterModule);
            var nextView = regionManager.Regions["ScanProgressInformationRegion"].Views
                .First(v => v.ToString().Contains(targetModule));
            regionManager.RequestNavigate("ScanProgressInformationRegion", new Uri(nextView.ToString(), UriKind.Relative));
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);
            ObjectBeingScanned = details.ScanStatus == ScanStatus.Disabled ? "Scan Disabled." : "Scanning temporary files and the file system...";
        }

        private void ScansCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key != nameof(SpeedBoosterModule)) return;
            ObjectsFoundCount = SpeedBoosterScanner.CountIssues(scannerService.SpeedBoosterScanResults);
            if (ObjectBeingScanned != "Scan Disabled.")
            {
                ObjectBeingScanned = "Scan Complete.";
            }
        }

        private void StartNewScan(bool obj)
        {
            ObjectBeingScanned = "Waiting...";
            ObjectsFoundCount = 0;
        }

        private void ProgressInformationViewChanged(string targetModule)
        {
            BorderThickness = targetModule == nameof(SpeedBoosterModule) ? 2 : 0;
        }
    }
}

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
using SpeedBoosterModule.Services;
using SpeedBoosterModule.ViewModels.Results.FileSystem;
using SpeedBoosterModule.ViewModels.Results.TempFiles;
using SpeedBoosterModule.Views;

namespace SpeedBoosterModule.ViewModels
{
    /// <summary>
    /// The system cleanup card of the results screen. On RemoveAllEvent it removes the selected temp files, marks the
    /// system drive for a check at the next start when its check found errors and the fix is selected, and optimizes
    /// the shutdown settings when they are not; then it publishes RemovalCompletedEvent("SpeedBoosterModule").
    /// </summary>
    [Export(typeof(ISpeedBoosterCardViewModel))]
    public class SpeedBoosterCardViewModel : ViewModelBase, ISpeedBoosterCardViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IScannerService scannerService;
        private readonly ILicensingService licensingService;
        private readonly ITempFilesCleanerService tempFilesCleanerService;
        private readonly IDiskDiagnosticsService diskDiagnosticsService;
        private readonly IShutdownOptimizationService shutdownOptimizationService;
        private readonly ISpeedBoosterFileSystemResultsViewModel fileSystemResultsViewModel;
        private int objectsFoundCount;
        private string threatLevelDescription;
        private bool scanDisabled;
        private bool removing;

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

        public string ThreatLevelDescription
        {
            get { return threatLevelDescription; }
            set
            {
                if (string.Equals(threatLevelDescription, value, StringComparison.Ordinal)) return;
                threatLevelDescription = value;
                OnPropertyChanged(nameof(ThreatLevelDescription));
            }
        }

        public bool ScanDisabled
        {
            get { return scanDisabled; }
            set
            {
                if (scanDisabled == value) return;
                scanDisabled = value;
                OnPropertyChanged(nameof(ScanDisabled));
            }
        }

        public bool Removing
        {
            get { return removing; }
            set
            {
                if (removing == value) return;
                removing = value;
                OnPropertyChanged(nameof(Removing));
            }
        }

        public DelegateCommand ShowDetailsCommand { get; }

        public DelegateCommand ShowSettingsCommand { get; }

        [ImportingConstructor]
        public SpeedBoosterCardViewModel(ISpeedBoosterCardView view, IRegionManager regionManager, IEventAggregator eventAggregator,
            IScannerService scannerService, ILicensingService licensingService, ITempFilesCleanerService tempFilesCleanerService,
            IDiskDiagnosticsService diskDiagnosticsService, IShutdownOptimizationService shutdownOptimizationService,
            ISpeedBoosterFileSystemResultsViewModel fileSystemResultsViewModel, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.scannerService = scannerService;
            this.licensingService = licensingService;
            this.tempFilesCleanerService = tempFilesCleanerService;
            this.diskDiagnosticsService = diskDiagnosticsService;
            this.shutdownOptimizationService = shutdownOptimizationService;
            this.fileSystemResultsViewModel = fileSystemResultsViewModel;
            ShowDetailsCommand = new DelegateCommand(OpenResultsView);
            ShowSettingsCommand = new DelegateCommand(ShowSettings);
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScansCompleted);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
            eventAggregator.GetEvent<RemoveAllEvent>().Subscribe(RemoveAll);
        }

        private void ScansCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key != nameof(SpeedBoosterModule)) return;
            ScanDisabled = !((SystemOptimizerSettings)scannerService.SystemOptimizerSettings).IsEnabled;
            ObjectsFoundCount = SpeedBoosterScanner.CountIssues(scannerService.SpeedBoosterScanResults);
            ThreatLevelDescription = ObjectsFoundCount == 0 ? "All Clean" : "These items slow down your computer.";
        }

        private void StartNewScan(bool obj)
        {
            ObjectsFoundCount = 0;
            ThreatLevelDescription = string.Empty;
            Removing = false;
        }

        private async void RemoveAll()
        {
            if (!ScanDisabled && licensingService.IsLicensed)
            {
                Removing = true;
                var selected = new HashSet<string>(scannerService.SpeedBoosterScanResults.OfType<TempFileScanResult>().Where(r => r.IsSelected).Select(r => r.Path));
                if (selected.Any())
                {
                    await tempFilesCleanerService.CleanTempFiles(scannerService.TempFilesSearchResult, (file, size) => selected.Contains(file), CancellationToken.None);
                }

                var disk = scannerService.SpeedBoosterScanResults.OfType<DiskDiagnosticResult>().FirstOrDefault();
                if (disk != null && disk.DiskStatus == DiskStatus.Error && fileSystemResultsViewModel.FileSystemFixSelected
                    && await diskDiagnosticsService.MarkAsDirtyAsync(disk.Drive, null, CancellationToken.None))
                {
                    eventAggregator.GetEvent<RebootRequiredEvent>().Publish();
                }

                if (!shutdownOptimizationService.IsOptimized)
                {
                    shutdownOptimizationService.OptimizeShutdown();
                }

                for (; ObjectsFoundCount > 0; ObjectsFoundCount--)
                {
                    eventAggregator.GetEvent<TotalObjectFoundCountDecrementEvent>().Publish();
                }

                Removing = false;
                ThreatLevelDescription = "All Clean";
            }

            eventAggregator.GetEvent<RemovalCompletedEvent>().Publish(nameof(SpeedBoosterModule));
        }

        private void ShowSettings()
        {
            eventAggregator.GetEvent<ShowSettingsEvent>().Publish(nameof(SpeedBoosterModule));
            var settingsView = regionManager.Regions["ContentRegion"].Views.FirstOrDefault(v => v.ToString().Contains("SettingsModule"));
            if (settingsView != null)
            {
                regionManager.RequestNavigate("ContentRegion", new Uri(settingsView.ToString(), UriKind.Relative));
            }
        }

        private void OpenResultsView()
        {
            var resultsView = ServiceLocator.Current.GetInstance<ISpeedBoosterTempFilesResultsViewModel>().View;
            regionManager.RequestNavigate("ContentRegion", new Uri(resultsView.ToString(), UriKind.Relative));
        }
    }
}

/*
 * Builds the file-system results screen from the scanner service's stored results: it takes the
 * first disk diagnostic result, raises an error flag and message when its status is Error, and
 * exposes its check-disk output. The constructor sets default values and then reads the results at
 * once. A scan-completed subscription repeats that reset-and-read whenever the completing scan's
 * key is "SpeedBoosterModule". Property setters raise change notification only when a value really
 * changes, and a command toggles the advanced details.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ObriNo.Business.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;

using SpeedBoosterModule.Views.Results.FileSystem;

namespace SpeedBoosterModule.ViewModels.Results.FileSystem
{
    [Export(typeof(ISpeedBoosterFileSystemResultsViewModel))]
    public class SpeedBoosterFileSystemResultsViewModel : ViewModelBase, ISpeedBoosterFileSystemResultsViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IScannerService scannerService;

        /// <summary>
        /// Set to true in the constructor; nothing else in this class changes it.
        /// </summary>
        private bool fileSystemFixSelected;
        public bool FileSystemFixSelected {
            get { return fileSystemFixSelected; }
            set {
                // Returning early on an unchanged value keeps the bound view from refreshing
                // needlessly.
                if (fileSystemFixSelected == value)
                    return;
                fileSystemFixSelected = value;
                OnPropertyChanged("FileSystemFixSelected");
            }
        }

        private bool fileSystemHasErrors;
        public bool FileSystemHasErrors {
            get { return fileSystemHasErrors; }
            set {
                if (fileSystemHasErrors == value)
                    return;
                fileSystemHasErrors = value;
                OnPropertyChanged("FileSystemHasErrors");
            }
        }

        private bool advancedDetailsVisible;
        public bool AdvancedDetailsVisible {
            get { return advancedDetailsVisible; }
            set { if (advancedDetailsVisible == value) return; advancedDetailsVisible = value; OnPropertyChanged("AdvancedDetailsVisible"); }
        }

        private string errorDescription;
        public string ErrorDescription {
            get { return errorDescription; }
            set {
                // The ordinal comparison treats null and null as equal, so resetting an
                // already-null value raises no notification.
                if (string.Equals(errorDescription, value, StringComparison.Ordinal))
                    return;
                errorDescription = value;
                OnPropertyChanged("ErrorDescription");
            }
        }

        private string checkDiskOutput;
        public string CheckDiskOutput {
            get { return checkDiskOutput; }
            set {
                if (string.Equals(checkDiskOutput, value, StringComparison.Ordinal))
                    return;
                checkDiskOutput = value;
                OnPropertyChanged("CheckDiskOutput");
            }
        }

        private DelegateCommand toggleAdvancedCommand;
        public DelegateCommand ToggleAdvancedCommand {
            get { return toggleAdvancedCommand; }
            set { if (Equals(toggleAdvancedCommand, value)) return; toggleAdvancedCommand = value; OnPropertyChanged("ToggleAdvancedCommand"); }
        }


        [ImportingConstructor]
        public SpeedBoosterFileSystemResultsViewModel(ISpeedBoosterFileSystemResultsView view,
            IRegionManager regionManager, IEventAggregator eventAggregator,
            IScannerService scannerService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;
            // The defaults must come before ViewLoaded, which can only switch the error state on,
            // so a clean result keeps the "No errors" text.
            FileSystemFixSelected = true;
            FileSystemHasErrors = false;
            ErrorDescription = "No errors have been found in your file system.";
            ToggleAdvancedCommand = new DelegateCommand(ToggleAdvanced);
            // Reading results here lets the view show the scanner's current state before any scan
            // event arrives.
            ViewLoaded();
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
        }

        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            // The event carries a key naming the finished scan; other keys are ignored, and the
            // bool value is not used.
            if (completedScan.Key != "SpeedBoosterModule")
                return;
            // This reset is needed because ViewLoaded never sets the error state back to false, so
            // an earlier error would otherwise survive a clean rescan.
            FileSystemHasErrors = false;
            ErrorDescription = "No errors have been found in your file system.";
            // Clearing the output stops stale text from showing when the new results hold no disk
            // diagnostic.
            CheckDiskOutput = null;
            ViewLoaded();
        }

        private void ToggleAdvanced()
        {
            AdvancedDetailsVisible = !AdvancedDetailsVisible;
        }

        private void ViewLoaded()
        {
            // Only the first DiskDiagnosticResult is used; if there is none, every property keeps
            // its current value.
            var diskDiagnosticResult = scannerService.SpeedBoosterScanResults.FirstOrDefault(x => x is DiskDiagnosticResult) as DiskDiagnosticResult;
            if (diskDiagnosticResult != null)
            {
                // Any status other than Error leaves the error flag and message unchanged.
                if (diskDiagnosticResult.DiskStatus == DiskStatus.Error)
                {
                    FileSystemHasErrors = true;
                    ErrorDescription = "Errors have been found in your file system.";
                }
                // The output is copied whatever the status, so it shows for clean disks too.
                CheckDiskOutput = diskDiagnosticResult.Output;
            }
        }

    }
}

/*
 * Builds the temp-file part of the scanner service's speed-booster results into a list of proxies,
 * sorted largest first, plus two summary strings for the item count and the space used. The list
 * is built when the view is navigated to and the initialized flag is false. A StartNewScan event
 * clears that flag, so the next navigation rebuilds everything. Count events tagged "tempfiles"
 * move the shown count by one, and UpdateResults writes each proxy's selection back to the
 * matching service result, then totals only the selected sizes.
 */
namespace SpeedBoosterModule.ViewModels.Results.TempFiles
{
    using Optimizer.Infrastructure;
    using Optimizer.Infrastructure.Contracts;
    using Optimizer.Infrastructure.Contracts.ScanResults;
    using Optimizer.Infrastructure.Contracts.Services;
    using ObriNo.Business.Models;
    using Prism.Events;
    using Prism.Regions;
    using SpeedBoosterModule.Views.Results.TempFiles;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.IO;

    [Export(typeof(ISpeedBoosterTempFilesResultsViewModel))]
    public class SpeedBoosterTempFilesResultsViewModel : ViewModelBase, ISpeedBoosterTempFilesResultsViewModel
    {
        #region Fields
        private readonly IRegionManager regionManager;
        private readonly IScannerService scannerService;
        /// <summary>
        /// Set to the proxy count on Initialize, then changed only by the count events, never
        /// recomputed from selections.
        /// </summary>
        private int totalObjectsCount;
        private bool initialized;
        /// <summary>
        /// Held in bytes. Initialize sums every temp result, while UpdateResults sums only the
        /// selected ones.
        /// </summary>
        private long totalSpaceUsed;
        private string itemsFoundString;
        private string totalSpaceUsedString;
        private List<TempFileScanResultProxy> scanResults;
        #endregion

        #region Properties
        public string ItemsFoundString
        {
            get { return this.itemsFoundString; }
            set
            {
                // An ordinal match skips the change notification when the text is the same.
                if (string.Equals(this.itemsFoundString, value, StringComparison.Ordinal))
                    return;

                this.itemsFoundString = value;
                this.OnPropertyChanged("ItemsFoundString");
            }
        }

        public string TotalSpaceUsedString
        {
            get { return this.totalSpaceUsedString; }
            set
            {
                if (string.Equals(this.totalSpaceUsedString, value, StringComparison.Ordinal))
                    return;

                this.totalSpaceUsedString = value;
                this.OnPropertyChanged("TotalSpaceUsedString");
            }
        }

        public List<TempFileScanResultProxy> ScanResults
        {
            get { return this.scanResults; }
            set
            {
                // List<T> does not override Equals, so only assigning a different list instance
                // raises the notification. Adding items to the current list raises none.
                if (Equals(this.scanResults, value))
                    return;

                this.scanResults = value;
                this.OnPropertyChanged("ScanResults");
            }
        }
        #endregion

        #region Constructor
        [ImportingConstructor]
        public SpeedBoosterTempFilesResultsViewModel(
            ISpeedBoosterTempFilesResultsView view, IRegionManager regionManager, IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;
            this.initialized = false;

            // Event Registrations.
            eventAggregator.GetEvent<UpdateResultsEvent>().Subscribe(this.UpdateResults);
            // Count events carry a list key string, and only the "tempfiles" key reaches this
            // model.
            eventAggregator.GetEvent<IncrementCountEvent>().Subscribe(list => { if (list == "tempfiles") this.IncrementCount(); });
            eventAggregator.GetEvent<DecrementCountEvent>().Subscribe(list => { if (list == "tempfiles") this.DecrementCount(); });
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(this.StartNewScan);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The flag alone is cleared, and the cleared flag makes the next OnNavigatedTo call
        /// Initialize again.
        /// </summary>
        private void StartNewScan(bool obj)
        {
            this.initialized = false;
        }

        private void DecrementCount()
        {
            this.totalObjectsCount--;
            this.UpdateItemsFoundString();
            // The byte total is unchanged here, so the space string is only formatted again from
            // the same total.
            this.UpdateTotalSpaceUsed();
        }

        private void IncrementCount()
        {
            this.totalObjectsCount++;
            this.UpdateItemsFoundString();
            this.UpdateTotalSpaceUsed();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Navigating back to the view keeps the existing list and selections until a new scan
            // clears the flag.
            if (!this.initialized)
                this.Initialize();
        }

        private void Initialize()
        {
            this.ScanResults = new List<TempFileScanResultProxy>();
            // Results are ordered by their byte size, so the largest files come first.
            var items = this.scannerService.SpeedBoosterScanResults.Where(x => x is TempFileScanResult).Cast<TempFileScanResult>().OrderByDescending(x => x.FileSize).ToList();

            foreach (var scanResult in items)
            {
                // FileSize is turned from bytes into megabytes rounded to two places, for example
                // 1,572,864 bytes becomes 1.5.
                this.ScanResults.Add(new TempFileScanResultProxy()
                {
                    Cancelled = scanResult.Cancelled,
                    FileName = scanResult.FileName,
                    FileSize = Math.Round(scanResult.FileSize / 1024.0F / 1024.0F, 2),
                    IsSelected = scanResult.IsSelected,
                    Path = scanResult.Path
                });
            }

            this.totalObjectsCount = this.ScanResults.Count;
            this.UpdateItemsFoundString();
            this.totalSpaceUsed = 0;
            // The total covers every temp result, whatever its IsSelected value, and stays in
            // bytes.
            items.ForEach(x => { this.totalSpaceUsed += x.FileSize; });
            this.UpdateTotalSpaceUsed();
            this.initialized = true;
        }

        private void UpdateItemsFoundString()
        {
            this.ItemsFoundString = string.Format("Items Found: {0:N0}", totalObjectsCount);
        }

        private void UpdateTotalSpaceUsed()
        {
            // The percentage is taken against the drive named by the SYSTEMDRIVE variable, such as
            // "C:".
            var drive = new DriveInfo(Environment.GetEnvironmentVariable("SYSTEMDRIVE"));
            // For example, 1,073,741,824 bytes used on a 107,374,182,400-byte drive gives 1.00.
            var sizePercentage = (100d * this.totalSpaceUsed) / drive.TotalSize;
            this.TotalSpaceUsedString = string.Format("Total Space Used: {0:N2} MB ({1:N2}% of your Hard Drive Space)", Math.Round(this.totalSpaceUsed / 1024.0F / 1024.0F, 2), sizePercentage);
        }

        private void UpdateResults()
        {
            var items = this.scannerService.SpeedBoosterScanResults.Where(x => x is TempFileScanResult).Cast<TempFileScanResult>().ToList();

            foreach (var scanResult in items)
            {
                foreach (var item in this.ScanResults)
                {
                    // A result is matched to a proxy by file name and path together. If several
                    // proxies match, the last one's selection is kept.
                    if (scanResult.FileName == item.FileName && scanResult.Path == item.Path)
                    {
                        scanResult.IsSelected = item.IsSelected;
                    }
                }
            }

            // Only selected results count here, which replaces the all-items total that Initialize
            // set.
            this.totalSpaceUsed = items.Where(x => x.IsSelected).Sum(x => x.FileSize);
            this.UpdateTotalSpaceUsed();
        }
        #endregion
    }
}

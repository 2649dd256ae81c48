/*
 * Holds the browser cache entries shown in the results view. When the details back button event
 * fires, it writes the selection state of each shown entry back onto the matching cache items in
 * the scanner service's shared result list. CacheResults starts as an empty list and is replaced
 * as a whole. An entry and a scan result match only when path, browser and a rounded size all
 * agree.
 */
using System.Collections.Generic;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Models;
using PrivacyProtectorModule.Views.Results.Cache;
using Prism.Events;

namespace PrivacyProtectorModule.ViewModels.Results.Cache
{
    public class CacheResultsViewModelBase : ViewModelBase
    {
        private readonly IScannerService scannerService;

        private List<BrowserCacheItemProxy> _cacheResults;
        public List<BrowserCacheItemProxy> CacheResults
        {
            get => _cacheResults;
            set
            {
                // Equals on a List compares references, so assigning the same instance again
                // raises no notification, while any new list does.
                if (Equals(_cacheResults, value))
                    return;
                _cacheResults = value;
                OnPropertyChanged(nameof(CacheResults));
            }
        }
        
        

        public CacheResultsViewModelBase(IBrowserCacheResultsView view, IEventAggregator eventAggregator, 
            IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.scannerService = scannerService;
            CacheResults = new List<BrowserCacheItemProxy>();
            eventAggregator.GetEvent<DetailsBackButtonPressedEvent>().Subscribe(BackButtonPressed);
        }

        /// <summary>
        /// With no shown entries the handler returns at once. Otherwise every shown item is
        /// compared with every scan result.
        /// </summary>
        private void BackButtonPressed()
        {
            if (CacheResults.Count == 0)
                return;
            
            foreach (var item in CacheResults)
                foreach (var scannerServicePrivacyProtectorScanResult in scannerService.PrivacyProtectorScanResults)
                {
                    // Results that are not BrowserCacheItem are skipped. The scan result's
                    // ContentSize is divided by 1024 twice and rounded to two decimals before
                    // comparing, so 3670016 becomes 3.5 and matches a shown item whose ContentSize
                    // is 3.5.
                    if (scannerServicePrivacyProtectorScanResult is BrowserCacheItem)
                        if (item.Path == (scannerServicePrivacyProtectorScanResult as BrowserCacheItem)?.Path)
                            if (item.Browser == (scannerServicePrivacyProtectorScanResult as BrowserCacheItem)?.Browser &&
                                item.ContentSize == System.Math.Round((scannerServicePrivacyProtectorScanResult as BrowserCacheItem).ContentSize / 1024f / 1024f, 2))
                                scannerServicePrivacyProtectorScanResult.IsSelected = item.IsSelected;
                }
        }
    }
}

/*
 * Builds the Mozilla Firefox rows of a cache results view from the shared scanner results. On each
 * navigation to the view, PopulateCacheResults replaces the list with the scan's Firefox cache
 * items, largest first, as display proxies with sizes scaled and rounded. Nothing is filled at
 * construction, so the list stays unassigned by this class until the first navigation.
 */
namespace PrivacyProtectorModule.ViewModels.Results.Cache
{
    using PrivacyProtectorModule.Models;
    using Optimizer.Infrastructure.Contracts.Services;
    using PrivacyProtectorModule.Views.Results.Cache;
    using Optimizer.Infrastructure.Contracts;
    using Prism.Events;
    using Prism.Regions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// FirefoxCacheResultsViewModel class.
    /// </summary>
    [Export(typeof(IFirefoxCacheResultsViewModel))]
    public class FirefoxCacheResultsViewModel : CacheResultsViewModelBase, IFirefoxCacheResultsViewModel
    {
        /// <summary>
        /// Used only by PopulateCacheResults to read the current PrivacyProtectorScanResults.
        /// </summary>
        private readonly IScannerService scannerService;
        /// <summary>
        /// Initializes a new instance of the <see cref="FirefoxCacheResultsViewModel"/> class.
        /// </summary>
        /// <param name="view">The <see cref="IBrowserCacheResultsView"/></param>
        [ImportingConstructor]
        public FirefoxCacheResultsViewModel(IBrowserCacheResultsView view,
            IRegionManager regionManager, IScannerService scannerService, IEventAggregator eventAggregator,
            ILoggingService loggingService, IApiService apiService)
            : base(view, eventAggregator, scannerService, loggingService, apiService)
        {
            this.scannerService = scannerService;
        }


        /// <summary>
        /// Populates the cache results.
        /// </summary>
        private void PopulateCacheResults()
        {
            // Assigning a new list first means an empty scan ends with an empty list, not the rows
            // from an earlier visit.
            this.CacheResults = new List<BrowserCacheItemProxy>();
            // The sort is materialised with ToList, and the Firefox filter is then applied lazily
            // over that sorted list, so the rows keep the largest-first order. The casts are
            // reached only for items that passed the is-check.
            var filteredItems = this.scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCacheItem)
                                .OrderByDescending(x => ((BrowserCacheItem)x).ContentSize).ToList().Where(x => ((BrowserCacheItem)x).Browser == BrowserType.MozillaFirefox);
            // There is no early return. With no matching items the loop runs zero times and the
            // list stays empty.
            foreach (BrowserCacheItem item in filteredItems.Cast<BrowserCacheItem>())
            {
                // The size is divided by 1024 twice and rounded to two places. For example,
                // 10,485,760 becomes 10 and 1,234,567 becomes 1.18.
                this.CacheResults.Add(new BrowserCacheItemProxy()
                {
                    Browser = BrowserType.MozillaFirefox,
                    Cancelled = item.Cancelled,
                    ContentSize = Math.Round(item.ContentSize / 1024f / 1024f, 2),
                    Path = item.Path,
                    IsSelected = item.IsSelected
                });
            }
        }


        #region INavigationAware

        /// <summary>
        /// Called when the view is navigated to; repopulates the cache results.
        /// </summary>
        /// <param name="navigationContext"></param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The base handling runs first, then this rebuild, so each visit shows the scan
            // results present at that time.
            base.OnNavigatedTo(navigationContext);
            this.PopulateCacheResults();
        }

        #endregion
    }
}

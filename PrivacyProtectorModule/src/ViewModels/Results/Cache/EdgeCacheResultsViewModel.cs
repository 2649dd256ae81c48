/*
 * Builds the Microsoft Edge rows of a cache results view from the shared scanner results.
 * PopulateCacheResults runs once in the constructor and again on every navigation to the view.
 * Each run filters the scan's BrowserCacheItem entries down to Edge, orders them largest first and
 * copies them into display proxies with their sizes scaled and rounded. Because the constructor
 * fills the list, it holds data before any navigation happens.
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
    /// EdgeCacheResultsViewModel class.
    /// </summary>
    [Export(typeof(IEdgeCacheResultsViewModel))]
    public class EdgeCacheResultsViewModel : CacheResultsViewModelBase, IEdgeCacheResultsViewModel
    {
        private readonly IRegionManager regionManager;
        /// <summary>
        /// Read by PopulateCacheResults, which runs from the constructor. The field must be
        /// assigned before that call or the scan results cannot be reached.
        /// </summary>
        private readonly IScannerService scannerService;
        /// <summary>
        /// Initializes a new instance of the <see cref="EdgeCacheResultsViewModel"/> class.
        /// </summary>
        /// <param name="view">The <see cref="IBrowserCacheResultsView"/></param>
        [ImportingConstructor]
        public EdgeCacheResultsViewModel(IBrowserCacheResultsView view,
            IRegionManager regionManager, IEventAggregator eventAggregator,
            IScannerService scannerService, ILoggingService loggingService,
            IApiService apiService)
            : base(view, eventAggregator, scannerService, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;
            // This fills the list from whatever scan results exist at construction time.
            // OnNavigatedTo replaces it later.
            this.PopulateCacheResults();
        }


        /// <summary>
        /// Populates the cache results.
        /// </summary>
        private void PopulateCacheResults()
        {
            // The previous list is replaced rather than cleared. The early return below therefore
            // leaves this empty list in place.
            this.CacheResults = new List<BrowserCacheItemProxy>();
            // The descending ContentSize order is applied to all browsers' items, and the Edge
            // filter in the loop keeps that order. The casts follow an is-check, so they cannot
            // throw.
            var filteredItems = this.scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCacheItem)
                               .OrderByDescending(x => ((BrowserCacheItem)x).ContentSize).ToList();
            // This is skipped only when no browser has cache items. When only other browsers have
            // items, the loop simply adds nothing.
            if (!filteredItems.Any())
                return;
            foreach (BrowserCacheItem item in filteredItems.Where(x => ((BrowserCacheItem)x).Browser == BrowserType.MicrosoftEdge).Cast<BrowserCacheItem>())
            {
                // The size is divided by 1024 twice and rounded to two decimals. For example,
                // 2,621,440 becomes 2.5 and 500,000 becomes 0.48.
                this.CacheResults.Add(new BrowserCacheItemProxy()
                {
                    Browser = BrowserType.MicrosoftEdge,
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
            // The base implementation runs first, then the rows are rebuilt from the current scan
            // results.
            base.OnNavigatedTo(navigationContext);
            this.PopulateCacheResults();
        }

        #endregion
    }
}

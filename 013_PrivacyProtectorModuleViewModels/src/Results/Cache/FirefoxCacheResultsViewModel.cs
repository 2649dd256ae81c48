namespace PrivacyProtectorModule.ViewModels.Results.Cache
{
    using PrivacyProtectorModule.Models;
    using Optimizer.Infrastructure.Contracts.Services;
    using PrivacyProtectorModule.Views.Results.Cache;
    using Optimizer.Infrastructure.Contracts;
    using Optimizer.Infrastructure.Contracts.Services;
    using Optimizer.Infrastructure.Core;
    using Prism.Events;
    using Prism.Regions;
    using Optimizer.Infrastructure.Wpf.Controls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(IFirefoxCacheResultsViewModel))]
    public class FirefoxCacheResultsViewModel : CacheResultsViewModelBase, IFirefoxCacheResultsViewModel
    {
        private readonly IScannerService scannerService;

        [ImportingConstructor]
        public FirefoxCacheResultsViewModel(IBrowserCacheResultsView view,
            IRegionManager regionManager, IScannerService scannerService, IEventAggregator eventAggregator,
            ILoggingService loggingService, IApiService apiService)
            : base(view, eventAggregator, scannerService, loggingService, apiService)
        {
            this.scannerService = scannerService;
        }

        private void PopulateCacheResults()
        {
            this.CacheResults = new List<BrowserCacheItemProxy>();
            var filteredItems = this.scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCacheItem)
                                .OrderByDescending(x => ((BrowserCacheItem)x).ContentSize).ToList().Where(x => ((BrowserCacheItem)x).Browser == BrowserType.MozillaFirefox);
            foreach (BrowserCacheItem item in filteredItems.Cast<BrowserCacheItem>())
            {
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

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            this.PopulateCacheResults();
        }

        #endregion
    }
}

/*
 * Shared base for the per-browser cookie result view models. It exposes a CookieResults list for
 * binding, which starts as an empty list so it is not null before a subclass fills it.
 */
using System.Collections.Generic;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Views.Results.Cookies;
using Prism.Regions;

namespace PrivacyProtectorModule.ViewModels.Results.Cookies
{
    public class CookieResultsViewModelBase : ViewModelBase
    {
        private readonly IRegionManager regionManager;
        private List<BrowserCookieItem> _cookieResults;

        public List<BrowserCookieItem> CookieResults
        {
            get => _cookieResults;
            set
            {
                // Reference comparison: setting the same list instance again raises no
                // notification, while any new list does.
                if (Equals(_cookieResults, value))
                    return;
                _cookieResults = value;
                OnPropertyChanged(nameof(CookieResults));
            }
        }
        
        public CookieResultsViewModelBase(IBrowserCookieResultsView view, IRegionManager regionManager, 
            ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            CookieResults = new List<BrowserCookieItem>();
        }
    }
}

/*
 * Shows the cookie scan results that belong to Chrome, filtered from the scanner service's shared
 * result list. The list is filled once in the constructor. It is filled again whenever a
 * ScanCompletedEvent arrives whose key is "PrivacyProtectorModule". ResultsFound reflects whether
 * the filtered list has any items, which lets the view switch between results and an empty state.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Views.Results.Cookies;
using Prism.Events;
using Prism.Regions;

namespace PrivacyProtectorModule.ViewModels.Results.Cookies
{
    [Export(typeof(IChromeCookieResultsViewModel))]
    public class ChromeCookieResultsViewModel : CookieResultsViewModelBase, IChromeCookieResultsViewModel
    {
        private readonly IScannerService scannerService;

        private bool _resultsFound;

        public bool ResultsFound
        {
            get => _resultsFound;
            set
            {
                if (_resultsFound == value)
                    return;
                _resultsFound = value;
                OnPropertyChanged(nameof(ResultsFound));
            }
        }

        [ImportingConstructor]
        public ChromeCookieResultsViewModel(IBrowserCookieResultsView view, IRegionManager regionManager, IEventAggregator eventAggregator,
            IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, regionManager, loggingService, apiService)
        {
            this.scannerService = scannerService;
            PopulateCookieResults();
            // The initial fill happens before subscribing, so the view has data even if no scan
            // completes afterwards.
            eventAggregator.GetEvent<Optimizer.Infrastructure.ScanCompletedEvent>().Subscribe(ScanCompleted);
        }
                
        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            // Completions reported under any other key are ignored, and the bool in the payload is
            // not read.
            if (completedScan.Key != "PrivacyProtectorModule")
                return;

            PopulateCookieResults();
        }
        
        private void PopulateCookieResults()
        {
            // A fresh list is built on each call, so the reference check in the base setter sees a
            // change and the view is notified even when the same cookies are found again.
            CookieResults = new List<BrowserCookieItem>(scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCookieItem).Cast<BrowserCookieItem>().Where(x => x.Browser == BrowserType.Chrome));
            ResultsFound = CookieResults.Any();
        }
    }
}

/*
 * Shows the Firefox entries among the shared scan results. On navigation it filters the scanner's
 * privacy scan results down to browser history items marked Firefox and assigns them to
 * HistoryResults on the base class. The constructor stores the scanner and sets the icon but does
 * not build the list, so HistoryResults is filled only when OnNavigatedTo runs.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Views.Results.History;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace PrivacyProtectorModule.ViewModels.Results.History
{
    [Export(typeof(IFirefoxHistoryResultsViewModel))]
    public class FirefoxHistoryResultsViewModel : HistoryResultsViewModelBase, IFirefoxHistoryResultsViewModel
    {
        private readonly IScannerService scannerService;

        [ImportingConstructor]
        public FirefoxHistoryResultsViewModel(IBrowserHistoryResultsView view, IRegionManager regionManager,
                                              IEventAggregator eventAggregator, IScannerService scannerService,
                                              ILoggingService loggingService, IApiService apiService)
            : base(view, regionManager, loggingService, apiService)
        {
            this.scannerService = scannerService;
            BrowserIconKind = "Firefox";
        }

        private void PopulateHistoryResults()
        {
            // The type test comes first, so the as-cast in the Browser filter always gets a
            // BrowserHistoryItem.
            var results = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserHistoryItem);
            HistoryResults = new List<BrowserHistoryItem>(
                                    results.Where(x => (x as BrowserHistoryItem).Browser == BrowserType.Firefox)
                                           .Cast<BrowserHistoryItem>());
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // In this class this call is the only place HistoryResults gets filled, and it runs
            // after the base navigation handling.
            PopulateHistoryResults();
        }
    }
}

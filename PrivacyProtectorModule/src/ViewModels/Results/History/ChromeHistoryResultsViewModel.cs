/*
 * Shows the Google Chrome entries among the shared scan results. It takes the scanner's privacy
 * scan results, keeps only browser history items whose Browser is GoogleChrome, and assigns them
 * to HistoryResults on the base class. The list is built once in the constructor and built again
 * on each navigation to this view model, so it matches whatever the scanner holds at that moment.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Views.Results.History;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace PrivacyProtectorModule.ViewModels.Results.History
{
    [Export(typeof(IChromeHistoryResultsViewModel))]
    public class ChromeHistoryResultsViewModel : HistoryResultsViewModelBase, IChromeHistoryResultsViewModel
    {
        private readonly IScannerService scannerService;

        [ImportingConstructor]
        public ChromeHistoryResultsViewModel(IBrowserHistoryResultsView view, IRegionManager regionManager,
                                             IEventAggregator eventAggregator, IScannerService scannerService,
                                             ILoggingService loggingService, IApiService apiService)
            : base(view, regionManager, loggingService, apiService)
        {
            this.scannerService = scannerService;
            // Tells the base view which browser icon to show for this list.
            BrowserIconKind = "GoogleChrome";
            PopulateHistoryResults();
        }

        private void PopulateHistoryResults()
        {
            // The first filter keeps only BrowserHistoryItem entries, so the as-cast in the next
            // filter never gives null for an item it tests.
            var results = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserHistoryItem);
            HistoryResults = new List<BrowserHistoryItem>(
                                    results.Where(
                                                  x => (x as BrowserHistoryItem).Browser == BrowserType.GoogleChrome)
                                           .Cast<BrowserHistoryItem>());
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Rebuilt after the base navigation handling so that results from a scan run after
            // construction show up here.
            PopulateHistoryResults();
        }
    }
}

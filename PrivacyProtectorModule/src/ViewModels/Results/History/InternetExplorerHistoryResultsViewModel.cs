/*
 * Shows the Internet Explorer entries among the scanner service's history results, together with
 * the Internet Explorer icon kind. The list is built in the constructor. It is rebuilt on every
 * navigation to the view, after the base navigation handling, so it reflects the scanner's results
 * at that moment. Selection toggling and going back are inherited from the base.
 */
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Views.Results.History;
using Prism.Events;
using Prism.Regions;
using System.ComponentModel.Composition;
using System.Linq;

namespace PrivacyProtectorModule.ViewModels.Results.History
{
    [Export(typeof(IInternetExplorerHistoryResultsViewModel))]
    public class InternetExplorerHistoryResultsViewModel : HistoryResultsViewModelBase, IInternetExplorerHistoryResultsViewModel
    {
        private readonly IScannerService scannerService;

        [ImportingConstructor]
        public InternetExplorerHistoryResultsViewModel(IBrowserHistoryResultsView view, IRegionManager regionManager, IEventAggregator eventAggregator,
            IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, regionManager, loggingService, apiService)
        {
            this.scannerService = scannerService;
            // Same value the base constructor already set, so the ordinal check in the setter
            // skips any notification here.
            BrowserIconKind = "InternetExplorer";
            PopulateHistoryResults();
        }

        private void PopulateHistoryResults()
        {
            // ToList makes a new list each time, so the HistoryResults setter notifies the view on
            // every rebuild. Non-history results and other browsers' entries are filtered out.
            HistoryResults = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserHistoryItem).Cast<BrowserHistoryItem>().Where(x => x.Browser == BrowserType.InternetExplorer).ToList();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            PopulateHistoryResults();
        }
    }
}

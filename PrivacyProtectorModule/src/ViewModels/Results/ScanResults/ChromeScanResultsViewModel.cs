/*
 * Summarizes Chrome results from the scanner service for a results screen. It counts the selected
 * Chrome cookie, history and cache items, shows the total in Title and one category's count in
 * Description, and controls which details view ChromeResultsDetailsRegion shows. ViewLoaded puts
 * the cookie view in the region and takes a fresh count. After that, IncrementCount and
 * DecrementCount shift the counters by one per aggregator event instead of recounting.
 * SelectionChanged picks a category from the icon inside the clicked list item, navigates the
 * region to that category's view and shows its count.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Wpf;
using PrivacyProtectorModule.ViewModels.Results.Cache;
using PrivacyProtectorModule.ViewModels.Results.Cookies;
using PrivacyProtectorModule.ViewModels.Results.History;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using PrivacyProtectorModule.Views.Results.ScanResults;

namespace PrivacyProtectorModule.ViewModels.Results.ScanResults
{
    /// <summary>
    /// Exported through MEF under its interface, so the container runs the importing constructor
    /// with the view and services it supplies.
    /// </summary>
    [Export(typeof(IPrivacyProtectorChromeScanResultsViewModel))]
    public class ChromeScanResultsViewModel : ViewModelBase, IPrivacyProtectorChromeScanResultsViewModel
    {
        /// <summary>
        /// Used to add per-category details views to ChromeResultsDetailsRegion and to navigate
        /// between them.
        /// </summary>
        private readonly IRegionManager            regionManager;
        /// <summary>
        /// Source of PrivacyProtectorScanResults, which only GetResultCounts reads.
        /// </summary>
        private readonly IScannerService scannerService;
        /// <summary>
        /// Category counters are recomputed in GetResultCounts; between loads they change only
        /// through the increment and decrement events.
        /// </summary>
        private          int                       cookieCount;
        private          int                       historyCount;
        private          int                       cacheCount;
        /// <summary>
        /// Sum of the three category counts at load, then moved in step with them by the count
        /// events.
        /// </summary>
        private          int                       totalCount;
        private          string                    title;
        private          string                    description;
        private          bool                      resultsFound;
        private          int                       selectedIndex;
        private          DelegateCommand<object>   selectionChangedCommand;

        public string Title
        {
            get => title;

            set
            {
                // The ordinal equality check skips the change notification when the text is
                // unchanged, so repeated identical Title or Description updates from count events
                // do not re-notify bindings.
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;

                OnPropertyChanged(nameof(Title));
            }
        }

        public string Description
        {
            get => description;

            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;

                OnPropertyChanged(nameof(Description));
            }
        }

        public bool ResultsFound
        {
            get => resultsFound;

            set
            {
                if (resultsFound == value)
                {
                    return;
                }

                resultsFound = value;
                OnPropertyChanged(nameof(ResultsFound));
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;

            set
            {
                if (selectedIndex == value)
                {
                    return;
                }

                selectedIndex = value;

                OnPropertyChanged (nameof (SelectedIndex));
            }
        }

        public DelegateCommand<object> SelectionChangedCommand
        {
            get => selectionChangedCommand;

            set
            {
                if (Equals(selectionChangedCommand, value))
                {
                    return;
                }

                selectionChangedCommand = value;

                OnPropertyChanged(nameof(SelectionChangedCommand));
            }
        }

        /// <summary>
        /// Title and Description start as empty strings rather than null. The four subscriptions
        /// are made here, so their handlers can run for this instance before any view load has set
        /// the counts.
        /// </summary>
        [ImportingConstructor]
        public ChromeScanResultsViewModel(IPrivacyProtectorChromeScanResultsView view,
                                          IRegionManager                         regionManager,
                                          IEventAggregator                       eventAggregator,
                                          IScannerService                        scannerService,
                                          ILoggingService                        loggingService,
                                          IApiService                            apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager   = regionManager;
            this.scannerService = scannerService;

            Title                  = string.Empty;
            Description            = string.Empty;
            // SelectionChanged receives the command parameter and only acts on it when it is a
            // ListBoxItem containing a PackIcon.
            SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);

            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>()
                           .Subscribe(ViewLoaded);

            eventAggregator.GetEvent<PrivacyProtectorIncrementCountEvent>()
                           .Subscribe(IncrementCount);

            eventAggregator.GetEvent<PrivacyProtectorDecrementCountEvent>()
                           .Subscribe(DecrementCount);

            eventAggregator.GetEvent<DetailsBackButtonPressedEvent>()
                           .Subscribe(DetailsBackButtonPressed);
        }

        /// <summary>
        /// Returns the selection to index 0; the setter ignores equal values, so nothing is raised
        /// when 0 is already selected.
        /// </summary>
        private void DetailsBackButtonPressed()
        {
            SelectedIndex = 0;
        }

        /// <summary>
        /// The key limits handling to Chrome and the value names the category. Example: with a
        /// total of 5 and 3 cookies, a (Chrome, "cookies") event gives Title "Total Chrome Items
        /// Found: 4" and Description "Cookie Items Found: 2". A category string outside the three
        /// cases still lowers the total and Title but leaves the category counts and Description as
        /// they were.
        /// </summary>
        private void DecrementCount(System.Collections.Generic.KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key != BrowserType.Chrome)
            {
                return;
            }

            // The total is adjusted before the switch, whatever the category value is.
            totalCount--;

            Title = $"Total Chrome Items Found: {totalCount:N0}";

            switch (changedList.Value)
            {
               case "cookies":
                   cookieCount--;
                   SetCookiesFound();
                   break;
               case "history":
                   historyCount--;
                   SetHistoryFound();
                   break;

               case "cache":
                   cacheCount--;
                   SetCacheFound();
                   break;
            }
        }

        /// <summary>
        /// Mirror of DecrementCount. Example: with historyCount 0, a (Chrome, "history") event
        /// raises the total by one and changes Description from "No history items found" to
        /// "History Items Found: 1".
        /// </summary>
        private void IncrementCount(System.Collections.Generic.KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key != BrowserType.Chrome)
            {
                return;
            }

            totalCount++;

            Title = $"Total Chrome Items Found: {totalCount:N0}";

            switch (changedList.Value)
            {
               case "cookies":
                   cookieCount++;
                   SetCookiesFound ();
                   break;

               case "history":
                   historyCount++;
                   SetHistoryFound();
                   break;

               case "cache":
                   cacheCount++;
                   SetCacheFound ();
                   break;
            }
        }

        /// <summary>
        /// Recounts from scratch: for each item type it filters PrivacyProtectorScanResults, then
        /// counts the items whose Browser is Chrome and IsSelected is true, storing each result in
        /// its field as a side effect. Example: 2 selected Chrome cookies, 1 unselected Chrome
        /// history item and 4 selected Chrome cache items give 2, 0 and 4, and the method returns
        /// 6.
        /// </summary>
        private int GetResultCounts()
        {
            var cookies = scannerService.PrivacyProtectorScanResults
                                    .Where(x => x is BrowserCookieItem);
            cookieCount          = cookies.Count(x => ((BrowserCookieItem) x).Browser == BrowserType.Chrome && ((BrowserCookieItem) x).IsSelected);

            var history = scannerService.PrivacyProtectorScanResults
                                                    .Where (x => x is BrowserHistoryItem);
            historyCount = history.Count (x => ((BrowserHistoryItem) x).Browser == BrowserType.Chrome && ((BrowserHistoryItem) x).IsSelected);

            var cache = scannerService.PrivacyProtectorScanResults
                                                    .Where (x => x is BrowserCacheItem);
            cacheCount = cache.Count (x => ((BrowserCacheItem) x).Browser == BrowserType.Chrome && ((BrowserCacheItem) x).IsSelected);

            return cookieCount + historyCount + cacheCount;
        }

        /// <summary>
        /// Runs on the view-loaded event. It makes sure the cookie details view is in the region,
        /// adding it only if absent so repeated loads do not add it twice. It then navigates to
        /// that view using the view's ToString() as a relative URI.
        /// </summary>
        private void ViewLoaded()
        {
            var detailsView = ServiceLocator.Current.GetInstance<IChromeCookieResultsViewModel>().View;

            if (!regionManager.Regions["ChromeResultsDetailsRegion"]
                              .Views.Contains(detailsView))
            {
                regionManager.Regions["ChromeResultsDetailsRegion"]
                             .Add(detailsView);
            }

            regionManager.RequestNavigate("ChromeResultsDetailsRegion",
                                          new Uri(detailsView.ToString(),
                                                  UriKind.Relative));

            // Overwrites totalCount and all three category counters, discarding adjustments made
            // by earlier count events.
            totalCount = GetResultCounts();

            // With nothing selected, Title keeps its previous value (empty on the first load), and
            // only Description and ResultsFound change.
            if (totalCount == 0)
            {
                Description  = "No results found";
                ResultsFound = false;

                return;
            }

            Title = $"Total Chrome Items Found: {totalCount:N0}";
            ResultsFound = true;

            // The cookie view was navigated to above, so Description starts on the cookie count.
            SetCookiesFound();
        }

        /// <summary>
        /// Shared by view loading, selection and the count events; a zero count gets its own
        /// message instead of "Cookie Items Found: 0".
        /// </summary>
        private void SetCookiesFound()
        {
            if (cookieCount == 0)
            {
                Description = "No cookies found";

                return;
            }

            Description = $"Cookie Items Found: {cookieCount:N0}";
        }

        /// <summary>
        /// Same pattern as SetCookiesFound, applied to the history counter.
        /// </summary>
        private void SetHistoryFound()
        {
            if (historyCount == 0)
            {
                Description = "No history items found";

                return;
            }

            Description = $"History Items Found: {historyCount:N0}";
        }

        /// <summary>
        /// Same pattern as SetCookiesFound, applied to the cache counter.
        /// </summary>
        private void SetCacheFound()
        {
            if (cacheCount == 0)
            {
                Description = "No cache items found";

                return;
            }

            Description = $"Cache Items Found: {cacheCount:N0}";
        }

#pragma warning disable S2325 // Methods and properties that don't access instance data should be static
        /// <summary>
        /// Maps a clicked item to a category by the Kind of the first PackIcon among its visual
        /// children. A null parameter, a parameter that is not a ListBoxItem, an item with no icon,
        /// or an icon kind outside the three cases all leave the region and Description unchanged.
        /// </summary>
        private void SelectionChanged(object selectedItem)
        {
            if (selectedItem == null)
            {
                return;
            }

            // The null-conditional operator turns a parameter that is not a ListBoxItem into a
            // null icon, which the next check returns on.
            var icon = (selectedItem as ListBoxItem)?.FindVisualChildren<PackIcon>()
                                            .FirstOrDefault();

            if (icon == null)
            {
                return;
            }

            switch (icon.Kind)
            {
                case PackIconKind.CookieOutline:
                {
                    var detailsView = ServiceLocator.Current.GetInstance<IChromeCookieResultsViewModel>().View;

                    if (!regionManager.Regions["ChromeResultsDetailsRegion"]
                                      .Views.Contains(detailsView))
                    {
                        regionManager.Regions["ChromeResultsDetailsRegion"]
                                     .Add(detailsView);
                    }

                    regionManager.RequestNavigate("ChromeResultsDetailsRegion",
                                                  new
                                                      Uri(detailsView.ToString(),
                                                          UriKind.Relative));
                    // Description follows the category now shown; the counters themselves are not
                    // recomputed on selection.
                    SetCookiesFound();
                    break;
                }
                case PackIconKind.History:
                {
                    var   detailsView = ServiceLocator.Current.GetInstance<IChromeHistoryResultsViewModel>().View;

                    if (!regionManager.Regions["ChromeResultsDetailsRegion"]
                                      .Views.Contains(detailsView))
                    {
                        // Prism's Add(view, name, createRegionManagerScope) overload registers the
                        // view with no name and gives it its own scoped region manager.
                        regionManager.Regions["ChromeResultsDetailsRegion"]
                                     .Add(detailsView, null, true);
                    }

                    regionManager.RequestNavigate("ChromeResultsDetailsRegion",
                                                  new
                                                      Uri(detailsView.ToString(),
                                                          UriKind.Relative));
                    SetHistoryFound();
                    break;
                }
                case PackIconKind.CacheOutline:
                {
#pragma warning disable S2095 // Instances should be disposed of by calling a 'Dispose Method'
                    var   detailsView = ServiceLocator.Current.GetInstance<IChromeCacheResultsViewModel>().View;
#pragma warning restore S2095 // Instances should be disposed of by calling a 'Dispose Method'

                    if (!regionManager.Regions["ChromeResultsDetailsRegion"]
                                      .Views.Contains(detailsView))
                    {
                        // Same scoped, unnamed registration as the history view, done only the
                        // first time the cache view is selected.
                        regionManager.Regions["ChromeResultsDetailsRegion"]
                                     .Add(detailsView, null, true);
                    }

                    regionManager.RequestNavigate("ChromeResultsDetailsRegion",
                                                  new
                                                      Uri(detailsView.ToString(),
                                                          UriKind.Relative));
                    // Shows the cache count, or "No cache items found" when it is zero.
                    SetCacheFound();
                    break;
                }
            }
        }
#pragma warning restore S2325 // Methods and properties that don't access instance data should be static
    }
}

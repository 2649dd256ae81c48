/*
 * View model for the Edge part of the privacy scan results. When the results view loads, it counts
 * the selected Edge cookie, history and cache items in the scanner's shared result list. It shows
 * the total in Title and one category's count in Description, and it puts the chosen category's
 * detail view into the "EdgeResultsDetailsRegion" region. After loading, the counts are not
 * recounted: increment and decrement events change them by one each, and the user's category
 * choice is read from the icon inside the selected list item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using PrivacyProtectorModule.ViewModels.Results.Cache;
using PrivacyProtectorModule.ViewModels.Results.Cookies;
using PrivacyProtectorModule.ViewModels.Results.History;
using PrivacyProtectorModule.Views.Results.ScanResults;

namespace PrivacyProtectorModule.ViewModels.Results.ScanResults
{
    [Export(typeof(IPrivacyProtectorEdgeScanResultsViewModel))]
    public class EdgeScanResultsViewModel : ViewModelBase, IPrivacyProtectorEdgeScanResultsViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IScannerService scannerService;

        /// <summary>
        /// Counts of selected Edge items per category. GetResultCounts sets them, and the count
        /// events change them by one at a time.
        /// </summary>
        private int cookieCount;
        private int historyCount;
        private int cacheCount;
        /// <summary>
        /// Total shown in Title. ViewLoaded sets it to the sum of the three counts, and every Edge
        /// count event changes it before the category switch runs.
        /// </summary>
        private int totalCount;

        private bool resultsFound;
        private string title;
        private string description;
        /// <summary>
        /// Reset to 0 when the details back button event arrives.
        /// </summary>
        private int selectedIndex;
        private DelegateCommand<object> selectionChangedCommand;

        public bool ResultsFound
        {
            get => resultsFound;
            set
            {
                if (resultsFound == value) return;
                resultsFound = value;
                OnPropertyChanged(nameof(ResultsFound));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison means PropertyChanged is raised only when the text really
                // changes.
                if (string.Equals(title, value, System.StringComparison.Ordinal)) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, System.StringComparison.Ordinal)) return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        public DelegateCommand<object> SelectionChangedCommand
        {
            get => selectionChangedCommand;
            set
            {
                if (Equals(selectionChangedCommand, value)) return;
                selectionChangedCommand = value;
                OnPropertyChanged(nameof(SelectionChangedCommand));
            }
        }

        /// <summary>
        /// MEF calls this constructor to build the exported instance, injecting the view, Prism
        /// services and the scanner that holds the shared results.
        /// </summary>
        [ImportingConstructor]
        public EdgeScanResultsViewModel(IPrivacyProtectorEdgeScanResultsView view, IRegionManager regionManager, IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;

            // The backing fields start as null, so these assignments raise PropertyChanged once
            // and bound text starts as empty instead of null.
            Title = string.Empty;
            Description = string.Empty;

            SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);

            // The count and selection state is driven by these four events, which are published
            // outside this class.
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ViewLoaded);
            eventAggregator.GetEvent<PrivacyProtectorIncrementCountEvent>().Subscribe(IncrementCount);
            eventAggregator.GetEvent<PrivacyProtectorDecrementCountEvent>().Subscribe(DecrementCount);
            eventAggregator.GetEvent<DetailsBackButtonPressedEvent>().Subscribe(DetailsBackButtonPressed);
        }

        /// <summary>
        /// Ignores keys for other browsers. For Edge, it lowers the total and the named category,
        /// then shows that category's description even if another category is on screen. For
        /// example, total 5 and cookies 3 become "Total Edge Items Found: 4" and "Cookie Items
        /// Found: 2". Any other value changes only the total.
        /// </summary>
        private void DecrementCount(KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key == BrowserType.Edge)
            {
                totalCount--;
                // The N0 format adds group separators and no decimals, so 1234 shows as "1,234"
                // under an en-US culture.
                Title = $"Total Edge Items Found: {totalCount:N0}";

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
        }

        /// <summary>
        /// Mirrors DecrementCount: for Edge keys only, it raises the total and the named category,
        /// then refreshes the title and that category's description.
        /// </summary>
        private void IncrementCount(KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key == BrowserType.Edge)
            {
                totalCount++;
                Title = $"Total Edge Items Found: {totalCount:N0}";

                switch (changedList.Value)
                {
                    case "cookies":
                        cookieCount++;
                        SetCookiesFound();
                        break;
                    case "history":
                        historyCount++;
                        SetHistoryFound();
                        break;
                    case "cache":
                        cacheCount++;
                        SetCacheFound();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the selection to the first entry when the user goes back from a details page.
        /// </summary>
        private void DetailsBackButtonPressed()
        {
            SelectedIndex = 0;
        }

        private void ViewLoaded()
        {
            // The cookie details view is always shown first on load, which matches the
            // SetCookiesFound call at the end.
            var view = ServiceLocator.Current.GetInstance<IEdgeCookieResultsViewModel>().View;

            // The view is added only if it is not already in the region, so loading again does not
            // add a duplicate before navigating.
            if (!regionManager.Regions["EdgeResultsDetailsRegion"].Views.Contains(view))
            {
                regionManager.Regions["EdgeResultsDetailsRegion"].Add(view);
            }

            // Navigation uses the view's ToString() text as the relative URI.
            regionManager.RequestNavigate("EdgeResultsDetailsRegion", new Uri(view.ToString(), UriKind.Relative));

            // A full recount replaces any counts that events changed earlier.
            totalCount = GetResultCounts();

            // When nothing is selected, Title is left unchanged, which is empty on the first load,
            // and ResultsFound turns false.
            if (totalCount == 0)
            {
                Description = "No results found";
                ResultsFound = false;

                return;
            }

            Title = $"Total Edge Items Found: {totalCount:N0}";
            ResultsFound = true;
            
            SetCookiesFound();
        }

        /// <summary>
        /// Sets the three category fields as a side effect and returns their sum. Each category is
        /// filtered by item type, then counted only where Browser is Edge and IsSelected is true.
        /// For example, two selected Edge cookies, one unselected Edge cookie and a cookie from
        /// another browser give cookieCount 2.
        /// </summary>
        private int GetResultCounts()
        {
            var cookieItems = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCookieItem);
            cookieCount = cookieItems.Count(x => (x as BrowserCookieItem).Browser == BrowserType.Edge && (x as BrowserCookieItem).IsSelected);

            var historyItems = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserHistoryItem);
            historyCount = historyItems.Count(x => (x as BrowserHistoryItem).Browser == BrowserType.Edge && (x as BrowserHistoryItem).IsSelected);

            var cacheItems = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCacheItem);
            cacheCount = cacheItems.Count(x => (x as BrowserCacheItem).Browser == BrowserType.Edge && (x as BrowserCacheItem).IsSelected);

            return cookieCount + historyCount + cacheCount;
        }

        /// <summary>
        /// Any nonzero count shows the formatted number, and a count of exactly zero shows the
        /// "none" message. The history and cache versions below follow the same pattern.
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

        private void SetHistoryFound()
        {
            if (historyCount == 0)
            {
                Description = "No history items found";
                return;
            }

            Description = $"History Items Found: {historyCount:N0}";
        }

        private void SetCacheFound()
        {
            if (cacheCount == 0)
            {
                Description = "No cache items found";
                return;
            }

            Description = $"Cache Items Found: {cacheCount:N0}";
        }

        /// <summary>
        /// The category is found from the first PackIcon in the selected item's visual tree:
        /// CookiesOutline maps to cookies, HistoryRestore to history and CacheRefresh to cache. Any
        /// other icon kind does nothing.
        /// </summary>
        private void SelectionChanged(object selectedItem)
        {
            // A null argument returns before anything else, so no view or text changes.
            if (selectedItem == null) return;
            var icon = (selectedItem as ListBoxItem).FindVisualChildren<PackIcon>().FirstOrDefault();

            if (icon == null) return;

            switch (icon.Kind)
            {
                case PackIconKind.CookiesOutline:
                {
                    // Each case gets its details view model from the service locator, adds the
                    // view to the region if it is missing, navigates to it and shows that
                    // category's description.
                    var view = ServiceLocator.Current.GetInstance<IEdgeCookieResultsViewModel>().View;

                    if (!regionManager.Regions["EdgeResultsDetailsRegion"].Views.Contains(view))
                    {
                        regionManager.Regions["EdgeResultsDetailsRegion"].Add(view);
                    }

                    regionManager.RequestNavigate("EdgeResultsDetailsRegion", new Uri(view.ToString(), UriKind.Relative));

                    SetCookiesFound();
                    break;
                }
                case PackIconKind.HistoryRestore:
                {
                    // Same steps for the history details view, ending with the history
                    // description.
                    var view = ServiceLocator.Current.GetInstance<IEdgeHistoryResultsViewModel>().View;

                    if (!regionManager.Regions["EdgeResultsDetailsRegion"].Views.Contains(view))
                    {
                        regionManager.Regions["EdgeResultsDetailsRegion"].Add(view);
                    }

                    regionManager.RequestNavigate("EdgeResultsDetailsRegion", new Uri(view.ToString(), UriKind.Relative));

                    SetHistoryFound();
                    break;
                }
                case PackIconKind.CacheRefresh:
                {
                    // Same steps for the cache details view, ending with the cache description.
                    var view = ServiceLocator.Current.GetInstance<IEdgeCacheResultsViewModel>().View;

                    if (!regionManager.Regions["EdgeResultsDetailsRegion"].Views.Contains(view))
                    {
                        regionManager.Regions["EdgeResultsDetailsRegion"].Add(view);
                    }

                    regionManager.RequestNavigate("EdgeResultsDetailsRegion", new Uri(view.ToString(), UriKind.Relative));

                    SetCacheFound();
                    break;
                }
            }
        }
    }
}

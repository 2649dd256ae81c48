/*
 * Shows the Internet Explorer part of the privacy scan results. It counts the selected cookie,
 * history and cache items held by the scanner service, shows their total in Title and one
 * category's count in Description, and switches the detail view shown in a named region. The
 * constructor subscribes to four aggregated events. ViewLoaded recomputes the three counters and
 * shows the cookie view first. Increment and decrement events then adjust the counters and Title
 * in place, and list selection switches the detail view by the selected item's icon. Description
 * always reflects the category touched last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Wpf;
using PrivacyProtectorModule.ViewModels.Results.Cache;
using PrivacyProtectorModule.ViewModels.Results.Cookies;
using PrivacyProtectorModule.ViewModels.Results.History;
using PrivacyProtectorModule.Views.Results.ScanResults;
using Prism.Events;
using Prism.Regions;

// ReSharper disable PossibleNullReferenceException

namespace PrivacyProtectorModule.ViewModels.Results.ScanResults
{
    /// <summary>
    /// Exported to MEF under its interface, and created through the importing constructor below.
    /// </summary>
    [Export(typeof(IPrivacyProtectorInternetExplorerScanResultsViewModel))]
    public class InternetExplorerScanResultsViewModel : ViewModelBase, IPrivacyProtectorInternetExplorerScanResultsViewModel
    {
        /// <summary>
        /// Set to false only by ViewLoaded when the total is zero, and to true otherwise. Like the
        /// other properties, it raises a change notification only when the value actually differs.
        /// </summary>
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
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                // string.Equals here is an ordinal comparison, so a null-to-empty change still
                // raises a notification.
                if (string.Equals(title, value))
                {
                    return;
                }
                title = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }
                description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reset to 0 when the details back button event arrives.
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the list's selection change, which receives the selected item as its parameter.
        /// </summary>
        public Prism.Commands.DelegateCommand<object> SelectionChangedCommand
        {
            get => selectionChangedCommand;
            set
            {
                if (Equals(selectionChangedCommand, value))
                {
                    return;
                }
                selectionChangedCommand = value;
                OnPropertyChanged();
            }
        }

        private readonly IRegionManager regionManager;
        private readonly IScannerService scannerService;

        /// <summary>
        /// Per-category counts of selected Internet Explorer items. GetResultCounts overwrites all
        /// three, and the increment and decrement handlers adjust them one at a time.
        /// </summary>
        private int cookieCount;
        private int historyCount;
        private int cacheCount;
        private int totalCount;
        private bool resultsFound;
        private string title;
        private string description;
        private int selectedIndex;
        private Prism.Commands.DelegateCommand<object> selectionChangedCommand;

        [ImportingConstructor]
        public InternetExplorerScanResultsViewModel(IPrivacyProtectorInternetExplorerScanResultsView view,
                                                    IRegionManager regionManager, IEventAggregator eventAggregator,
                                                    IScannerService scannerService, ILoggingService loggingService,
                                                    IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;

            // Starting from empty strings means bindings never see null before the first load.
            Title = string.Empty;
            Description = string.Empty;

            SelectionChangedCommand = new Prism.Commands.DelegateCommand<object>(SelectionChanged);

            // Loading, count changes and the back button all arrive through the event aggregator
            // rather than direct calls.
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ViewLoaded);
            eventAggregator.GetEvent<PrivacyProtectorIncrementCountEvent>()
                            .Subscribe(IncrementCount);
            eventAggregator.GetEvent<PrivacyProtectorDecrementCountEvent>()
                            .Subscribe(DecrementCount);
            eventAggregator.GetEvent<DetailsBackButtonPressedEvent>().Subscribe(DetailsBackButtonPressed);
        }

        /// <summary>
        /// Ignores events for other browsers. For Internet Explorer, the total and Title always
        /// change, and an unrecognised category string leaves the three counters untouched.
        /// Example: total 5 and cookies 3 with ("cookies") give total 4, cookies 2 and Description
        /// "Cookie Items Found: 2".
        /// </summary>
        private void DecrementCount(KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key == BrowserType.InternetExplorer)
            {
                totalCount--;
                Title = $"Total Internet Explorer Items Found: {totalCount:N0}";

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
        /// Mirror of DecrementCount. Example: total 0 and cache 0 with ("cache") give Title "Total
        /// Internet Explorer Items Found: 1" and Description "Cache Items Found: 1".
        /// </summary>
        private void IncrementCount(KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key == BrowserType.InternetExplorer)
            {
                totalCount++;
                // N0 formats with group separators and no decimals in the current culture, for
                // example 1234 becomes "1,234" under en-US.
                Title = $"Total Internet Explorer Items Found: {totalCount:N0}";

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
        /// Returns the list selection to its first entry.
        /// </summary>
        private void DetailsBackButtonPressed()
        {
            SelectedIndex = 0;
        }

        /// <summary>
        /// Puts the cookie detail view into the region and navigates to it, then recomputes every
        /// counter from the scanner results. The cookie view is shown even when nothing was found.
        /// </summary>
        private void ViewLoaded()
        {
            var cookieResultsView = ServiceLocator.Current.GetInstance<IInternetExplorerCookieResultsViewModel>().View;
            // The Contains check means repeated loads add the same view instance only once.
            if (!regionManager.Regions["InternetExplorerResultsDetailsRegion"].Views.Contains(cookieResultsView))
            {
                regionManager.Regions["InternetExplorerResultsDetailsRegion"].Add(cookieResultsView);
            }
            // The view's ToString() text serves as the relative navigation target within the
            // region.
            regionManager.RequestNavigate("InternetExplorerResultsDetailsRegion", new Uri(cookieResultsView.ToString(), UriKind.Relative));

            totalCount = GetResultCounts();

            // On a zero total, Title keeps whatever value it already had and no category
            // description is set.
            if (totalCount == 0)
            {
                Description = "No results found";
                ResultsFound = false;
                return;
            }

            Title = $"Total Internet Explorer Items Found: {totalCount:N0}";

            ResultsFound = true;

            // The description starts on cookies to match the cookie view shown above.
            SetCookiesFound();
        }

        /// <summary>
        /// Counts only items whose Browser is Internet Explorer and whose IsSelected is true. It
        /// stores the three counts in fields and returns their sum. Example: 2 selected and 1
        /// unselected IE cookies, 4 selected IE history items and no cache items give cookieCount
        /// 2, historyCount 4, cacheCount 0, and a return value of 6. Each category makes its own
        /// pass over the full result list.
        /// </summary>
        private int GetResultCounts()
        {
            var cookies = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCookieItem);
            cookieCount = cookies.Count(x => (x as BrowserCookieItem).Browser == BrowserType.InternetExplorer && (x as BrowserCookieItem).IsSelected);
            var history = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserHistoryItem);
            historyCount = history.Count(x => (x as BrowserHistoryItem).Browser == BrowserType.InternetExplorer && (x as BrowserHistoryItem).IsSelected);
            var cacheItems =
                scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCacheItem);
            cacheCount = cacheItems.Count(x => (x as BrowserCacheItem).Browser == BrowserType.InternetExplorer && (x as BrowserCacheItem).IsSelected);

            return cookieCount + historyCount + cacheCount;
        }

        /// <summary>
        /// Zero gives a fixed message. Otherwise the count is formatted like the title.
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
        /// Same pattern as SetCookiesFound, for history items.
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
        /// Same pattern as SetCookiesFound, for cache items.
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

        /// <summary>
        /// A null selection is ignored. Otherwise the selected ListBoxItem is searched for its
        /// first PackIcon, and the icon's kind, not the item's position, picks the category.
        /// </summary>
        private void SelectionChanged(object selectedItem)
        {
            if (selectedItem == null)
            {
                return;
            }

            var icon = (selectedItem as System.Windows.Controls.ListBoxItem).FindVisualChildren<PackIcon>().FirstOrDefault();
            // An item without an icon, or with any other icon kind, leaves the view and
            // Description unchanged.
            if (icon != null)
            {
                switch (icon.Kind)
                {
                    // Each case adds its view to the region once, navigates to it, and then sets
                    // Description to that category's count.
                    case PackIconKind.Cookie:
                        var cookieView =
                            ServiceLocator.Current.GetInstance<IInternetExplorerCookieResultsViewModel>().View;
                        if (!regionManager.Regions["InternetExplorerResultsDetailsRegion"]
                                          .Views.Contains(cookieView))
                        {
                            regionManager.Regions["InternetExplorerResultsDetailsRegion"].Add(cookieView);
                        }
                        regionManager.RequestNavigate("InternetExplorerResultsDetailsRegion",
                                                      new Uri(cookieView.ToString(), UriKind.Relative));
                        SetCookiesFound();
                        break;

                    case PackIconKind.History:
                        var historyView =
                            ServiceLocator.Current.GetInstance<IInternetExplorerHistoryResultsViewModel>()
                                          .View;
                        if (!regionManager.Regions["InternetExplorerResultsDetailsRegion"]
                                          .Views.Contains(historyView))
                        {
                            regionManager.Regions["InternetExplorerResultsDetailsRegion"].Add(historyView);
                        }
                        regionManager.RequestNavigate("InternetExplorerResultsDetailsRegion",
                                                      new Uri(historyView.ToString(), UriKind.Relative));
                        SetHistoryFound();
                        break;

                    // The Database icon marks the cache entry.
                    case PackIconKind.Database:
                        var cacheView =
                            ServiceLocator.Current.GetInstance<IInternetExplorerCacheResultsViewModel>().View;
                        if (!regionManager.Regions["InternetExplorerResultsDetailsRegion"]
                                          .Views.Contains(cacheView))
                        {
                            regionManager.Regions["InternetExplorerResultsDetailsRegion"].Add(cacheView);
                        }
                        regionManager.RequestNavigate("InternetExplorerResultsDetailsRegion",
                                                      new Uri(cacheView.ToString(), UriKind.Relative));
                        SetCacheFound();
                        break;
                }
            }
        }
    }
}

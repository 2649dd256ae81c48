/*
 * Drives a Firefox results screen that shows a total count of selected Firefox privacy items and a
 * description for one category (cookies, history or cache), while swapping the matching details
 * view into the "FirefoxResultsDetailsRegion" region. Everything runs from event subscriptions
 * made in the constructor. When the results view loads, the cookie details view is shown and the
 * counts are rebuilt from the scanner service's results. Increment and decrement events then
 * adjust those counters one at a time. List selection picks a details view by the icon inside the
 * chosen item. Because ViewLoaded recounts from scratch, count events handled before it are
 * overwritten.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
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
using Optimizer.Infrastructure.Contracts.ScanResults;
using PrivacyProtectorModule.ViewModels.Results.Cache;
using PrivacyProtectorModule.ViewModels.Results.Cookies;
using PrivacyProtectorModule.ViewModels.Results.History;
using PrivacyProtectorModule.Views.Results.ScanResults;

#endregion

namespace PrivacyProtectorModule.ViewModels.Results.ScanResults
{
    /// <summary>
    /// MEF exports this class under the view-model interface, and the importing constructor
    /// receives the view and the services.
    /// </summary>
    [Export(typeof (IPrivacyProtectorFirefoxScanResultsViewModel))]
    public class FirefoxScanResultsViewModel : ViewModelBase, IPrivacyProtectorFirefoxScanResultsViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IScannerService scannerService;

        /// <summary>
        /// Title and Description start empty and stay so until ViewLoaded or a count event sets
        /// them; the four subscriptions are the only way the counters change.
        /// </summary>
        [ImportingConstructor]
        public FirefoxScanResultsViewModel(IPrivacyProtectorFirefoxScanResultsView view, IRegionManager regionManager,
            IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;
            Title = string.Empty;
            Description = string.Empty;
            SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ViewLoaded);
            eventAggregator.GetEvent<PrivacyProtectorIncrementCountEvent>().Subscribe(IncrementCount);
            eventAggregator.GetEvent<PrivacyProtectorDecrementCountEvent>().Subscribe(DecrementCount);
            eventAggregator.GetEvent<DetailsBackButtonPressedEvent>().Subscribe(DetailsBackButtonPressed);
        }

        /// <summary>
        /// Per-category counts of selected Firefox items, with totalCount as the running total; a
        /// count event whose Value is not "cookies", "history" or "cache" changes only totalCount.
        /// </summary>
        private int cookieCount;
        private int historyCount;
        private int cacheCount;
        private int totalCount;
        private bool resultsFound;
        private string title;
        private string description;
        private int selectedIndex;
        private DelegateCommand<object> selectionChangedCommand;


        /// <summary>
        /// Set false by ViewLoaded when it counts zero, otherwise true; the increment and decrement
        /// handlers never change it.
        /// </summary>
        public bool ResultsFound
        {
            get { return resultsFound; }
            set
            {
                if (resultsFound == value) return;
                resultsFound = value;
                OnPropertyChanged("ResultsFound");
            }
        }

        /// <summary>
        /// On a zero count ViewLoaded does not touch Title, so it keeps its previous text, which is
        /// empty on first load.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Reset to 0 when the details back button event arrives.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Bound to list selection; it receives the selected item and passes it to
        /// SelectionChanged.
        /// </summary>
        public DelegateCommand<object> SelectionChangedCommand
        {
            get { return selectionChangedCommand; }
            set
            {
                if (Equals(selectionChangedCommand, value)) return;
                selectionChangedCommand = value;
                OnPropertyChanged("SelectionChangedCommand");
            }
        }

        /// <summary>
        /// Events for other browsers are ignored; Title is refreshed before the category counter,
        /// so the total always updates even for an unknown category.
        /// </summary>
        private void DecrementCount(KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key == BrowserType.Firefox)
            {
                totalCount--;
                Title = string.Format("Total Firefox Items Found: {0:N0}", totalCount);

                // Description switches to the changed category even if another category was being
                // shown. Example: total 5, cookies 2, event (Firefox, "cookies") gives total 4,
                // cookies 1 and "Cookie Items Found: 1".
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
        /// Mirror of DecrementCount; an event (Firefox, "cache") with cache at 0 moves the
        /// Description from "No cache items found" to "Cache Items Found: 1".
        /// </summary>
        private void IncrementCount(KeyValuePair<BrowserType, string> changedList)
        {
            if (changedList.Key == BrowserType.Firefox)
            {
                totalCount++;
                Title = string.Format("Total Firefox Items Found: {0:N0}", totalCount);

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
        /// Sending the list back to its first entry keeps the selection in step with the details
        /// region.
        /// </summary>
        private void DetailsBackButtonPressed()
        {
            SelectedIndex = 0;
        }

        /// <summary>
        /// The cookie view is the default details view; the Contains check keeps a repeated load
        /// from adding it to the region twice.
        /// </summary>
        private void ViewLoaded()
        {
            var view = ServiceLocator.Current.GetInstance<IFirefoxCookieResultsViewModel>().View;
            if (!regionManager.Regions["FirefoxResultsDetailsRegion"].Views.Contains(view))
            {
                regionManager.Regions["FirefoxResultsDetailsRegion"].Add(view);
            }
            // Navigation targets the view by its ToString value as a relative URI, so that value
            // must match how the region names the view.
            regionManager.RequestNavigate("FirefoxResultsDetailsRegion", new Uri(view.ToString(), UriKind.Relative));

            // Recounting replaces any counts built up by earlier increment and decrement events.
            totalCount = GetResultCounts();
            // With nothing found, only Description changes and ResultsFound becomes false; the
            // cookie view has already been navigated to above.
            if (totalCount == 0)
            {
                Description = "No results found";
                ResultsFound = false;
                return;
            }

            Title = string.Format("Total Firefox Items Found: {0:N0}", totalCount);
            ResultsFound = true;
            // Cookies are described first to match the cookie view just shown.
            SetCookiesFound();
        }

        /// <summary>
        /// Each query filters the shared scan results by item type, then counts only Firefox items
        /// marked IsSelected. Example: three Firefox cookies with two selected plus one selected
        /// cookie from another browser give cookieCount 2.
        /// </summary>
        private int GetResultCounts()
        {
            var output = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCookieItem);
            cookieCount = output.Count(x => ((BrowserCookieItem)x).Browser == BrowserType.Firefox &&
                ((BrowserCookieItem)x).IsSelected);

            output = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserHistoryItem);
            historyCount = output.Count(x => ((BrowserHistoryItem)x).Browser == BrowserType.Firefox &&
                ((BrowserHistoryItem)x).IsSelected);

            output = scannerService.PrivacyProtectorScanResults.Where(x => x is BrowserCacheItem);
            cacheCount = output.Count(x => ((BrowserCacheItem)x).Browser == BrowserType.Firefox &&
                ((BrowserCacheItem)x).IsSelected);

            return cookieCount + historyCount + cacheCount;
        }

        /// <summary>
        /// The N0 format adds culture-specific group separators, so 1234 shows as "1,234" under an
        /// English culture.
        /// </summary>
        private void SetCookiesFound()
        {
            if (cookieCount == 0)
            {
                Description = "No cookies found";
                return;
            }
            Description = string.Format("Cookie Items Found: {0:N0}", cookieCount);

        }

        /// <summary>
        /// Same pattern as SetCookiesFound, driven by historyCount.
        /// </summary>
        private void SetHistoryFound()
        {
            if (historyCount == 0)
            {
                Description = "No history items found";
                return;
            }
            Description = string.Format("History Items Found: {0:N0}", historyCount);
        }

        /// <summary>
        /// Same pattern as SetCookiesFound, driven by cacheCount.
        /// </summary>
        private void SetCacheFound()
        {
            if (cacheCount == 0)
            {
                Description = "No cache items found";
                return;
            }
            Description = string.Format("Cache Items Found: {0:N0}", cacheCount);
        }

        /// <summary>
        /// The category is found from the first PackIcon in the selected item's visual tree; a null
        /// item or an item with no icon leaves the region and Description unchanged.
        /// </summary>
        private void SelectionChanged(object selectedItem)
        {
            if (selectedItem == null) return;
            var packIcon = (selectedItem as ListBoxItem).FindVisualChildren<PackIcon>().FirstOrDefault();
            if (packIcon == null) return;

            switch (packIcon.Kind)
            {
                // Each case adds its view to the region once, navigates to it, and then shows that
                // category's description.
                case PackIconKind.Cookie:
                    var cookieView = ServiceLocator.Current.GetInstance<IFirefoxCookieResultsViewModel>().View;
                    if (!regionManager.Regions["FirefoxResultsDetailsRegion"].Views.Contains(cookieView))
                    {
                        regionManager.Regions["FirefoxResultsDetailsRegion"].Add(cookieView);
                    }
                    regionManager.RequestNavigate("FirefoxResultsDetailsRegion", new Uri(cookieView.ToString(), UriKind.Relative));
                    SetCookiesFound();
                    break;
                case PackIconKind.History:
                    var historyView = ServiceLocator.Current.GetInstance<IFirefoxHistoryResultsViewModel>().View;
                    if (!regionManager.Regions["FirefoxResultsDetailsRegion"].Views.Contains(historyView))
                    {
                        // Unlike the cookie view, history and cache are added with Prism's
                        // createRegionManagerScope set to true, giving each one its own scoped
                        // region manager.
                        regionManager.Regions["FirefoxResultsDetailsRegion"].Add(historyView, null, true);
                    }
                    regionManager.RequestNavigate("FirefoxResultsDetailsRegion", new Uri(historyView.ToString(), UriKind.Relative));
                    SetHistoryFound();
                    break;
                // The Database icon marks the cache entry.
                case PackIconKind.Database:
                    var cacheView = ServiceLocator.Current.GetInstance<IFirefoxCacheResultsViewModel>().View;
                    if (!regionManager.Regions["FirefoxResultsDetailsRegion"].Views.Contains(cacheView))
                    {
                        regionManager.Regions["FirefoxResultsDetailsRegion"].Add(cacheView, null, true);
                    }
                    regionManager.RequestNavigate("FirefoxResultsDetailsRegion", new Uri(cacheView.ToString(), UriKind.Relative));
                    SetCacheFound();
                    break;
            }
        }
    }
}

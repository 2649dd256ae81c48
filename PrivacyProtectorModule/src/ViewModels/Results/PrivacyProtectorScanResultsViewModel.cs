/*
 * Drives the browser cleanup results screen. It keeps per-browser item counts, a total, tool tips
 * and a heading, and switches "PrivacyProtectorResultsRegion" between the Chrome, Firefox,
 * Internet Explorer and Edge result views. The constructor reads which browsers are enabled from
 * the scanner service's settings and subscribes to aggregator events. ScanCompleted then builds
 * counts and region views from the scanner's result list, and the increment and decrement events
 * adjust counts and the total one item at a time afterwards. User picks arrive through
 * SelectionChangedCommand, which maps the clicked item's text to a browser view or to going back
 * in "ContentRegion". SetSelectedItem is shared by scan completion and the back action, and it
 * favours the first enabled browser in the order Chrome, Firefox, Internet Explorer, Edge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using ObriNo.Business.Models;
using ObriNo.Business.Models.Settings.Browsers;
using PrivacyProtectorModule.Views.Results;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using PrivacyProtectorModule.ViewModels.Results.ScanResults;

namespace PrivacyProtectorModule.ViewModels.Results
{
    /// <summary>
    /// Exported under the interface through MEF, which calls the ImportingConstructor below with
    /// the view and services.
    /// </summary>
    [Export(typeof(IPrivacyProtectorScanResultsViewModel))]
    internal class PrivacyProtectorScanResultsViewModel : ViewModelBase, IPrivacyProtectorScanResultsViewModel
    {
        /// <summary>
        /// Used to add result views to "PrivacyProtectorResultsRegion", to navigate inside that
        /// region, and to step back in the "ContentRegion" journal.
        /// </summary>
        private readonly IRegionManager regionManager;
        /// <summary>
        /// The event aggregator
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Supplies the browser settings read for the enabled flags, and
        /// PrivacyProtectorScanResults, the list that ScanCompleted counts.
        /// </summary>
        private readonly IScannerService scannerService;
        /// <summary>
        /// Per-browser item counts. ScanCompleted sets them from the scan results, the increment
        /// and decrement events move them by one, and each change rewrites the matching tool tip.
        /// </summary>
        private int chromeCount;
        private int firefoxCount;
        private int internetExplorerCount;
        private int edgeCount;
        /// <summary>
        /// Set when "Back to Results" is chosen, so the very next SelectionChanged call is ignored;
        /// that call also clears the flag again.
        /// </summary>
        private bool backButtonPressed;
        /// <summary>
        /// Item count shown in Title. It is set from the result list on scan completion, then
        /// changed by one through the total events, independently of the per-browser counts.
        /// </summary>
        private int totalResults;
        private string title;
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison skips the notification when the text is unchanged; two nulls
                // compare equal, so setting null twice raises nothing.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Holds whether Chrome is enabled in the scanner settings. It decides whether Chrome's
        /// view is added, whether its entry reacts to clicks, and whether it gets a count or "Scan
        /// Disabled" as tool tip. The Firefox, Internet Explorer and Edge flags below play the same
        /// role.
        /// </summary>
        private bool chromeResultsEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether [Chrome results enabled].
        /// </summary>
        /// <value><c>true</c> if [Chrome results enabled]; otherwise, <c>false</c>.</value>
        public bool ChromeResultsEnabled
        {
            get => chromeResultsEnabled;
            set
            {
                if (chromeResultsEnabled == value) return;
                chromeResultsEnabled = value;
                OnPropertyChanged(nameof(ChromeResultsEnabled));
            }
        }

        /// <summary>
        /// Selection flags for the four browser entries. Only SetSelectedItem writes them, and when
        /// it selects a browser it sets exactly one of them to true.
        /// </summary>
        private bool chromeSelected;
        /// <summary>
        /// Gets or sets a value indicating whether [Chrome selected].
        /// </summary>
        /// <value><c>true</c> if [Chrome selected]; otherwise, <c>false</c>.</value>
        public bool ChromeSelected
        {
            get => chromeSelected;
            set
            {
                if (chromeSelected == value) return;
                chromeSelected = value;
                OnPropertyChanged(nameof(ChromeSelected));
            }
        }

        private string chromeToolTip;
        /// <summary>
        /// Gets or sets the Chrome tool tip.
        /// </summary>
        /// <value>The Chrome tool tip.</value>
        public string ChromeToolTip
        {
            get => chromeToolTip;
            set
            {
                if (string.Equals(chromeToolTip, value, StringComparison.Ordinal)) return;
                chromeToolTip = value;
                OnPropertyChanged(nameof(ChromeToolTip));
            }
        }

        private bool firefoxResultsEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether [Firefox results enabled].
        /// </summary>
        /// <value><c>true</c> if [Firefox results enabled]; otherwise, <c>false</c>.</value>
        public bool FirefoxResultsEnabled
        {
            get => firefoxResultsEnabled;
            set
            {
                if (firefoxResultsEnabled == value) return;
                firefoxResultsEnabled = value;
                OnPropertyChanged(nameof(FirefoxResultsEnabled));
            }
        }

        private bool firefoxSelected;
        /// <summary>
        /// Gets or sets a value indicating whether [Firefox selected].
        /// </summary>
        /// <value><c>true</c> if [Firefox selected]; otherwise, <c>false</c>.</value>
        public bool FirefoxSelected
        {
            get => firefoxSelected;
            set
            {
                if (firefoxSelected == value) return;
                firefoxSelected = value;
                OnPropertyChanged(nameof(FirefoxSelected));
            }
        }

        private string firefoxToolTip;
        /// <summary>
        /// Gets or sets the Firefox tool tip.
        /// </summary>
        /// <value>The Firefox tool tip.</value>
        public string FirefoxToolTip
        {
            get => firefoxToolTip;
            set
            {
                if (string.Equals(firefoxToolTip, value, StringComparison.Ordinal)) return;
                firefoxToolTip = value;
                OnPropertyChanged(nameof(FirefoxToolTip));
            }
        }

        private bool internetExplorerEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether [Internet Explorer enabled].
        /// </summary>
        /// <value><c>true</c> if [Internet Explorer enabled]; otherwise, <c>false</c>.</value>
        public bool InternetExplorerEnabled
        {
            get => internetExplorerEnabled;
            set
            {
                if (internetExplorerEnabled == value) return;
                internetExplorerEnabled = value;
                OnPropertyChanged(nameof(InternetExplorerEnabled));
            }
        }

        private bool internetExplorerSelected;
        /// <summary>
        /// Gets or sets a value indicating whether [Internet Explorer selected].
        /// </summary>
        /// <value><c>true</c> if [Internet Explorer selected]; otherwise, <c>false</c>.</value>
        public bool InternetExplorerSelected
        {
            get => internetExplorerSelected;
            set
            {
                if (internetExplorerSelected == value) return;
                internetExplorerSelected = value;
                OnPropertyChanged(nameof(InternetExplorerSelected));
            }
        }

        private string internetExplorerToolTip;
        /// <summary>
        /// Gets or sets the Internet Explorer tool tip.
        /// </summary>
        /// <value>The Internet Explorer tool tip.</value>
        public string InternetExplorerToolTip
        {
            get => internetExplorerToolTip;
            set
            {
                if (string.Equals(internetExplorerToolTip, value, StringComparison.Ordinal)) return;
                internetExplorerToolTip = value;
                OnPropertyChanged(nameof(InternetExplorerToolTip));
            }
        }

        private bool edgeResultsEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether [Edge results enabled].
        /// </summary>
        /// <value><c>true</c> if [Edge results enabled]; otherwise, <c>false</c>.</value>
        public bool EdgeResultsEnabled
        {
            get => edgeResultsEnabled;
            set
            {
                if (edgeResultsEnabled == value) return;
                edgeResultsEnabled = value;
                OnPropertyChanged(nameof(EdgeResultsEnabled));
            }
        }

        private bool edgeSelected;
        /// <summary>
        /// Gets or sets a value indicating whether [Edge selected].
        /// </summary>
        /// <value><c>true</c> if [Edge selected]; otherwise, <c>false</c>.</value>
        public bool EdgeSelected
        {
            get => edgeSelected;
            set
            {
                if (edgeSelected == value) return;
                edgeSelected = value;
                OnPropertyChanged(nameof(EdgeSelected));
            }
        }

        private string edgeToolTip;
        /// <summary>
        /// Gets or sets the Edge tool tip.
        /// </summary>
        /// <value>The Edge tool tip.</value>
        public string EdgeToolTip
        {
            get => edgeToolTip;
            set
            {
                if (string.Equals(edgeToolTip, value, StringComparison.Ordinal)) return;
                edgeToolTip = value;
                OnPropertyChanged(nameof(EdgeToolTip));
            }
        }

        /// <summary>
        /// Index of the chosen entry. SetSelectedItem uses 1 for Chrome, 2 for Firefox, 3 for
        /// Internet Explorer and 4 for Edge, and the constructor starts at 1.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Gets or sets the index of the selected.
        /// </summary>
        /// <value>The index of the selected.</value>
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

        private DelegateCommand<object> selectionChangedCommand;
        /// <summary>
        /// Command that carries the selected list item to SelectionChanged; it is created once in
        /// the constructor.
        /// </summary>
        public DelegateCommand<object> SelectionChangedCommand
        {
            get
            {
                return selectionChangedCommand;
            }
            set
            {
                if (Equals(selectionChangedCommand, value)) return;
                selectionChangedCommand = value;
                OnPropertyChanged(nameof(SelectionChangedCommand));
            }
        }

        [ImportingConstructor]
        public PrivacyProtectorScanResultsViewModel(IPrivacyProtectorScanResultsView view, IRegionManager regionManager,
            ILoggingService loggingService, IEventAggregator eventAggregator, IScannerService scannerService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.scannerService = scannerService;
            // The settings objects must be of these concrete types, because the result of each
            // as-cast is dereferenced directly to read IsEnabled.
            ChromeResultsEnabled = (scannerService.PrivacyProtectorChromeSettings as PrivacyProtectorChromeSettings).IsEnabled;
            // Tool tips start empty. UpdateToolTips, called right after, replaces only the
            // disabled ones with "Scan Disabled", so enabled browsers show nothing until counts
            // arrive.
            ChromeToolTip = string.Empty;
            FirefoxResultsEnabled = (scannerService.PrivacyProtectorFirefoxSettings as PrivacyProtectorFirefoxSettings).IsEnabled;
            FirefoxToolTip = string.Empty;
            InternetExplorerEnabled = (scannerService.PrivacyProtectorInternetExplorerSettings as PrivacyProtectorInternetExplorerSettings).IsEnabled;
            InternetExplorerToolTip = string.Empty;
            EdgeResultsEnabled = (scannerService.PrivacyProtectorEdgeSettings as PrivacyProtectorEdgeSettings).IsEnabled;
            EdgeToolTip = string.Empty;
            UpdateToolTips();
            // Same value SetSelectedItem uses for Chrome.
            SelectedIndex = 1;
            SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);
            // ScanCompleted receives completions for every module and filters them by key. The
            // count events carry a browser key plus a string that is not used here, and the total
            // events carry no payload.
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
            eventAggregator.GetEvent<PrivacyProtectorIncrementCountEvent>().Subscribe(IncrementCounts);
            eventAggregator.GetEvent<PrivacyProtectorDecrementCountEvent>().Subscribe(DecrementCounts);
            eventAggregator.GetEvent<IncrementScanResultTotalEvent>().Subscribe(IncrementTotal);
            eventAggregator.GetEvent<DecrementScanResultTotalEvent>().Subscribe(DecrementTotal);
        }

        /// <summary>
        /// Moves the total by one and rewrites Title; for example, a total of 12 followed by a
        /// decrement gives "Browser Cleanup Results (11 Total Items)".
        /// </summary>
        private void DecrementTotal()
        {
            --totalResults;
            UpdateTitle();
        }

        private void IncrementTotal()
        {
            ++totalResults;
            UpdateTitle();
        }

        /// <summary>
        /// Only the browser key of the pair matters; its string value is ignored.
        /// </summary>
        private void DecrementCounts(KeyValuePair<BrowserType, string> changedList) => DecrementCounts(changedList.Key);

        private void IncrementCounts(KeyValuePair<BrowserType, string> changedList) => IncrementCounts(changedList.Key);

        /// <summary>
        /// Lowers one browser's count and refreshes its tool tip; a browser type outside the four
        /// cases changes nothing. With chromeCount at 3, a Chrome decrement gives "2 Items Found".
        /// </summary>
        private void DecrementCounts(BrowserType browser)
        {
            switch (browser)
            {
                case BrowserType.Chrome:
                    --chromeCount;
                    ChromeToolTip = string.Format("{0:N0} Items Found", chromeCount);
                    break;
                case BrowserType.Firefox:
                    --firefoxCount;
                    FirefoxToolTip = string.Format("{0:N0} Items Found", firefoxCount);
                    break;
                case BrowserType.InternetExplorer:
                    --internetExplorerCount;
                    InternetExplorerToolTip = string.Format("{0:N0} Items Found", internetExplorerCount);
                    break;
                case BrowserType.Edge:
                    --edgeCount;
                    EdgeToolTip = string.Format("{0:N0} Items Found", edgeCount);
                    break;
            }
        }

        /// <summary>
        /// Mirror of DecrementCounts. A Firefox increment with firefoxCount at 999 gives "1,000
        /// Items Found" under a culture that groups thousands with commas, since N0 follows the
        /// current culture.
        /// </summary>
        private void IncrementCounts(BrowserType browser)
        {
            switch (browser)
            {
                case BrowserType.Chrome:
                    ++chromeCount;
                    ChromeToolTip = string.Format("{0:N0} Items Found", chromeCount);
                    break;
                case BrowserType.Firefox:
                    ++firefoxCount;
                    FirefoxToolTip = string.Format("{0:N0} Items Found", firefoxCount);
                    break;
                case BrowserType.InternetExplorer:
                    ++internetExplorerCount;
                    InternetExplorerToolTip = string.Format("{0:N0} Items Found", internetExplorerCount);
                    break;
                case BrowserType.Edge:
                    ++edgeCount;
                    EdgeToolTip = string.Format("{0:N0} Items Found", edgeCount);
                    break;
            }
        }

        /// <summary>
        /// Picks the first enabled browser in the order Chrome, Firefox, Internet Explorer, Edge.
        /// It marks that browser selected, sets the matching index and shows its view in
        /// "PrivacyProtectorResultsRegion". If Firefox and Edge are enabled but Chrome is not,
        /// Firefox is chosen with index 2.
        /// </summary>
        private void SetSelectedItem()
        {
            if (ChromeResultsEnabled)
            {
                SelectedIndex = 1;
                ChromeSelected = true;
                FirefoxSelected = false;
                InternetExplorerSelected = false;
                EdgeSelected = false;
                // The result view model is fetched from the service locator on each call, and its
                // View is what gets added and navigated to.
                IView view = ServiceLocator.Current.GetInstance<IPrivacyProtectorChromeScanResultsViewModel>().View;
                // The Contains check keeps a single instance of the view in the region, even
                // though this runs after every scan and every back action.
                if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(view))
                    regionManager.Regions["PrivacyProtectorResultsRegion"].Add(view);
                // The navigation target is a relative URI built from the view's ToString() text.
                regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                    new Uri(view.ToString(), UriKind.Relative));
            }
            else if (FirefoxResultsEnabled)
            {
                SelectedIndex = 2;
                ChromeSelected = false;
                FirefoxSelected = true;
                InternetExplorerSelected = false;
                EdgeSelected = false;
                IView view = ServiceLocator.Current.GetInstance<IPrivacyProtectorFirefoxScanResultsViewModel>().View;
                if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(view))
                    regionManager.Regions["PrivacyProtectorResultsRegion"].Add(view);
                regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                    new Uri(view.ToString(), UriKind.Relative));
            }
            else if (InternetExplorerEnabled)
            {
                SelectedIndex = 3;
                ChromeSelected = false;
                FirefoxSelected = false;
                InternetExplorerSelected = true;
                EdgeSelected = false;
                IView view = ServiceLocator.Current.GetInstance<IPrivacyProtectorInternetExplorerScanResultsViewModel>().View;
                if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(view))
                    regionManager.Regions["PrivacyProtectorResultsRegion"].Add(view);
                regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                    new Uri(view.ToString(), UriKind.Relative));
            }
            else
            {
                // With no browser enabled, nothing is selected: the flags and index keep their old
                // values and no navigation happens.
                if (!EdgeResultsEnabled) return;
                SelectedIndex = 4;
                ChromeSelected = false;
                FirefoxSelected = false;
                InternetExplorerSelected = false;
                EdgeSelected = true;
                IView view = ServiceLocator.Current.GetInstance<IPrivacyProtectorEdgeScanResultsViewModel>().View;
                if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(view))
                    regionManager.Regions["PrivacyProtectorResultsRegion"].Add(view);
                regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                    new Uri(view.ToString(), UriKind.Relative));
            }
        }

        /// <summary>
        /// Handles the end of a scan. It ignores other modules and moves to the UI thread if
        /// needed. When results exist, it fills counts, tool tips, title and the region's views,
        /// then announces that the view is loaded.
        /// </summary>
        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key != "PrivacyProtectorModule")
                return;
            // A cancelled scan reports from its worker thread; the views and regions belong to the UI thread.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => ScanCompleted(completedScan));
                return;
            }
            // An empty result list leaves title, counts and views as they were.
            if (!scannerService.PrivacyProtectorScanResults.Any())
                return;
            // If any entry is a SkippedScan, the whole result is left unshown: there is no
            // selection, no count update and no ScanResultsViewLoadedEvent.
            if (scannerService.PrivacyProtectorScanResults
                .Any(r => r is SkippedScan))
                return;
            // Navigation to the first enabled browser happens before the counts are computed. Its
            // view is added here, so the loop below finds it already present.
            SetSelectedItem();
            // Every result must be a BrowserItemBase; otherwise Cast throws InvalidCastException
            // while ToList enumerates.
            List<BrowserItemBase> list = scannerService.PrivacyProtectorScanResults
                .Cast<BrowserItemBase>()
                .ToList();
            // The total counts all entries, including any whose browser is none of the four, so it
            // can exceed the sum of the per-browser counts.
            totalResults = list.Count;
            UpdateTitle();
            // Example: 5 results, 3 Chrome and 2 Edge, give a total of 5. Chrome shows "3 Items
            // Found", Edge "2 Items Found", and Firefox and Internet Explorer "0 Items Found".
            chromeCount = list.Count(
                r => r.Browser == BrowserType.Chrome);
            // All four tool tips are written here, including those of browsers whose tool tip read
            // "Scan Disabled". OnNavigatedTo applies UpdateToolTips again.
            ChromeToolTip = string.Format("{0:N0} Items Found", chromeCount);
            firefoxCount = list.Count(
                r => r.Browser == BrowserType.Firefox);
            FirefoxToolTip = string.Format("{0:N0} Items Found", firefoxCount);
            internetExplorerCount = list.Count(
                r => r.Browser == BrowserType.InternetExplorer);
            InternetExplorerToolTip = string.Format("{0:N0} Items Found", internetExplorerCount);
            edgeCount = list.Count(
                r => r.Browser == BrowserType.Edge);
            EdgeToolTip = string.Format("{0:N0} Items Found", edgeCount);
            // Only enabled browsers get their views placed in the region. Disabled ones can't be
            // reached from SelectionChanged either, because its cases check the same flags.
            var viewList = new List<IView>();
            if (ChromeResultsEnabled)
                viewList.Add(ServiceLocator.Current.GetInstance<IPrivacyProtectorChromeScanResultsViewModel>().View);
            if (FirefoxResultsEnabled)
                viewList.Add(ServiceLocator.Current.GetInstance<IPrivacyProtectorFirefoxScanResultsViewModel>().View);
            if (InternetExplorerEnabled)
                viewList.Add(ServiceLocator.Current.GetInstance<IPrivacyProtectorInternetExplorerScanResultsViewModel>().View);
            if (EdgeResultsEnabled)
                viewList.Add(ServiceLocator.Current.GetInstance<IPrivacyProtectorEdgeScanResultsViewModel>().View);
            foreach (IView view in viewList)
            {
                if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(view))
                    regionManager.Regions["PrivacyProtectorResultsRegion"].Add(view);
            }
            // Published only on this full path, after the views are in place, and not on the early
            // returns above.
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Publish();
        }

        private void UpdateTitle()
        {
            // N0 gives grouped whole numbers; a total of 1500 shows as "Browser Cleanup Results
            // (1,500 Total Items)" under comma grouping.
            Title = string.Format("Browser Cleanup Results ({0:N0} Total Items)", totalResults);
        }

        /// <summary>
        /// Touches disabled browsers only; an enabled browser keeps whatever tool tip it had,
        /// whether empty or a count.
        /// </summary>
        private void UpdateToolTips()
        {
            if (!ChromeResultsEnabled)
                ChromeToolTip = "Scan Disabled";
            if (!FirefoxResultsEnabled)
                FirefoxToolTip = "Scan Disabled";
            if (!InternetExplorerEnabled)
                InternetExplorerToolTip = "Scan Disabled";
            if (!EdgeResultsEnabled)
                EdgeToolTip = "Scan Disabled";
        }

        /// <summary>
        /// Runs for each selection change from the list; the first TextBlock text inside the
        /// ListBoxItem decides the action.
        /// </summary>
        private void SelectionChanged(object selectedItem)
        {
            // Skips the one selection change that follows a back action, then lets the next one be
            // handled normally.
            if (backButtonPressed)
            {
                backButtonPressed = false;
            }
            else
            {
                string text;
                // No TextBlock, or one with null text, leaves nothing to act on.
                if ((text = WpfHelpers.FindVisualChildren<System.Windows.Controls.TextBlock>(selectedItem as System.Windows.Controls.ListBoxItem).FirstOrDefault()?.Text) == null)
                    return;
                switch (text)
                {
                    // Order matters here. Listeners hear of the back press first, SetSelectedItem
                    // then resets the selection to the first enabled browser, and finally the
                    // content region returns to its previous journal entry.
                    case "Back to Results":
                        backButtonPressed = true;
                        eventAggregator.GetEvent<DetailsBackButtonPressedEvent>().Publish();
                        SetSelectedItem();
                        regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
                        break;
                    // A disabled browser's entry does nothing. An enabled one reuses or adds its
                    // view and navigates to it, without changing SelectedIndex or the selection
                    // flags.
                    case "Google Chrome":
                        if (!ChromeResultsEnabled)
                            break;
                        IView chromeView = ServiceLocator.Current.GetInstance<IPrivacyProtectorChromeScanResultsViewModel>().View;
                        if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(chromeView))
                            regionManager.Regions["PrivacyProtectorResultsRegion"].Add(chromeView);
                        regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                            new Uri(chromeView.ToString(), UriKind.Relative));
                        break;
                    case "Mozilla Firefox":
                        if (!FirefoxResultsEnabled)
                            break;
                        IView firefoxView = ServiceLocator.Current.GetInstance<IPrivacyProtectorFirefoxScanResultsViewModel>().View;
                        if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(firefoxView))
                            regionManager.Regions["PrivacyProtectorResultsRegion"].Add(firefoxView);
                        regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                            new Uri(firefoxView.ToString(), UriKind.Relative));
                        break;
                    case "Internet Explorer":
                        if (!InternetExplorerEnabled)
                            break;
                        IView internetExplorerView = ServiceLocator.Current.GetInstance<IPrivacyProtectorInternetExplorerScanResultsViewModel>().View;
                        if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(internetExplorerView))
                            regionManager.Regions["PrivacyProtectorResultsRegion"].Add(internetExplorerView);
                        regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                            new Uri(internetExplorerView.ToString(), UriKind.Relative));
                        break;
                    case "Microsoft Edge":
                        if (!EdgeResultsEnabled)
                            break;
                        IView edgeView = ServiceLocator.Current.GetInstance<IPrivacyProtectorEdgeScanResultsViewModel>().View;
                        if (!regionManager.Regions["PrivacyProtectorResultsRegion"].Views.Contains(edgeView))
                            regionManager.Regions["PrivacyProtectorResultsRegion"].Add(edgeView);
                        regionManager.RequestNavigate("PrivacyProtectorResultsRegion",
                            new Uri(edgeView.ToString(), UriKind.Relative));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Re-reads the enabled flags each time the screen is shown, but only when results exist.
        /// With an empty list it returns after the base call and leaves the flags unchanged.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            if (!scannerService.PrivacyProtectorScanResults.Any())
                return;
            // The loaded event goes out before the flags and tool tips are refreshed.
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Publish();
            ChromeResultsEnabled = (scannerService.PrivacyProtectorChromeSettings as PrivacyProtectorChromeSettings).IsEnabled;
            FirefoxResultsEnabled = (scannerService.PrivacyProtectorFirefoxSettings as PrivacyProtectorFirefoxSettings).IsEnabled;
            InternetExplorerEnabled = (scannerService.PrivacyProtectorInternetExplorerSettings as PrivacyProtectorInternetExplorerSettings).IsEnabled;
            EdgeResultsEnabled = (scannerService.PrivacyProtectorEdgeSettings as PrivacyProtectorEdgeSettings).IsEnabled;
            // Only browsers that are now disabled get "Scan Disabled". A browser that has since
            // become enabled keeps its old tool tip text, which may still be "Scan Disabled".
            UpdateToolTips();
        }
    }
}

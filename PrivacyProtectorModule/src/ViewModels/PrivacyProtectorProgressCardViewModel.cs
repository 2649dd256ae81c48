/*
 * Runs the browser-privacy stage of a multi-module scan and shows its live progress on a card
 * through change-notifying properties. Prism events drive it: StartScan runs when
 * ScanCompletedEvent reports that ToolbarScannerModule finished, StartNewScan resets state,
 * CancelScan cancels the shared token source, and ProgressInformationViewChanged highlights the
 * card. StartScan first offers to close running browsers. A worker task then visits Chrome,
 * Firefox, Internet Explorer and Edge in turn, adds cookie, history and cache items to
 * scannerService.PrivacyProtectorScanResults and publishes percentage milestones. Each exit path
 * (disabled, skipped, cancelled or finished) publishes its own ScanCompletedEvent and a progress
 * of 100. StartNewScan is the only method that replaces the token source and the result list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models;
using ObriNo.Business.Models.Settings;
using ObriNo.Business.Models.Settings.Browsers;
using ObriNo.Infrastructure.Contracts;
using ObriNo.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Views;
using Prism.Events;
using Prism.Regions;

namespace PrivacyProtectorModule.ViewModels
{
    /// <summary>
    /// MEF exports this class under its interface, so consumers resolve it through
    /// IPrivacyProtectorProgressCardViewModel rather than the concrete type.
    /// </summary>
    [Export(typeof(IPrivacyProtectorProgressCardViewModel))]
    public class PrivacyProtectorProgressCardViewModel : ViewModelBase, IPrivacyProtectorProgressCardViewModel
    {
        /// <summary>
        /// The constructor sets these services once. StartScan uses all of them, and scannerService
        /// also holds the result list and TotalIssuesFound that this class appends to.
        /// </summary>
        private readonly IBrowserCleanerService browserCleanerService;
        /// <summary>
        /// The Chrome block refreshes and loads this service's database before any browser is read.
        /// The cookie callbacks then query it for every cookie.
        /// </summary>
        private readonly ITrackingCookieService trackingCookieService;
        /// <summary>
        /// Used only before the worker task starts, to detect and close running browser processes
        /// by name.
        /// </summary>
        private readonly IProcessService processService;
        /// <summary>
        /// Read only for RootDialogHostIsOpen, which decides whether the close-browsers dialog may
        /// be shown.
        /// </summary>
        private readonly IShellViewModel shellViewModel;
        private readonly IEventAggregator eventAggregator;
        private readonly IScannerService scannerService;
        private readonly ISettingsService settingsService;
        private readonly IRegionManager regionManager;
        private bool itemsScannedVisible;
        private bool scanCompleted;
        /// <summary>
        /// One source per scan. CancelScan cancels it, StartNewScan replaces it, and StartScan
        /// checks it before each step and passes its token to every service call.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Mirrors the result list's Count after each step and serves as the baseline for the delta
        /// that UpdateResultsCount adds to TotalIssuesFound.
        /// </summary>
        private int objectsFoundCount;
        /// <summary>
        /// StartScan zeroes this counter, the enumeration callbacks raise it, and its value modulo
        /// 4 decides when the UI text is refreshed.
        /// </summary>
        private int objectsScannedCount;
        private string objectBeingScanned;
        private string objectsScannedCountString;
        private string threatLevelPackIconKind;
        private SolidColorBrush threatLevelPackIconColor;
        /// <summary>
        /// Settings snapshots. The constructor copies them from scannerService and StartNewScan
        /// reloads them from settingsService; StartScan reads them as they stand and never reloads
        /// them itself.
        /// </summary>
        private PrivacyProtectorSettings settings;
        private PrivacyProtectorChromeSettings chromeSettings;
        private PrivacyProtectorFirefoxSettings firefoxSettings;
        private PrivacyProtectorInternetExplorerSettings internetExplorerSettings;
        private PrivacyProtectorEdgeSettings edgeSettings;
        /// <summary>
        /// This is 2 while this card is the selected progress view and 0 otherwise.
        /// ProgressInformationViewChanged sets it.
        /// </summary>
        private int borderThickness;
        private string packIconKind;
        private SolidColorBrush primaryColorBrush;
        private string title;

        /// <summary>
        /// Every property setter below follows the same rule: an equal value returns early, so
        /// PropertyChanged fires only on a real change. Strings compare ordinally and reference
        /// types use Equals.
        /// </summary>
        public bool ItemsScannedVisible
        {
            get { return itemsScannedVisible; }
            set
            {
                if (itemsScannedVisible == value) return;
                itemsScannedVisible = value;
                OnPropertyChanged(nameof(ItemsScannedVisible));
            }
        }

        /// <summary>
        /// Every exit path of StartScan sets this to true. StartScan also reads it after the worker
        /// task ends: true at that point means a cancel branch has already reported the end.
        /// </summary>
        public bool ScanCompleted
        {
            get { return scanCompleted; }
            set
            {
                if (scanCompleted == value) return;
                scanCompleted = value;
                OnPropertyChanged(nameof(ScanCompleted));
            }
        }

        /// <summary>
        /// Replacing the source raises a change notification. A token taken from the old instance
        /// keeps reflecting the old source only.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get { return cancellationTokenSource; }
            set
            {
                if (Equals(cancellationTokenSource, value)) return;
                cancellationTokenSource = value;
                OnPropertyChanged(nameof(CancellationTokenSource));
            }
        }

        /// <summary>
        /// Bound as the number of found items. UpdateResultsCount sets it from the shared list, and
        /// the final check on it chooses the threat icon.
        /// </summary>
        public int ObjectsFoundCount
        {
            get { return objectsFoundCount; }
            set
            {
                if (objectsFoundCount == value) return;
                objectsFoundCount = value;
                OnPropertyChanged(nameof(ObjectsFoundCount));
            }
        }

        public int ObjectsScannedCount
        {
            get { return objectsScannedCount; }
            set
            {
                if (objectsScannedCount == value) return;
                objectsScannedCount = value;
                OnPropertyChanged(nameof(ObjectsScannedCount));
            }
        }

        /// <summary>
        /// Status line of the card. During enumeration it shows the name or URL of every fourth
        /// item; otherwise it shows texts such as Waiting..., Scan Skipped. or Scan Complete.
        /// </summary>
        public string ObjectBeingScanned
        {
            get { return objectBeingScanned; }
            set
            {
                if (string.Equals(objectBeingScanned, value, StringComparison.Ordinal)) return;
                objectBeingScanned = value;
                OnPropertyChanged(nameof(ObjectBeingScanned));
            }
        }

        /// <summary>
        /// Formatted copy of ObjectsScannedCount. It is refreshed only on every fourth item and
        /// once at the end, so it can trail the raw counter during a scan.
        /// </summary>
        public string ObjectsScannedCountString
        {
            get { return objectsScannedCountString; }
            set
            {
                if (string.Equals(objectsScannedCountString, value, StringComparison.Ordinal)) return;
                objectsScannedCountString = value;
                OnPropertyChanged(nameof(ObjectsScannedCountString));
            }
        }

        /// <summary>
        /// Holds a MaterialDesign pack icon name as text. It is CheckCircle after construction or
        /// StartNewScan and becomes Alert only when a finished scan has a found count above zero.
        /// </summary>
        public string ThreatLevelPackIconKind
        {
            get { return threatLevelPackIconKind; }
            set
            {
                if (string.Equals(threatLevelPackIconKind, value, StringComparison.Ordinal)) return;
                threatLevelPackIconKind = value;
                OnPropertyChanged(nameof(ThreatLevelPackIconKind));
            }
        }

        /// <summary>
        /// Colour paired with ThreatLevelPackIconKind. It comes from PrimaryHueMidBrush by default
        /// and from WarningBrush when items were found.
        /// </summary>
        public SolidColorBrush ThreatLevelPackIconColor
        {
            get { return threatLevelPackIconColor; }
            set
            {
                if (Equals(threatLevelPackIconColor, value)) return;
                threatLevelPackIconColor = value;
                OnPropertyChanged(nameof(ThreatLevelPackIconColor));
            }
        }

        /// <summary>
        /// Master settings of this stage. StartScan checks IsEnabled before any browser work and,
        /// when it is false, reports the stage as disabled.
        /// </summary>
        public PrivacyProtectorSettings Settings
        {
            get { return settings; }
            set
            {
                if (Equals(settings, value)) return;
                settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Per-browser switches. IsEnabled gates the whole Chrome block, and the CookieScanEnabled,
        /// HistoryScanEnabled and CacheScanEnabled flags gate its three steps.
        /// </summary>
        public PrivacyProtectorChromeSettings ChromeSettings
        {
            get { return chromeSettings; }
            set
            {
                if (Equals(chromeSettings, value)) return;
                chromeSettings = value;
                OnPropertyChanged(nameof(ChromeSettings));
            }
        }

        /// <summary>
        /// Same switch layout as ChromeSettings, read by the Firefox block of the worker task.
        /// </summary>
        public PrivacyProtectorFirefoxSettings FirefoxSettings
        {
            get { return firefoxSettings; }
            set
            {
                if (Equals(firefoxSettings, value)) return;
                firefoxSettings = value;
                OnPropertyChanged(nameof(FirefoxSettings));
            }
        }

        /// <summary>
        /// Same switch layout as ChromeSettings, read by the Internet Explorer block of the worker
        /// task.
        /// </summary>
        public PrivacyProtectorInternetExplorerSettings InternetExplorerSettings
        {
            get { return internetExplorerSettings; }
            set
            {
                if (Equals(internetExplorerSettings, value)) return;
                internetExplorerSettings = value;
                OnPropertyChanged(nameof(InternetExplorerSettings));
            }
        }

        /// <summary>
        /// Same switch layout as ChromeSettings, read by the Edge block, which publishes no
        /// milestones between its steps.
        /// </summary>
        public PrivacyProtectorEdgeSettings EdgeSettings
        {
            get { return edgeSettings; }
            set
            {
                if (Equals(edgeSettings, value)) return;
                edgeSettings = value;
                OnPropertyChanged(nameof(EdgeSettings));
            }
        }

        /// <summary>
        /// Border of the card. ProgressInformationViewChanged gives it 2 when this module's view is
        /// announced and 0 for any other module name.
        /// </summary>
        public int BorderThickness
        {
            get { return borderThickness; }
            set
            {
                if (borderThickness == value) return;
                borderThickness = value;
                OnPropertyChanged(nameof(BorderThickness));
            }
        }

        /// <summary>
        /// Card header icon, header text and accent brush. The constructor sets them and nothing in
        /// this class changes them afterwards.
        /// </summary>
        public string PackIconKind
        {
            get { return packIconKind; }
            set
            {
                if (string.Equals(packIconKind, value, StringComparison.Ordinal)) return;
                packIconKind = value;
                OnPropertyChanged(nameof(PackIconKind));
            }
        }

        public SolidColorBrush PrimaryColorBrush
        {
            get { return primaryColorBrush; }
            set
            {
                if (Equals(primaryColorBrush, value)) return;
                primaryColorBrush = value;
                OnPropertyChanged(nameof(PrimaryColorBrush));
            }
        }

        public string Title
        {
            get { return title; }
            set 
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// MEF supplies every dependency. The base class receives the view, logging service and api
        /// service, and the remaining services are kept in the readonly fields.
        /// </summary>
        [ImportingConstructor]
        public PrivacyProtectorProgressCardViewModel(IPrivacyProtectorProgressCardView view, IShellViewModel shellViewModel, IEventAggregator eventAggregator, IBrowserCleanerService browserCleanerService, ITrackingCookieService trackingCookieService, IProcessService processService, IScannerService scannerService, ISettingsService settingsService, ILoggingService loggingService, IRegionManager regionManager, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.shellViewModel = shellViewModel;
            this.eventAggregator = eventAggregator;
            this.browserCleanerService = browserCleanerService;
            this.trackingCookieService = trackingCookieService;
            this.processService = processService;
            this.scannerService = scannerService;
            this.settingsService = settingsService;
            this.regionManager = regionManager;
            // Initial card state before any scan: counts at 0, waiting text, the check icon and a
            // fresh token source.
            ObjectBeingScanned = "Waiting...";
            ObjectsScannedCountString = "0";
            PackIconKind = "Web";
            Title = "Browser Cleanup";
            // The direct cast throws if the resource exists but is not a SolidColorBrush. The
            // as-cast used for the threat colour would leave null instead.
            PrimaryColorBrush = (SolidColorBrush)Application.Current.Resources["PrimaryBlueMidBrush"];
            ScanCompleted = false;
            CancellationTokenSource = new CancellationTokenSource();
            ItemsScannedVisible = false;
            ThreatLevelPackIconKind = "CheckCircle";
            ThreatLevelPackIconColor = Application.Current.Resources["PrimaryHueMidBrush"] as SolidColorBrush;
            // Each as-cast yields null when the object held by scannerService is of another type.
            // StartNewScan later replaces all five values with settingsService copies.
            Settings = scannerService.PrivacyProtectorSettings as PrivacyProtectorSettings;
            ChromeSettings = scannerService.PrivacyProtectorChromeSettings as PrivacyProtectorChromeSettings;
            FirefoxSettings = scannerService.PrivacyProtectorFirefoxSettings as PrivacyProtectorFirefoxSettings;
            InternetExplorerSettings = scannerService.PrivacyProtectorInternetExplorerSettings as PrivacyProtectorInternetExplorerSettings;
            EdgeSettings = scannerService.PrivacyProtectorEdgeSettings as PrivacyProtectorEdgeSettings;

            // Prism's Subscribe without a thread option runs handlers on the publisher's thread.
            // Each Publish below therefore runs these handlers before Publish returns.
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Subscribe(ProgressInformationViewChanged);
            // StartScan receives every module's completion, including the ScanCompletedEvent this
            // class publishes itself. The key check at the top of StartScan filters those out.
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(StartScan);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
            eventAggregator.GetEvent<CancelAllScansEvent>().Subscribe(CancelScan);
        }

        /// <summary>
        /// Only signals the current source. StartScan notices the signal at its next check between
        /// steps, and the running service call sees it through the token it was given.
        /// </summary>
        private void CancelScan(bool obj)
        {
            CancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Puts the card back into its pre-scan state and prepares fresh shared state for the next
        /// StartScan.
        /// </summary>
        private void StartNewScan(bool obj)
        {
            ObjectBeingScanned = "Waiting..";
            ObjectsScannedCountString = "0";
            // The found count is zeroed together with the list reset below. The first
            // UpdateResultsCount of the next scan therefore adds the whole new list count to
            // TotalIssuesFound.
            ObjectsFoundCount = 0;
            ScanCompleted = false;
            ThreatLevelPackIconKind = "CheckCircle";
            ThreatLevelPackIconColor = Application.Current.Resources["PrimaryHueMidBrush"] as SolidColorBrush;
            // A new source is needed because a cancelled source stays cancelled. Without this,
            // StartScan would stop at its first cancellation check on every later run.
            CancellationTokenSource = new CancellationTokenSource();
            // Reports a progress of 1 for this module, so listeners see the stage as reset but not
            // yet finished.
            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                   .Publish(new Dictionary<string, int>
                   {
                        { nameof(PrivacyProtectorModule), 1 }
                   });
            // Replaces the shared result list, dropping every item and SkippedScan placeholder of
            // the previous scan.
            scannerService.PrivacyProtectorScanResults = new List<IScanResult>();
            // Reloads all five settings objects from settingsService, so changes made since
            // construction apply to the next scan.
            Settings = settingsService.GetSettingsForType<PrivacyProtectorSettings>();
            ChromeSettings = settingsService.GetSettingsForType<PrivacyProtectorChromeSettings>();
            FirefoxSettings = settingsService.GetSettingsForType<PrivacyProtectorFirefoxSettings>();
            InternetExplorerSettings = settingsService.GetSettingsForType<PrivacyProtectorInternetExplorerSettings>();
            EdgeSettings = settingsService.GetSettingsForType<PrivacyProtectorEdgeSettings>();
        }

        /// <summary>
        /// Handler for ProgressInformationViewChangedEvent: the card gets a highlighted border only
        /// when the announced module is this one.
        /// </summary>
        private void ProgressInformationViewChanged(string moduleName)
        {
            if (moduleName == nameof(PrivacyProtectorModule))
            {
                BorderThickness = 2;
                return;
            }
            BorderThickness = 0;
        }

        /// <summary>
        /// Runs the stage after the toolbar scanner reports completion. The Boolean in the pair
        /// decides whether this stage runs or is skipped. The method is async void, so the
        /// publisher does not wait for it.
        /// </summary>
        private async void StartScan(KeyValuePair<string, bool> completedScan)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Any other completion key returns here. This includes the PrivacyProtectorModule
            // completions that this method publishes itself, so it does not start again.
            if (completedScan.Key != "ToolbarScannerModule")
            {
                return;
            }

            const string targetModule = nameof(PrivacyProtectorModule);
            // Takes the first view in the region whose ToString contains the module name. First
            // throws InvalidOperationException when no view matches.
            var nextView = regionManager.Regions["ScanProgressInformationRegion"].Views
                   .First(v => v.ToString().Contains(targetModule));
            regionManager.RequestNavigate("ScanProgressInformationRegion", new Uri(nextView.ToString(), UriKind.Relative));
            // This publish runs ProgressInformationViewChanged on this same instance, which sets
            // BorderThickness to 2.
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);

            // ObjectsScannedCount restarts for every run. ObjectsFoundCount is not read from the
            // list here, so the list must already be empty for UpdateResultsCount's deltas to
            // match it.
            ObjectsScannedCount = 0;
            // The setter ignores equal values, so going through 1 ensures a change notification
            // for 0 is raised even when the count was already 0.
            ObjectsFoundCount = 1;
            ObjectsFoundCount = 0;

            // Disabled stage: it finishes at once with status text, completion, progress 100 and a
            // ScanStartedEvent carrying ScanStatus.Disabled, and adds nothing to the result list.
            if (!Settings.IsEnabled)
            {
                ObjectBeingScanned = "Scan Disabled.";
                ScanCompleted = true;
                eventAggregator.GetEvent<ScanCompletedEvent>().Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                eventAggregator.GetEvent<ScanProgressChangedEvent>().Publish(new Dictionary<string, int>
                   {
                        { nameof(PrivacyProtectorModule), 100 }
                   });
                // ScanStartedEvent carries the stage status. The paths in this method send it with
                // Disabled, Skipped or Running.
                eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails
                {
                    Name = nameof(PrivacyProtectorModule),
                    TimeStamp = DateTime.Now,
                    ScanStatus = ScanStatus.Disabled
                });
                return;
            }

            // A false value from the toolbar completion means this stage is skipped. A SkippedScan
            // placeholder goes into the result list without UpdateResultsCount, so found counts
            // and TotalIssuesFound do not change.
            if (!completedScan.Value)
            {
                ObjectBeingScanned = "Scan Skipped.";
                scannerService.PrivacyProtectorScanResults.Add(new SkippedScan() { IsSelected = false });
                ScanCompleted = true;
                eventAggregator.GetEvent<ScanCompletedEvent>().Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                eventAggregator.GetEvent<ScanProgressChangedEvent>().Publish(new Dictionary<string, int>
                   {
                        { nameof(PrivacyProtectorModule), 100 }
                   });
                eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails
                {
                    Name = nameof(PrivacyProtectorModule),
                    TimeStamp = DateTime.Now,
                    ScanStatus = ScanStatus.Skipped
                });
                return;
            }

            // A cancel requested before any browser work ends the stage here. Unlike the disabled
            // and skipped paths, this path publishes no ScanStartedEvent.
            if (CancellationTokenSource.IsCancellationRequested)
            {
                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                eventAggregator.GetEvent<ScanCompletedEvent>()
                   .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                   .Publish(new Dictionary<string, int>
                   {
                       { nameof(PrivacyProtectorModule), 100 }
                   });
                return;
            }

            // Check if browser processes are running and close if approved by user
            var processNames = new List<string>();
            // Process names checked before the scan. Both edge and MicrosoftEdge are listed, and
            // the check is by name only.
            processNames.AddRange(new List<string>{"chrome", "firefox", "edge", "iexplore", "MicrosoftEdge"});
            var needToClose = false;
            // Every name is checked even after a match. The flag only records whether at least one
            // listed process exists.
            foreach (var name in processNames)
            {
                if (processService.ProcessExists(name))
                {
                    needToClose = true;
                }
            }
            // The dialog appears only when the root dialog host is free. If another dialog is
            // already open, the scan goes on with the browsers left running.
            if (needToClose && !shellViewModel.RootDialogHostIsOpen)
            {
                var viewModel = ServiceLocator.Current.GetInstance<IScanProgressDialogViewModel>();
                // DialogHost.Show completes when the dialog closes and yields the value it was
                // closed with. True means the user agreed to close the browsers.
                var result = await DialogHost.Show(viewModel.View, "RootDialog");
                if ((bool)result)
                {
                    // Existence is checked again for each name because the user may have closed
                    // browsers while the dialog was open.
                    foreach (var name in processNames)
                    {
                        if (processService.ProcessExists(name))
                        {
                            // Each process gets two close attempts. Only when both return false
                            // does the stage give up and report a skip. Browsers closed earlier in
                            // this loop stay closed.
                            var closed = processService.CloseProcess(name);
                            if (!closed)
                            {
                                var closed_Try2 = processService.CloseProcess(name);
                                if (!closed_Try2)
                                {
                                    // This failure path matches the skipped path: status text, a
                                    // SkippedScan placeholder, completion, progress 100 and
                                    // ScanStartedEvent with Skipped.
                                    ObjectBeingScanned = "Failed to close browsers.";
                                    scannerService.PrivacyProtectorScanResults.Add(new SkippedScan() { IsSelected = false });
                                    ScanCompleted = true;
                                    eventAggregator.GetEvent<ScanCompletedEvent>().Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                    eventAggregator.GetEvent<ScanProgressChangedEvent>().Publish(new Dictionary<string, int>
                                    {
                                        { nameof(PrivacyProtectorModule), 100 }
                                    });
                                    eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails
                                    {
                                        Name = nameof(PrivacyProtectorModule),
                                        TimeStamp = DateTime.Now,
                                        ScanStatus = ScanStatus.Skipped
                                    });
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any dialog result other than true lands here, and the stage is reported as
                    // skipped with a placeholder result.
                    ObjectBeingScanned = "Scan Skipped.";
                    scannerService.PrivacyProtectorScanResults.Add(new SkippedScan() { IsSelected = false });
                    ScanCompleted = true;
                    eventAggregator.GetEvent<ScanCompletedEvent>().Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                    eventAggregator.GetEvent<ScanProgressChangedEvent>().Publish(new Dictionary<string, int>
                    {
                        { nameof(PrivacyProtectorModule), 100 }
                    });
                    eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails
                    {
                        Name = nameof(PrivacyProtectorModule),
                        TimeStamp = DateTime.Now,
                        ScanStatus = ScanStatus.Skipped
                    });
                    return;
                }
            }

            // The browser work runs on a thread-pool task. The await returns to the context
            // StartScan was called on, so the code after it runs there.
            await Task.Run(async () =>
            {
                // Running is announced from the worker thread, which is also where Prism invokes
                // any publisher-thread subscribers.
                eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails
                {
                    Name = nameof(PrivacyProtectorModule),
                    TimeStamp = DateTime.Now,
                    ScanStatus = ScanStatus.Running
                });
                // ***********************Chrome ***********************
                try
                {
                    // The tracking-cookie database is refreshed and then read before any browser.
                    // Because both calls sit inside Chrome's try, a failure skips every Chrome
                    // step, yet the later browsers still call IsTrackingCookie.
                    await trackingCookieService.UpdateToLatestDb(CancellationTokenSource.Token);
                    await trackingCookieService.ReadDatabase(CancellationTokenSource.Token);
                    if (ChromeSettings.IsEnabled)
                    {
                        if (ChromeSettings.CookieScanEnabled)
                        {
                            // Cancellation is checked only before a step. Returning here leaves
                            // the worker lambda with ScanCompleted already true, and the check
                            // after the await then stops the method.
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            // The service calls this lambda once per item it reads. The lambda
                            // counts items and throttles UI updates; the service decides what a
                            // true or false return means for its FoundItems.
                            var foundCookies = await browserCleanerService.GetCookiesForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserCookieItem chromeCookieItem)
                                {
                                    // Cookies whose IsTrackingCookie result has Item1 true get
                                    // false and are not counted in ObjectsScannedCount. Other
                                    // cookies, and items that are not cookies, get true.
                                    if (trackingCookieService.IsTrackingCookie(chromeCookieItem).Item1)
                                    {
                                        return false;
                                    }
                                    ObjectsScannedCount++;
                                    // The UI is refreshed only on every fourth counted item, which
                                    // limits Dispatcher.Invoke calls. For example, items 1 to 3
                                    // change nothing, and item 4 shows its name and the text 4.
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            // A blank or whitespace-only name falls back to fixed
                                            // text, so the status line never goes empty. N0 adds
                                            // the culture's group separators, for example 12,345
                                            // in an English culture.
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(chromeCookieItem.Name)
                                                ? chromeCookieItem.Name
                                                : "Name Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.Chrome, CancellationTokenSource.Token);
                            // The found items are appended to the shared list, and the cast
                            // expects every one of them to be a BrowserCookieItem.
                            scannerService.PrivacyProtectorScanResults
                                   .AddRange(foundCookies.FoundItems.Cast<BrowserCookieItem>());
                            // Each step updates the found count right after appending, so the card
                            // and TotalIssuesFound move one step at a time.
                            UpdateResultsCount();
                        }
                        // Milestone 11 is published whenever Chrome is enabled, even if its cookie
                        // step is turned off.
                        eventAggregator.GetEvent<ScanProgressChangedEvent>()
                               .Publish(new Dictionary<string, int>
                               {
                                    { nameof(PrivacyProtectorModule), 11 }
                               });
                        if (ChromeSettings.HistoryScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            // Same pattern as the cookie step, but every item is counted and the
                            // URL is shown, with no tracking filter.
                            var foundHistory = await browserCleanerService.GetHistoryForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserHistoryItem historyItem)
                                {
                                    ObjectsScannedCount++;
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(historyItem.Url)
                                                ? historyItem.Url
                                                : "Url Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.Chrome, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundHistory.FoundItems);
                            UpdateResultsCount();
                        }
                        // Milestone 22 follows the history step. The 25 published after Chrome's
                        // try serves as the milestone after its cache step.
                        eventAggregator.GetEvent<ScanProgressChangedEvent>()
                               .Publish(new Dictionary<string, int>
                               {
                                    { nameof(PrivacyProtectorModule), 22 }
                               });
                        if (ChromeSettings.CacheScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            // The inner catch covers only the Chrome cache step. Its failure goes
                            // to the console and does not reach the Chrome catch below.
                            try
                            {
                                var foundCache = await browserCleanerService.GetCachedContentForBrowser(browserItemBase =>
                                {
                                    if (browserItemBase is BrowserCacheItem cacheItem)
                                    {
                                        ObjectsScannedCount++;
                                        if (ObjectsScannedCount % 4 == 0)
                                        {
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ObjectBeingScanned = !string.IsNullOrWhiteSpace(cacheItem.Url)
                                                    ? cacheItem.Url
                                                    : "Url Not Found";
                                                ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                            });
                                        }
                                    }
                                    return true;
                                }, BrowserType.Chrome, CancellationTokenSource.Token);
                                scannerService.PrivacyProtectorScanResults.AddRange(foundCache.FoundItems.Cast<BrowserCacheItem>());
                                UpdateResultsCount();
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other Chrome failure, including one from the database calls, is traced,
                    // and the scan continues with Firefox.
                    Trace.WriteLine(e);
                }

                // FIREFOX
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                   .Publish(new Dictionary<string, int>
                   {
                        { nameof(PrivacyProtectorModule), 25 }
                   });
                // Firefox repeats Chrome's three steps with BrowserType.Firefox and milestones 44
                // and 55. A failure here ends only the remaining Firefox steps.
                try
                {
                    if (FirefoxSettings.IsEnabled)
                    {
                        if (FirefoxSettings.CookieScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundCookies = await browserCleanerService.GetCookiesForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserCookieItem firefoxCookieItem)
                                {
                                    // The same tracking-cookie rule applies here as for Chrome:
                                    // flagged cookies return false and are not counted.
                                    if (trackingCookieService.IsTrackingCookie(firefoxCookieItem).Item1)
                                    {
                                        return false;
                                    }
                                    ObjectsScannedCount++;
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(firefoxCookieItem.Name)
                                                ? firefoxCookieItem.Name
                                                : "Name Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.Firefox, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundCookies.FoundItems.Cast<BrowserCookieItem>());
                            UpdateResultsCount();
                        }
                        // Milestone 44 is published whenever Firefox is enabled, whether or not
                        // its cookie step ran.
                        eventAggregator.GetEvent<ScanProgressChangedEvent>()
                               .Publish(new Dictionary<string, int>
                               {
                                    { nameof(PrivacyProtectorModule), 44 }
                               });
                        if (FirefoxSettings.HistoryScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundHistory = await browserCleanerService.GetHistoryForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserHistoryItem historyItem)
                                {
                                    ObjectsScannedCount++;
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(historyItem.Url)
                                                ? historyItem.Url
                                                : "Url Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.Firefox, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundHistory.FoundItems.Cast<BrowserHistoryItem>());
                            UpdateResultsCount();
                        }
                        // Milestone 55 follows Firefox history. The next block publishes 55 again
                        // before Internet Explorer starts.
                        eventAggregator.GetEvent<ScanProgressChangedEvent>()
                               .Publish(new Dictionary<string, int>
                               {
                                    { nameof(PrivacyProtectorModule), 55 }
                               });
                        if (FirefoxSettings.CacheScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            // Unlike Chrome's, this cache step has no inner try, so its failure
                            // reaches the Firefox catch.
                            var foundCache = await browserCleanerService.GetCachedContentForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserCacheItem cacheItem)
                                {
                                    ObjectsScannedCount++;
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(cacheItem.Url)
                                                ? cacheItem.Url
                                                : "Url Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.Firefox, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundCache.FoundItems.Cast<BrowserCacheItem>());
                            UpdateResultsCount();
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                }

                // INTERNET EXPLORER
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                   .Publish(new Dictionary<string, int>
                   {
                        { nameof(PrivacyProtectorModule), 55 }
                   });
                // Internet Explorer repeats the same three steps with milestones 77 and 88,
                // entered after 55 is published a second time.
                try
                {
                    if (InternetExplorerSettings.IsEnabled)
                    {
                        if (InternetExplorerSettings.CookieScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundCookies = await browserCleanerService.GetCookiesForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserCookieItem internetExplorerCookieItem)
                                {
                                    // Internet Explorer cookies use the same tracking filter as
                                    // Chrome and Firefox.
                                    if (trackingCookieService.IsTrackingCookie(internetExplorerCookieItem).Item1)
                                    {
                                        return false;
                                    }
                                    ObjectsScannedCount++;
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(internetExplorerCookieItem.Name)
                                                ? internetExplorerCookieItem.Name
                                                : "Name Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.InternetExplorer, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundCookies.FoundItems.Cast<BrowserCookieItem>());
                            UpdateResultsCount();
                        }
                        // Milestone 77 is published whenever Internet Explorer is enabled, after
                        // its cookie step or in its place.
                        eventAggregator.GetEvent<ScanProgressChangedEvent>()
                               .Publish(new Dictionary<string, int>
                               {
                                    { nameof(PrivacyProtectorModule), 77 }
                               });
                        if (InternetExplorerSettings.HistoryScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundHistory = await browserCleanerService.GetHistoryForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserHistoryItem historyItem)
                                {
                                    ObjectsScannedCount++;
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(historyItem.Url)
                                                ? historyItem.Url
                                                : "Url Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.InternetExplorer, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundHistory.FoundItems.Cast<BrowserHistoryItem>());
                            UpdateResultsCount();
                        }
                        // Milestone 88 follows Internet Explorer history. The Edge block publishes
                        // 88 again before it starts.
                        eventAggregator.GetEvent<ScanProgressChangedEvent>()
                               .Publish(new Dictionary<string, int>
                               {
                                    { nameof(PrivacyProtectorModule), 88 }
                               });
                        if (InternetExplorerSettings.CacheScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundCache = await browserCleanerService.GetCachedContentForBrowser(browserItemBase =>
                            {
                                if (browserItemBase is BrowserCacheItem cacheItem)
                                {
                                    ObjectsScannedCount++;
                                    if (ObjectsScannedCount % 4 == 0)
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            ObjectBeingScanned = !string.IsNullOrWhiteSpace(cacheItem.Url)
                                                ? cacheItem.Url
                                                : "Url Not Found";
                                            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                        });
                                    }
                                }
                                return true;
                            }, BrowserType.InternetExplorer, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundCache.FoundItems.Cast<BrowserCacheItem>());
                            UpdateResultsCount();
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                }

                // EDGE
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                   .Publish(new Dictionary<string, int>
                   {
                        { nameof(PrivacyProtectorModule), 88 }
                   });
                // Edge runs its three steps without intermediate milestones, so progress stays at
                // 88 until the 99 published after this block.
                try
                {
                    if (EdgeSettings.IsEnabled)
                    {
                        if (EdgeSettings.CookieScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundCookies = await browserCleanerService.GetCookiesForBrowser(browserItemBase =>
                            {
                                // The Edge callbacks differ from the others: there is no
                                // tracking-cookie check, and items of an unexpected type return
                                // false and are not counted.
                                if (!(browserItemBase is BrowserCookieItem cookieItem))
                                {
                                    return false;
                                }
                                ObjectsScannedCount++;
                                if (ObjectsScannedCount % 4 == 0)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ObjectBeingScanned = !string.IsNullOrWhiteSpace(cookieItem.Name)
                                            ? cookieItem.Name
                                            : "Name Not Found";
                                        ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                    });
                                }
                                return true;
                            }, BrowserType.MicrosoftEdge, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundCookies.FoundItems.Cast<BrowserCookieItem>());
                            UpdateResultsCount();
                        }
                        if (EdgeSettings.HistoryScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundHistory = await browserCleanerService.GetHistoryForBrowser(browserItemBase =>
                            {
                                if (!(browserItemBase is BrowserHistoryItem historyItem))
                                {
                                    return false;
                                }
                                ObjectsScannedCount++;
                                // Same every-fourth-item throttle as the other steps, written as
                                // an early return.
                                if (ObjectsScannedCount % 4 != 0)
                                {
                                    return true;
                                }
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ObjectBeingScanned = !string.IsNullOrWhiteSpace(historyItem.Url)
                                        ? historyItem.Url
                                        : "Url Not Found";
                                    ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                });
                                return true;
                            }, BrowserType.MicrosoftEdge, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundHistory.FoundItems.Cast<BrowserHistoryItem>());
                            UpdateResultsCount();
                        }
                        if (EdgeSettings.CacheScanEnabled)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Application.Current.Dispatcher.Invoke(() => { ScanCompleted = true; ObjectBeingScanned = "Scan Cancelled."; });
                                eventAggregator.GetEvent<ScanCompletedEvent>()
                                       .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
                                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                       .Publish(new Dictionary<string, int>
                                       {
                                           { nameof(PrivacyProtectorModule), 100 }
                                       });
                                return;
                            }
                            var foundCache = await browserCleanerService.GetCachedContentForBrowser(browserItemBase =>
                            {
                                if (!(browserItemBase is BrowserCacheItem cacheItem))
                                {
                                    return false;
                                }
                                ObjectsScannedCount++;
                                if (ObjectsScannedCount % 4 != 0)
                                {
                                    return true;
                                }
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ObjectBeingScanned = !string.IsNullOrWhiteSpace(cacheItem.Url)
                                        ? cacheItem.Url
                                        : "Url Not Found";
                                    ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                                });
                                return true;
                            }, BrowserType.MicrosoftEdge, CancellationTokenSource.Token);
                            scannerService.PrivacyProtectorScanResults.AddRange(foundCache.FoundItems.Cast<BrowserCacheItem>());
                            UpdateResultsCount();
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e);
                }

                // 99 marks the end of the worker task. 100 is published only after the await, and
                // only if no cancel branch ran.
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                   .Publish(new Dictionary<string, int>
                   {
                       { nameof(PrivacyProtectorModule), 99 }
                   });
            });
            // A cancel branch in the task has already reported the end of the scan.
            if (ScanCompleted)
            {
                return;
            }
            // Reached only by a run that was not cancelled inside the task. A browser step that
            // failed and was caught still counts as a normal finish.
            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                   .Publish(new Dictionary<string, int>
                   {
                        { nameof(PrivacyProtectorModule), 100 }
                   });
            // Writes the final count, because the throttle may have skipped the last values. For
            // example, with 10 items the last in-scan update shows 8, and this line shows 10.
            ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
            ObjectBeingScanned = "Scan Complete.";
            // ScanCompleted is set before the publish. The publish reaches this class's own
            // StartScan, which returns at its key check.
            ScanCompleted = true;
            eventAggregator.GetEvent<ScanCompletedEvent>()
                   .Publish(new KeyValuePair<string, bool>(nameof(PrivacyProtectorModule), true));
            // ScanCompletedInformationView publishes ProgressInformationViewChangedEvent for this
            // module. That sets BorderThickness back to 2 after this line's 0.
            BorderThickness = 0;
            ScanCompletedInformationView();
            // With no found items, the icon and colour keep the check state set by the constructor
            // or StartNewScan.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (ObjectsFoundCount > 0)
                {
                    ThreatLevelPackIconKind = "Alert";
                    ThreatLevelPackIconColor = Application.Current.Resources["WarningBrush"] as SolidColorBrush;
                }
            });
            // Queues a telemetry event with the final found count in its text, for example
            // PrivacyProtector : 25.
            apiService.EnqueueTelementryEvent(EventType.Scan, EventSubType.PrivacyProtector,
                    $"PrivacyProtector : {ObjectsFoundCount}");
        }

        /// <summary>
        /// Syncs ObjectsFoundCount with the shared list and adds only the growth since the last
        /// call to TotalIssuesFound.
        /// </summary>
        private void UpdateResultsCount()
        {
            var oldCount = ObjectsFoundCount;
            ObjectsFoundCount = scannerService.PrivacyProtectorScanResults.Count;
            // Adds the delta, not the full count. For example, with a previous count of 40 and a
            // list now holding 55, TotalIssuesFound rises by 15. With StartScan's reset to 0 and
            // an empty list, the first call adds the whole first step.
            scannerService.TotalIssuesFound += ObjectsFoundCount - oldCount;
        }

        /// <summary>
        /// Repeats the navigation done at the start of StartScan: it picks the first region view
        /// whose ToString contains the module name and announces it through
        /// ProgressInformationViewChangedEvent.
        /// </summary>
        private void ScanCompletedInformationView()
        {
            const string targetModule = nameof(PrivacyProtectorModule);
            var nextView = regionManager.Regions["ScanProgressInformationRegion"].Views
                   .First(v => v.ToString().Contains(targetModule));
            regionManager.RequestNavigate("ScanProgressInformationRegion", new Uri(nextView.ToString(), UriKind.Relative));
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);
        }
    }
}

/*
 * Runs the adware cleanup card of a chained scan. When the speed booster module reports completion
 * over the event aggregator, it moves the progress region to this card. It then either ends at
 * once (disabled, skipped or cancelled) or asks to close running browsers and runs the scan on a
 * background task. The scan refreshes toolbar definitions, then checks browser extensions, the
 * registry, chosen folders and tracking cookies through injected services, updating counts, status
 * text and progress percentages that the card binds to. Results go into the scanner service's
 * toolbar list, and a ScanCompletedEvent keyed to this module lets the next listener start, while
 * cancellation flows through a shared CancellationTokenSource that CancelAllScansEvent triggers
 * and StartNewScan replaces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Contracts.ScanResults;
using ObriNo.Business.Models;
using ObriNo.Business.Models.Settings;
using ObriNo.Infrastructure.Contracts.Services;
using Prism.Events;
using Prism.Regions;
using ObriNo.Infrastructure.Models.Api;
using ObriNo.Infrastructure.Contracts;
using MaterialDesignThemes.Wpf;

namespace ToolbarScannerModule.ViewModels
{
    [Export(typeof(IToolbarScannerProgressCardViewModel))]
    public partial class ToolbarScannerProgressCardViewModel : ViewModelBase, IToolbarScannerProgressCardViewModel
    {
        /// <summary>
        /// Its RootDialogHostIsOpen flag decides whether the close-browsers dialog may be shown
        /// before the scan.
        /// </summary>
        private readonly IShellViewModel shellViewModel;
        private readonly IBrowserCleanerService browserCleanerService;

        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly IProcessService processService;
        private readonly IFileSystemService fileSystemService;
        private readonly ITrackingCookieService trackingCookieService;
        private readonly IToolbarScannerService toolbarScannerService;
        private readonly IScannerService scannerService;
        private readonly ISettingsService settingsService;
        private bool itemsScannedVisible;

        /// <summary>
        /// Shared by the event handlers and the background scan. CancelScan(bool) cancels it and
        /// StartNewScan swaps in a new one. The scan passes the token it captured at the start to
        /// services, but its Cancelled checks read this property, so they see whichever source is
        /// current.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Items found in this run; reset to zero before a real scan and raised only through
        /// AddResults.
        /// </summary>
        private int objectsFoundCount;

        /// <summary>
        /// Counts every item the scan callbacks report, while the shown count string follows it
        /// only on every tenth item.
        /// </summary>
        private int objectsScannedCount;

        private string objectBeingScanned;

        private string objectsScannedCountString;

        private bool scanCompleted;

        /// <summary>
        /// Paths queued by Windows for rename or delete at reboot, read once in the constructor;
        /// ValidateFile rejects any file whose path is in this list.
        /// </summary>
        private List<string> PendingRenameOperations = new List<string>();

        private int borderThickness;

        private string title;

        private string packIconKind;

        private string threatLevelPackIconKind;

        private SolidColorBrush threatLevelPackIconColor;

        private SolidColorBrush primaryColorBrush;

        /// <summary>
        /// Reloaded by StartNewScan; IsEnabled, RegistryScanEnabled, FileSystemScanEnabled and
        /// FullScanMode decide which stages run.
        /// </summary>
        private ToolbarScannerSettings settings;

        private readonly ILogger logger;

        /// <summary>
        /// Each property setter here raises a change notification only when the new value differs,
        /// so assigning the same status text or count again causes no binding update; strings
        /// compare ordinally, other reference types by Equals.
        /// </summary>
        public bool ItemsScannedVisible
        {
            get { return itemsScannedVisible; }
            set
            {
                if (itemsScannedVisible == value)
                    return;
                itemsScannedVisible = value;
                this.OnPropertyChanged(nameof(ItemsScannedVisible));
            }
        }

        public CancellationTokenSource CancellationTokenSource
        {
            get { return cancellationTokenSource; }
            set
            {
                if (Equals(cancellationTokenSource, value))
                    return;
                cancellationTokenSource = value;
                this.OnPropertyChanged(nameof(CancellationTokenSource));
            }
        }

        public int ObjectsFoundCount
        {
            get { return objectsFoundCount; }
            set
            {
                if (objectsFoundCount == value)
                    return;
                objectsFoundCount = value;
                this.OnPropertyChanged(nameof(ObjectsFoundCount));
            }
        }

        public int ObjectsScannedCount
        {
            get { return objectsScannedCount; }
            set
            {
                if (objectsScannedCount == value)
                    return;
                objectsScannedCount = value;
                this.OnPropertyChanged(nameof(ObjectsScannedCount));
            }
        }

        public string ObjectBeingScanned
        {
            get { return objectBeingScanned; }
            set
            {
                if (string.Equals(objectBeingScanned, value, StringComparison.Ordinal))
                    return;
                objectBeingScanned = value;
                this.OnPropertyChanged(nameof(ObjectBeingScanned));
            }
        }

        public string ObjectsScannedCountString
        {
            get { return objectsScannedCountString; }
            set
            {
                if (string.Equals(objectsScannedCountString, value, StringComparison.Ordinal))
                    return;
                objectsScannedCountString = value;
                this.OnPropertyChanged(nameof(ObjectsScannedCountString));
            }
        }

        public bool ScanCompleted
        {
            get { return scanCompleted; }
            set
            {
                if (scanCompleted == value)
                    return;
                scanCompleted = value;
                this.OnPropertyChanged(nameof(ScanCompleted));
            }
        }

        public int BorderThickness
        {
            get { return borderThickness; }
            set
            {
                if (borderThickness == value)
                    return;
                borderThickness = value;
                this.OnPropertyChanged(nameof(BorderThickness));
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                this.OnPropertyChanged(nameof(Title));
            }
        }

        public string PackIconKind
        {
            get { return packIconKind; }
            set
            {
                if (string.Equals(packIconKind, value, StringComparison.Ordinal))
                    return;
                packIconKind = value;
                this.OnPropertyChanged(nameof(PackIconKind));
            }
        }

        public string ThreatLevelPackIconKind
        {
            get { return threatLevelPackIconKind; }
            set
            {
                if (string.Equals(threatLevelPackIconKind, value, StringComparison.Ordinal))
                    return;
                threatLevelPackIconKind = value;
                this.OnPropertyChanged(nameof(ThreatLevelPackIconKind));
            }
        }

        public SolidColorBrush ThreatLevelPackIconColor
        {
            get { return threatLevelPackIconColor; }
            set
            {
                if (Equals(threatLevelPackIconColor, value))
                    return;
                threatLevelPackIconColor = value;
                this.OnPropertyChanged(nameof(ThreatLevelPackIconColor));
            }
        }

        public SolidColorBrush PrimaryColorBrush
        {
            get { return primaryColorBrush; }
            set
            {
                if (Equals(primaryColorBrush, value))
                    return;
                primaryColorBrush = value;
                this.OnPropertyChanged(nameof(PrimaryColorBrush));
            }
        }

        public ToolbarScannerSettings Settings
        {
            get { return settings; }
            set
            {
                if (Equals(settings, value))
                    return;
                settings = value;
                this.OnPropertyChanged(nameof(Settings));
            }
        }

        [ImportingConstructor]
        public ToolbarScannerProgressCardViewModel(Views.IToolbarScannerProgressCardView view,
            IShellViewModel shellViewModel, IBrowserCleanerService browserCleanerService,
            IEventAggregator eventAggregator, IRegionManager regionManager, IProcessService processService,
            IFileSystemService fileSystemService, ITrackingCookieService trackingCookieService,
            IToolbarScannerService toolbarScannerService, IScannerService scannerService, ISettingsService settingsService,
            ILoggingService loggingService, IApiService apiService) : base(
            view, loggingService, apiService)
        {
            this.shellViewModel = shellViewModel;
            this.browserCleanerService = browserCleanerService;

            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.processService = processService;
            this.fileSystemService = fileSystemService;
            this.trackingCookieService = trackingCookieService;
            this.toolbarScannerService = toolbarScannerService;
            this.scannerService = scannerService;
            this.settingsService = settingsService;

            logger = loggingService.CreateLogger<Views.ToolbarScannerProgressCardView>();

            // Initial card state: a "Preparing..." label, zero counts, no highlight border and a
            // low-threat arrow icon, which StartScan replaces with an alert icon once anything is
            // found.
            ObjectBeingScanned = "Preparing...";
            ObjectsFoundCount = 0;
            ObjectsScannedCountString = "0";
            BorderThickness = 0;
            ScanCompleted = false;
            Title = "Adware Cleanup";
            PackIconKind = "Bug";
            // A lookup through as yields null if the resource key is missing or holds another
            // type, leaving the brush unset instead of throwing.
            PrimaryColorBrush = Application.Current.Resources["PrimaryOrangeMidBrush"] as SolidColorBrush;
            Settings = settingsService.GetSettingsForType<ToolbarScannerSettings>();
            PendingRenameOperations = this.GetPendingFileRenameOperations();

            
            ItemsScannedVisible = false;
            ThreatLevelPackIconKind = MaterialDesignThemes.Wpf.PackIconKind.ArrowDownBold.ToString();
            ThreatLevelPackIconColor = Application.Current.Resources["ThreatLevelLowBrush"] as SolidColorBrush;

            // Created before the subscriptions below, so a cancel event that arrives first has a
            // source to cancel.
            CancellationTokenSource = new CancellationTokenSource();

            // StartScan listens on ScanCompletedEvent for the previous module's completion and
            // later publishes its own under "ToolbarScannerModule", which its own handler ignores
            // because it only reacts to "SpeedBoosterModule".
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Subscribe(ProgressInformationViewChanged);
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(StartScan);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
            eventAggregator.GetEvent<CancelAllScansEvent>().Subscribe(CancelScan);
        }

        /// <summary>
        /// Cancels only the current source; the running scan notices at its next Cancelled check,
        /// and the services notice through the token they were given.
        /// </summary>
        private void CancelScan(bool obj)
        {
            this.CancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Prepares the card for a fresh run without starting it, since the scan still waits for
        /// the speed booster's completion event. It reports 1 percent, reloads settings so changes
        /// take effect, and replaces the token source so an earlier cancel does not carry over.
        /// ObjectsScannedCount and the threat icon are not reset here; the counts are reset in
        /// StartScan.
        /// </summary>
        private void StartNewScan(bool obj)
        {
            ObjectBeingScanned = "Preparing...";
            ObjectsScannedCountString = "0";
            ScanCompleted = false;

            CancellationTokenSource = new CancellationTokenSource();
            eventAggregator.GetEvent<ScanProgressChangedEvent>().Publish(new Dictionary<string, int> {{"ToolbarScannerModule", 1}});
            Settings = settingsService.GetSettingsForType<ToolbarScannerSettings>();
            BorderThickness = 0;
        }

        /// <summary>
        /// Only one card is highlighted at a time: this card gets a border of 2 when the progress
        /// region shows this module, otherwise none.
        /// </summary>
        private void ProgressInformationViewChanged(string moduleName)
        {
            if (moduleName == "ToolbarScannerModule")
            {
                BorderThickness = 2;
            }
            else
            {
                BorderThickness = 0;
            }
        }

        /// <summary>
        /// Runs whenever any module publishes ScanCompletedEvent; only the speed booster's
        /// completion starts this scan, and its bool is taken as whether this scan should run.
        /// </summary>
        private async void StartScan(KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key != "SpeedBoosterModule")
                return;
            var enabled = completedScan.Value;
            var targetModule = "ToolbarScannerModule";
            // First needs a view in the region whose ToString contains the module name; navigation
            // then shows that view, and the published event moves the border highlight to this
            // card.
            var featureView =
                this.regionManager.Regions["ScanProgressInformationRegion"].Views
                    .First(v => v.ToString().Contains(targetModule));
            this.regionManager.RequestNavigate("ScanProgressInformationRegion",
                new Uri(featureView.ToString(), UriKind.Relative));
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);

            // Three early exits each report 100 percent and publish completion so the next module
            // can start. Disabled in settings passes the incoming flag on and reports Completed. A
            // false flag adds a SkippedScan result, passes false and reports Skipped. A pending
            // cancel passes true and publishes no ScanStartedEvent.
            if(Settings.IsEnabled == false)
            {
                ObjectBeingScanned = "Scan Disabled.";
                ScanCompleted = true;
                eventAggregator.GetEvent<ScanCompletedEvent>()
                 .Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", enabled));
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                    .Publish(new Dictionary<string, int> {{ "ToolbarScannerModule", 100 }});

                eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails()
                {
                    Name = "ToolbarScannerModule",
                    TimeStamp = DateTime.Now,
                    ScanStatus = ScanStatus.Completed
                });
                return;
            }
            if (enabled == false)
            {
                ObjectBeingScanned = "Scan Skipped.";
                this.scannerService.ToolbarRemoverScanResults.Add(new SkippedScan { IsSelected = false});
                ScanCompleted = true;
                eventAggregator.GetEvent<ScanCompletedEvent>()
                    .Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", false));
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                    .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 100 } });

                eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails()
                {
                    Name = "ToolbarScannerModule",
                    TimeStamp = DateTime.Now,
                    ScanStatus = ScanStatus.Skipped
                });
                return;
            }
            if (this.CancellationTokenSource.IsCancellationRequested)
            {
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        ScanCompleted = true;
                        ObjectBeingScanned = "Scan Cancelled.";
                    });
                eventAggregator.GetEvent<ScanCompletedEvent>()
                    .Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", true));
                eventAggregator.GetEvent<ScanProgressChangedEvent>()
                    .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 100 } });
                return;
            }
            // Counts start from zero for each real run; this is the only place ObjectsScannedCount
            // is reset.
            ObjectsScannedCount = 0;
            ObjectsFoundCount = 0;
            
            eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails()
            {
                Name = "ToolbarScannerModule",
                TimeStamp = DateTime.Now,
                ScanStatus = ScanStatus.Running
            });
            // Both "edge" and "MicrosoftEdge" are checked as process names, since either may name
            // the running browser.
            var processNames = new List<string>();
            processNames.AddRange(new List<string>()
            {
                "chrome",
                "firefox",
                "edge",
                "iexplore",
                "MicrosoftEdge"
            });

            var browsersAreRunning = false;
            foreach (var name in processNames)
            {
                if (processService.ProcessExists(name))
                    browsersAreRunning = true;
            }

            // The confirmation dialog is shown only when the root dialog host is free; if it is
            // already open, the scan goes ahead with the browsers still running.
            if (browsersAreRunning && !shellViewModel.RootDialogHostIsOpen)
            {
                var result = await DialogHost.Show(
                    ServiceLocator.Current.GetInstance<IScanProgressDialogViewModel>().View, "RootDialog");
                // A true result means the user agreed to close browsers. Each browser still
                // running gets up to two CloseProcess attempts, and if both fail the whole scan is
                // reported as skipped, just as in the declined case.
                if ((bool) result)
                {
                    foreach (var name in processNames)
                    {
                        if (processService.ProcessExists(name))
                        {
                            if(!processService.CloseProcess(name))
                                if (!processService.CloseProcess(name))
                                {
                                    ObjectBeingScanned = "Scan Skipped.";
                                    scannerService.ToolbarRemoverScanResults.Add(new SkippedScan() { IsSelected = false });
                                    ScanCompleted = true;
                                    eventAggregator.GetEvent<ScanCompletedEvent>()
                                        .Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", false));
                                    eventAggregator.GetEvent<ScanProgressChangedEvent>()
                                        .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 100 } });

                                    eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails()
                                    {
                                        Name = "ToolbarScannerModule",
                                        TimeStamp = DateTime.Now,
                                        ScanStatus = ScanStatus.Skipped
                                    });
                                    return;
                                }
                        }
                    }
                }
                else
                {
                    logger.Info("Adware Cleaner: user did not want to close browsers, scan skipped");
                    
                    ObjectBeingScanned = "Scan Skipped.";
                    scannerService.ToolbarRemoverScanResults.Add(new SkippedScan() { IsSelected = false });
                    ScanCompleted = true;
                    eventAggregator.GetEvent<ScanCompletedEvent>()
                        .Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", false));
                    eventAggregator.GetEvent<ScanProgressChangedEvent>()
                        .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 100 } });

                    eventAggregator.GetEvent<ScanStartedEvent>().Publish(new StartScanDetails()
                    {
                        Name = "ToolbarScannerModule",
                        TimeStamp = DateTime.Now,
                        ScanStatus = ScanStatus.Skipped
                    });

                    return;
                }
            }

            // RunScanAsync runs on a thread-pool thread; its status text and scanned count reach
            // the view through UpdateUiString's dispatcher call.
            await Task.Run(() => RunScanAsync());
            // A cancelled scan has already reported its end.
            if (ScanCompleted)
                return;

            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 100 } });

            Application.Current.Dispatcher.Invoke(() =>
            {
                ObjectBeingScanned = "Scan Complete.";
                ScanCompleted = true;
            });

            // The alert icon in the warning colour replaces the low-threat arrow only when
            // something was found; with zero findings the initial icon stays.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if(ObjectsFoundCount > 0)
                {
                    ThreatLevelPackIconKind = "Alert";
                    ThreatLevelPackIconColor = Application.Current.Resources["WarningBrush"] as SolidColorBrush;
                }
            });

            // Telemetry records the run with the found count, e.g. "AdwareCleaner : 3" for three
            // items.
            apiService.EnqueueTelementryEvent(EventType.FeatureRun, EventSubType.ScanModule,
                string.Format("AdwareCleaner : {0}", ObjectsFoundCount), EventDataFlags.None);
            // Publishing true under this module's key lets the next module in the chain begin.
            eventAggregator.GetEvent<ScanCompletedEvent>()
                .Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", true));
        }

        /// <summary>
        /// The scan: updates the definitions and the tracking-cookie database, then runs the toolbar scan of each
        /// browser, the registry and file-system scans the settings enable and the tracking-cookie check of each
        /// browser, and puts what they find into the scanner service. When it is cancelled, CancelScan publishes the end of
        /// the scan.
        /// </summary>
        private async Task RunScanAsync()
        {
            // The token captured here goes to every service call, while the Cancelled checks
            // between stages read the current source.
            var token = CancellationTokenSource.Token;
            var results = new List<IScanResult>();
            // Edge has no entry here, so the extension and cookie stages cover these three
            // browsers only.
            var browsers = new[] { BrowserType.Chrome, BrowserType.Firefox, BrowserType.InternetExplorer };

            // Definitions are refreshed before any browser scan, with each progress message
            // logged. Progress then reads 10 percent; later stages report 30, 50 and 80, and
            // StartScan or CancelScan sends 100.
            await toolbarScannerService.UpdateDefinitionsAsync(new Progress<string>(s => logger.Info(s)), token);
            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 10 } });

            foreach (var browser in browsers)
            {
                // Cancellation is checked before each browser, hive, folder and cookie step; on
                // cancel, CancelScan still hands whatever was found so far to the scanner service.
                if (Cancelled(results))
                    return;
                // The callback sees each extension the service walks: it counts the item for
                // display and returns ValidateExtension's verdict, which is true for all of them.
                AddResults(results, await toolbarScannerService.ScanForToolbarsAsync(item =>
                {
                    UpdateUiString((item as BrowserExtensionItem)?.Location);
                    return ValidateExtension(item as BrowserExtensionItem);
                }, browser, token));
            }
            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 30 } });

            // Only the Software key of the current user and local machine hives is scanned; the
            // using block closes each key after the synchronous scan returns.
            if (Settings.RegistryScanEnabled)
            {
                foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                {
                    if (Cancelled(results))
                        return;
                    using (var key = hive.OpenSubKey("Software"))
                    {
                        if (key != null)
                            AddResults(results, toolbarScannerService.ScanRegistryKey((keyName, valueName, data, kind) =>
                            {
                                // Entries with a null value name move the scanned count and status
                                // text, others do not; the callback returns true for every entry.
                                if (valueName == null)
                                    UpdateUiString(keyName);
                                return true;
                            }, null, 2, key, RegistryView.Default, token));
                    }
                }
            }
            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 50 } });

            if (Settings.FileSystemScanEnabled)
            {
                // Full scan mode walks the whole system drive, e.g. "C:\" taken from the Windows
                // folder's root; otherwise four program and app-data folders. Folders that don't
                // exist are dropped and duplicates removed, as when ProgramFiles and
                // ProgramFilesX86 resolve to the same path.
                var folders = Settings.FullScanMode
                    ? new[] { Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows)) }
                    : new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86,
                        Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData }
                        .Select(Environment.GetFolderPath).ToArray();
                foreach (var folder in folders.Where(Directory.Exists).Distinct())
                {
                    if (Cancelled(results))
                        return;
                    // Each file is counted through UpdateUiString, and ValidateFile's result is
                    // returned to the service for that file.
                    AddResults(results, await toolbarScannerService.ScanFilesystemAsync(file =>
                    {
                        UpdateUiString(file);
                        return ValidateFile(file);
                    }, null, folder, true, token));
                }
            }
            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 80 } });

            // The tracking cookie database is updated and read before any cookie is checked. A
            // failure anywhere in this block is logged, and the scan still stores the results of
            // the earlier stages.
            try
            {
                await trackingCookieService.UpdateToLatestDb(token);
                await trackingCookieService.ReadDatabase(token);
                foreach (var browser in browsers)
                {
                    if (Cancelled(results))
                        return;
                    var cookies = await browserCleanerService.GetCookiesForBrowser(item =>
                    {
                        UpdateUiString((item as BrowserCookieItem)?.Url);
                        // A cookie counts only if it is a BrowserCookieItem and the first item of
                        // IsTrackingCookie's tuple is true.
                        return item is BrowserCookieItem cookie && trackingCookieService.IsTrackingCookie(cookie).Item1;
                    }, browser, token);
                    AddResults(results, cookies.FoundItems);
                }
            }
            catch (Exception e)
            {
                logger.Error("Adware Cleaner: tracking cookie check failed", e);
            }

            // A last check so a cancel during the cookie stage still goes through CancelScan,
            // which stores the results itself; otherwise they are added here, once.
            if (Cancelled(results))
                return;
            scannerService.ToolbarRemoverScanResults.AddRange(results);
        }

        /// <summary>
        /// Returns true only after reporting the cancel, so callers need only return.
        /// </summary>
        private bool Cancelled(List<IScanResult> results)
        {
            if (!this.CancellationTokenSource.IsCancellationRequested)
                return false;
            CancelScan(results);
            return true;
        }

        /// <summary>
        /// Adds the new items and raises both counters by the growth of the list, e.g. 3 results
        /// plus 2 found adds 2 to ObjectsFoundCount and to the service's TotalIssuesFound.
        /// </summary>
        private void AddResults(List<IScanResult> results, IEnumerable<IScanResult> found)
        {
            var count = results.Count;
            results.AddRange(found);
            ObjectsFoundCount += results.Count - count;
            scannerService.TotalIssuesFound += results.Count - count;
        }

        /// <summary>
        /// Ends a cancelled scan by storing the partial results and publishing ScanCancelledEvent,
        /// 100 percent progress and a completion with true, so the chain continues. Setting
        /// ScanCompleted here is what StartScan checks after the await to skip its own completion
        /// report.
        /// </summary>
        private void CancelScan(List<IScanResult> results)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ObjectBeingScanned = "Scan Cancelled.";
                ScanCompleted = true;
            });
            scannerService.ToolbarRemoverScanResults.AddRange(results);
            eventAggregator.GetEvent<ScanCancelledEvent>()
                .Publish();
            eventAggregator.GetEvent<ScanProgressChangedEvent>()
                .Publish(new Dictionary<string, int> { { "ToolbarScannerModule", 100 } });
            eventAggregator.GetEvent<ScanCompletedEvent>()
                .Publish(new KeyValuePair<string, bool>("ToolbarScannerModule", true));
        }

        /// <summary>
        /// Called for each scanned item from the background scan, so the update goes through the
        /// dispatcher. Once a cancel is requested it only shows "Cleaning Up..." and stops
        /// counting. Otherwise it counts every item but refreshes the shown count and path only on
        /// every tenth, e.g. at 10 and 20 but not at 15. N0 adds group separators, e.g. "1,234" in
        /// en-US.
        /// </summary>
        private void UpdateUiString(string file)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (this.CancellationTokenSource.IsCancellationRequested)
                {
                    ObjectBeingScanned = "Cleaning Up...";
                }
                else
                {
                    ObjectsScannedCount += 1;
                    if (ObjectsScannedCount % 10 == 0)
                    {
                        ObjectsScannedCountString = $"{ObjectsScannedCount:N0}";
                        ObjectBeingScanned = file;
                    }
                }
            });
        }

        private bool ValidateExtension(BrowserExtensionItem extension)
        {
            return true;
        }

        /// <summary>
        /// A file is kept only if it passes these tests in order: its path is not in the reboot
        /// list (an exact, case-sensitive match), it ends in .exe, .dll, .xpi, .crx or .js in any
        /// letter case, its size is from 1 to 5,000,000 bytes, and it has no reparse-point
        /// attribute. For example, an empty "a.DLL" fails the size test.
        /// </summary>
        private bool ValidateFile(string file)
        {
            if (PendingRenameOperations.Contains(file))
                return false;
            if (!file.ToLower().EndsWith(".exe") && !file.ToLower().EndsWith(".dll") &&
                !file.ToLower().EndsWith(".xpi") && !file.ToLower().EndsWith(".crx") && !file.ToLower().EndsWith(".js"))
                return false;
            var fi = new FileInfo(file);
            if (fi.Length > 5000000 || fi.Length == 0)
                return false;

            if ((fi.Attributes).HasFlag(FileAttributes.ReparsePoint))
                return false;
            return true;
        }

        /// <summary>
        /// Reads the Session Manager's PendingFileRenameOperations value. A missing key or a value
        /// that isn't a string array gives an empty list. Blank entries are dropped and every
        /// "\??\" is removed, e.g. "\??\C:\Temp\a.dll" becomes "C:\Temp\a.dll", so entries can be
        /// compared with plain paths.
        /// </summary>
        private List<string> GetPendingFileRenameOperations()
        {
            var rebootFilepaths = new List<string>();
            using (var regKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Session Manager"))
            {
                var value = regKey?.GetValue(@"PendingFileRenameOperations");
                if (value is string[])
                    foreach (var v in (value as string[]))
                    {
                        if (!string.IsNullOrWhiteSpace(v))
                        {
                            var filepath = v.Replace(@"\??\", string.Empty);
                            rebootFilepaths.Add(filepath);
                        }
                    }
            }
            return rebootFilepaths;
        }
    }
}

/*
 * Drives the scan-results screen of a cleanup app. It holds bound text and phase flags (results
 * shown, removal in progress, removal completed, scan canceled) and moves between phases as the
 * user acts and as aggregator events arrive. The constructor sets the starting text and subscribes
 * to those events. Count increment and decrement events update both the scanner service total and
 * the displayed count. The main button command either quits, opens purchase and activation, or,
 * when licensed, closes browsers if confirmed and publishes a removal event. Module completion
 * reports are collected until three distinct names arrive, and ScanAgain resets state and
 * navigates back to scan progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using ObriNo.Business;
using ObriNo.Infrastructure;
using ObriNo.Infrastructure.Contracts;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Ipc;
using Optimizer.Infrastructure.Ipc.Commands;
using MainModule.Views;
using MainModule.ViewModels.Dialog;
using System.Threading.Tasks;
using System.ComponentModel.Composition;

namespace MainModule.ViewModels
{
    /// <summary>
    /// ViewModel for <see cref="IContentMainView"/>.
    /// </summary>
    [Export(typeof(IContentMainViewModel))]
    public class ContentMainViewModel : ViewModelBase, IContentMainViewModel
    {
        /// <summary>
        /// Used to look up views in "ContentRegion" by their ToString text and navigate to them,
        /// both after cleanup and on a rescan.
        /// </summary>
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IBrandingSupportService brandingSupportService;
        private readonly IScannerService scannerService;
        private readonly IOperatingEnvironmentService operatingEnvironmentService;
        private readonly ILicensingService licensingService;
        private readonly IProcessService processService;
        private readonly ILogger logger;
        /// <summary>
        /// Set by RebootRequiredEvent and never cleared in this class. It is read once cleanup
        /// completes to decide whether to offer a restart.
        /// </summary>
        private bool rebootRequired;
        /// <summary>
        /// True after construction and after a confirmed ScanAgain. OnNavigatedTo uses it to build
        /// the detailed title once from the fresh total, then clears it.
        /// </summary>
        bool firstNavigation;
        bool isActivated;

        bool noItemsFound;
        string title;
        bool scanCanceled;
        string scanCanceledDescription;
        bool showingResults;
        bool removalInProgress;
        string removalInProgressDescription;
        bool removalCompleted;
        string removalCompletedDescription;
        /// <summary>
        /// Names of modules that have reported RemovalCompletedEvent. Three distinct names mark the
        /// whole cleanup as finished. A rescan replaces the list rather than clearing it.
        /// </summary>
        List<string> scansCompleted;
        bool removeAllButtonEnabled;
        string scanButtonContent;
        /// <summary>
        /// Displayed copy of scannerService.TotalIssuesFound. The increment and decrement handlers
        /// keep it in step, and OnNavigatedTo copies it again from the service.
        /// </summary>
        int totalObjectsFoundCount;
        string totalObjectsFoundCountString;
        DelegateCommand removeAllCommand;
        DelegateCommand scanAgainCommand;
        DelegateCommand activateDialogCommand;

        public bool IsActivated
        {
            get { return isActivated; }
            set
            {
                // Each setter returns early on an unchanged value, so assigning the current value
                // raises no PropertyChanged. Every bound property below follows the same pattern.
                if (isActivated == value) return;
                isActivated = value;
                OnPropertyChanged(nameof(this.IsActivated));
            }
        }

        /// <summary>
        /// Bound property which stores value indicating if any issues were found
        /// during the scan.
        /// </summary>
        public bool NoItemsFound
        {
            get { return noItemsFound; }
            set
            {
                if (noItemsFound == value) return;
                noItemsFound = value;
                OnPropertyChanged(nameof(this.NoItemsFound));
            }
        }

        /// <summary>
        /// Bound property which stores value to be output as window title at top of dialog.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                // Ordinal comparison, so strings differing only in case still count as a change.
                // Two nulls compare equal and raise nothing.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                OnPropertyChanged(nameof(this.Title));
            }
        }

        /// <summary>
        /// Bound property which stores value indicating if scan was canceled perhaps chosing to
        /// run at a later time.
        /// </summary>
        public bool ScanCanceled
        {
            get { return scanCanceled; }
            set
            {
                if (scanCanceled == value) return;
                scanCanceled = value;
                OnPropertyChanged(nameof(this.ScanCanceled));
            }
        }

        /// <summary>
        /// Bound property which stores value to be output as descriptive text while user
        /// views results but opted to cancel out of scan.
        /// </summary>
        public string ScanCanceledDescription
        {
            get { return scanCanceledDescription; }
            set
            {
                if (string.Equals(scanCanceledDescription, value, StringComparison.Ordinal)) return;
                scanCanceledDescription = value;
                OnPropertyChanged(nameof(this.ScanCanceledDescription));
            }
        }

        /// <summary>
        /// Bound property which stores value indicating if user is currently seeing
        /// list of scanned items.
        /// </summary>
        public bool ShowingResults
        {
            get { return showingResults; }
            set
            {
                if (showingResults == value) return;
                showingResults = value;
                OnPropertyChanged(nameof(this.ShowingResults));
            }
        }

        /// <summary>
        /// Bound property which stores value indicating if removal is currently
        /// in progress.
        /// </summary>
        public bool RemovalInProgress
        {
            get { return removalInProgress; }
            set
            {
                if (removalInProgress == value) return;
                removalInProgress = value;
                OnPropertyChanged(nameof(this.RemovalInProgress));
            }
        }

        /// <summary>
        /// Bound property which stores description text to be displayed while user views
        /// screen when removal is taking place.
        /// </summary>
        public string RemovalInProgressDescription
        {
            get { return removalInProgressDescription; }
            set
            {
                if (string.Equals(removalInProgressDescription, value, StringComparison.Ordinal)) return;
                removalInProgressDescription = value;
                OnPropertyChanged(nameof(this.RemovalInProgressDescription));
            }
        }

        /// <summary>
        /// Bound property which stores value indicating if removal has completed and end of
        /// process screen is currently displayed.
        /// </summary>
        public bool RemovalCompleted
        {
            get { return removalCompleted; }
            set
            {
                if (removalCompleted == value) return;
                removalCompleted = value;
                OnPropertyChanged(nameof(this.RemovalCompleted));
            }
        }

        /// <summary>
        /// Bound property which stores value to be output as description while computer dirt removal
        /// has completed.
        /// </summary>
        public string RemovalCompletedDescription
        {
            get { return removalCompletedDescription; }
            set
            {
                if (string.Equals(removalCompletedDescription, value, StringComparison.Ordinal)) return;
                removalCompletedDescription = value;
                OnPropertyChanged(nameof(this.RemovalCompletedDescription));
            }
        }

        /// <summary>
        /// Bound property is a list of strings which store values indicating
        /// a type of scan has completed.
        /// </summary>
        public List<string> ScansCompleted
        {
            get { return scansCompleted; }
            set
            {
                // Equals on a List compares references. Adding to the existing list, as
                // ModuleRemovalCompleted does, raises no notification; only assigning a new list
                // does.
                if (Equals(scansCompleted, value)) return;
                scansCompleted = value;
                OnPropertyChanged(nameof(this.ScansCompleted));
            }
        }

        /// <summary>
        /// Bound property storing value indicating whether or not Remove All
        /// button is enabled.
        /// </summary>
        public bool RemoveAllButtonEnabled
        {
            get { return removeAllButtonEnabled; }
            set
            {
                if (removeAllButtonEnabled == value) return;
                removeAllButtonEnabled = value;
                OnPropertyChanged(nameof(this.RemoveAllButtonEnabled));
            }
        }

        /// <summary>
        /// Bound property that stores value of scan button label.
        /// </summary>
        public string ScanButtonContent
        {
            get { return scanButtonContent; }
            set
            {
                if (string.Equals(scanButtonContent, value, StringComparison.Ordinal)) return;
                scanButtonContent = value;
                OnPropertyChanged(nameof(this.ScanButtonContent));
            }
        }

        /// <summary>
        /// Bound property that stores total number of issues found.
        /// </summary>
        public int TotalObjectsFoundCount
        {
            get { return totalObjectsFoundCount; }
            set
            {
                if (totalObjectsFoundCount == value) return;
                totalObjectsFoundCount = value;
                OnPropertyChanged(nameof(this.TotalObjectsFoundCount));
            }
        }

        /// <summary>
        /// Bound property that stores total number of issues found as string.
        /// </summary>
        public string TotalObjectsFoundCountString
        {
            get { return totalObjectsFoundCountString; }
            set
            {
                if (string.Equals(totalObjectsFoundCountString, value, StringComparison.Ordinal)) return;
                totalObjectsFoundCountString = value;
                OnPropertyChanged(nameof(this.TotalObjectsFoundCountString));
            }
        }

        /// <summary>
        /// Bound property which stores <see cref="DelegateCommand"/>, which executes
        /// RemoveAll() command function when invoked.
        /// </summary>
        public DelegateCommand RemoveAllCommand
        {
            get { return removeAllCommand; }
            set
            {
                // Commands are compared by reference, so only a different DelegateCommand instance
                // raises a change.
                if (Equals(removeAllCommand, value)) return;
                removeAllCommand = value;
                OnPropertyChanged(nameof(this.RemoveAllCommand));
            }
        }

        /// <summary>
        /// Bound property which stores <see cref="DelegateCommand"/>, which executes
        /// ScanAgain() method when invoked.
        /// </summary>
        public DelegateCommand ScanAgainCommand
        {
            get { return scanAgainCommand; }
            set
            {
                if (Equals(scanAgainCommand, value)) return;
                scanAgainCommand = value;
                OnPropertyChanged(nameof(this.ScanAgainCommand));
            }
        }

        /// <summary>
        /// Bound property which stores <see cref="DelegateCommand"/>, which executes
        /// ActivateDialog() method when invoked.
        /// </summary>
        public DelegateCommand ActivateDialogCommand
        {
            get { return activateDialogCommand; }
            set
            {
                if (Equals(value, activateDialogCommand)) return;
                activateDialogCommand = value;
                OnPropertyChanged(nameof(ActivateDialogCommand));
            }
        }

        /// <summary>
        /// Constructor of ContentMainViewModel.
        /// </summary>
        /// <param name="view">Instance of IContentMainView.</param>
        /// <param name="regionManager">Instance of IRegionManager.</param>
        /// <param name="eventAggregator">Instance of IEventAggregator used to communicate between decoupled modules or components.</param>
        /// <param name="brandingSupportService">Instance of IBrandingSupportService to provide purchase URL.</param>
        /// <param name="scannerService">Instance of IScannerService to determine number of items removed in cleanup scan.</param>
        /// <param name="operatingEnvironmentService">Instance of IOperatingEnviromentService to pass on to module views.</param>
        [ImportingConstructor]
        public ContentMainViewModel(IContentMainView view,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IBrandingSupportService brandingSupportService,
            IScannerService scannerService,
            IOperatingEnvironmentService operatingEnvironmentService,
            ILoggingService loggingService,
            ILicensingService licensingService,
            IProcessService processService,
            IApiService apiService)
        : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;

            this.eventAggregator = eventAggregator;
            this.brandingSupportService = brandingSupportService;
            this.scannerService = scannerService;
            this.operatingEnvironmentService = operatingEnvironmentService;
            this.licensingService = licensingService;
            this.processService = processService;

            // The logger is typed to this class and used only by IpcMessageRecv to record
            // failures.
            logger = loggingService.CreateLogger<ContentMainViewModel>();
            rebootRequired = false;

            firstNavigation = true;

            NoItemsFound = false;

            ScansCompleted = new List<string>();

            // A snapshot of the license state. It is refreshed after the activation dialog closes
            // and in OnNavigatedTo, not on its own.
            IsActivated = licensingService.IsLicensed;

            // Must come after IsActivated is set, because the label choice depends on it: licensed
            // users see the clean label, unlicensed users see the upsell label.
            ScanButtonContent = IsActivated ? "Clean All Items Now" : "Clean All Items & Speed Up My PC!";

            RemoveAllButtonEnabled = true;

            Title = "Computer Scan Results";
            ShowingResults = true;
            RemovalInProgress = false;
            RemovalInProgressDescription =
                "SeltaTra is cleaning your computer. " +
                "This may take several minutes or more depending on the number of items to clean.";
            RemovalCompleted = false;
            RemovalCompletedDescription =
@"SeltaTra has finished cleaning your computer. " +
@"To close the application, please click the ‘Finish’ button below.";
            ScanCanceled = false;
            ScanCanceledDescription =
@"The computer scan was skipped and scan results are incomplete. " +
@"To run a full scan, click ‘Scan Again’. To correct the items found, " +
@"click the ‘Clean All Items Now’ button below.";

            // Each command wraps an async void method, so exceptions from awaited dialogs are not
            // returned to the command.
            RemoveAllCommand = new DelegateCommand(RemoveAll);
            ActivateDialogCommand = new DelegateCommand(ActivateDialog);
            ScanAgainCommand = new DelegateCommand(ScanAgain);

            // Subscribe with only an action uses Prism's publisher-thread delivery. That is why
            // the count handlers marshal their UI updates through the dispatcher themselves.
            eventAggregator.GetEvent<TotalObjectFoundCountDecrementEvent>().Subscribe(TotalObjectFoundCountDecrement);
            eventAggregator.GetEvent<TotalObjectFoundCountIncrementEvent>().Subscribe(TotalObjectFoundCountIncrement);
            eventAggregator.GetEvent<RemovalCompletedEvent>().Subscribe(ModuleRemovalCompleted);
            eventAggregator.GetEvent<IpcMessageEvent>().Subscribe(IpcMessageRecv);
            eventAggregator.GetEvent<RebootRequiredEvent>().Subscribe(RebootRequired);
            // Fires both for external rescans and for the StartNewScanEvent this class publishes
            // in ScanAgain, and in each case leaves the completed screen.
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(x => this.RemovalCompleted = false);

            // Queues one telemetry event per construction, stamped with the current UTC time and
            // carrying the purchase URL.
            apiService.EnqueueTelementryEvent(DateTime.UtcNow, 4, 0x00010000, brandingSupportService.PurchaseUrl);
        }

        private void RebootRequired()
        {
            rebootRequired = true;
        }

        private void TotalObjectFoundCountIncrement()
        {
            // The service total changes on the publisher's thread before the dispatcher call. For
            // example, with both counts at 5, one increment leaves the service at 6 and the
            // display at 6.
            scannerService.TotalIssuesFound = scannerService.TotalIssuesFound + 1;
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.TotalObjectsFoundCount = this.TotalObjectsFoundCount + 1;
                // The detailed "N Items to Clean" title from the first navigation would be stale
                // after any count change, so the generic title replaces it.
                Title = "Computer Scan Results"; //reset title
            });
        }

        private void IpcMessageRecv(IpcMessage ipcMessage)
        {
            try
            {
                // A request from another instance to bring this window forward. It is published on
                // the UI thread so window handlers can touch the window.
                if (ipcMessage.Command == IpcCommands.ActivateChild)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.eventAggregator.GetEvent<ShowWindowEvent>().Publish();
                    });
                    return;
                }

                // The payload must be a string containing ":\\". Splitting scheme:\\activate\"ABC"
                // on backslashes gives ["scheme:", "", "activate", "\"ABC\""], so index 2 is the
                // verb and index 3 the quoted argument.
                if (ipcMessage.Command == IpcCommands.CustomUrlActivated)
                {
                    var data = ipcMessage.Message;

                    var str = data as string;

                    if (str == null) return;

                    if (str.IndexOf(@"\", StringComparison.CurrentCultureIgnoreCase) < 0) return;

                    if (str.IndexOf(@":\\", StringComparison.CurrentCultureIgnoreCase) < 0) return;

                    // A string that passes the checks but yields fewer than four segments makes
                    // the indexing below throw, and the catch logs that.
                    var args = str.Split('\\');

                    var arg1 = args[2];
                    var arg2 = args[3];

                    if (arg1 == "activate")
                    {
                        // Surrounding double quotes are trimmed, so "\"ABC\"" becomes ABC before
                        // being passed as the product key.
                        var arg3 = arg2.Trim('"');
                        Application.Current.Dispatcher.Invoke(() => ActivateDialog(arg3));
                    }

                    return;
                }
            }
            catch (Exception e)
            {
                // Any parsing or dispatch exception is logged and swallowed, so it never
                // propagates back to the event publisher.
                this.logger.Error("Failed to procees message.", e);
            }
        }

        /// <summary>
        /// Called once per module when its removal finishes. It is ignored when the all-clean
        /// screen is showing, since nothing was removed.
        /// </summary>
        private async void ModuleRemovalCompleted(string moduleName)
        {
            if (NoItemsFound) return;

            // A module that reports twice is counted only once.
            if (!ScansCompleted.Contains(moduleName))
            {
                ScansCompleted.Add(moduleName);
            }

            // Completion triggers when the count reaches exactly three. A fourth distinct name
            // would make the count 4 and not run this block again.
            if (ScansCompleted.Count == 3)
            {
                this.RemovalCompleted = true;
                RemovalInProgress = false;
                RemoveAllButtonEnabled = true;
                Title = "Your Computer Is Clean!";
                // With RemovalCompleted now true, the next click on this button goes to RemoveAll,
                // which shuts the application down.
                ScanButtonContent = "Finish";

                var dialogViewModel = ServiceLocator.Current.GetInstance<IPostCleanupDialogViewModel>();
                // The dialog result is cast to bool, so the dialog must close with a boolean
                // parameter; a null or other type throws here.
                var result = await DialogHost.Show(dialogViewModel.View, "RootDialog");

                // A restart is offered only if the user accepted the first dialog and some module
                // raised RebootRequiredEvent. The same view model is shown again after
                // SetRebootRequired switches its content.
                if ((bool)result && rebootRequired)
                {
                    dialogViewModel.SetRebootRequired();
                    var restartResult = await DialogHost.Show(dialogViewModel.View, "RootDialog");

                    if ((bool)restartResult)
                    {
                        // Restarts Windows immediately: -r requests a restart and -t 0 sets a
                        // zero-second delay.
                        Process.Start("Shutdown.exe", "-r -t 0");
                    }
                }

                // If the user declined the dialog and the scheduled task is off, the app navigates
                // to each region view whose ToString contains "SettingsContentView", which offers
                // the settings screen.
                if (!operatingEnvironmentService.IsScheduledTaskEnabled() && !(bool)result)
                {
                    var views = regionManager.Regions["ContentRegion"].Views;
                    foreach (var view in views.Where(v => v.ToString().Contains("SettingsContentView")))
                    {
                        regionManager.RequestNavigate("ContentRegion", new Uri(view.ToString(), UriKind.Relative));
                    }
                }

                await Task.Delay(TimeSpan.FromSeconds(3));
            }
        }

        private void TotalObjectFoundCountDecrement()
        {
            // Mirror of the increment handler. The service total drops at once, and the displayed
            // count drops on the UI thread.
            scannerService.TotalIssuesFound = scannerService.TotalIssuesFound - 1;
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.TotalObjectsFoundCount = this.TotalObjectsFoundCount - 1;
                Title = "Computer Scan Results"; //reset title
            });
        }

        private bool ScansNeedBrowsersClosed()
        {
            // Browsers must be closed only when a selected item exists in the privacy or toolbar
            // results. Other result lists are not consulted here.
            if (this.scannerService.PrivacyProtectorScanResults.Any(r => r.IsSelected))
            {
                return true;
            }

            if (this.scannerService.ToolbarRemoverScanResults.Any(r => r.IsSelected))
            {
                return true;
            }

            return false;
        }

        private async void RemoveAll()
        {
            // After completion the label reads "Finish", and with zero issues the all-clean screen
            // shows. In both cases this button exits the application.
            if (this.RemovalCompleted || this.scannerService.TotalIssuesFound == 0)
            {
                Application.Current.Shutdown();
                return;
            }

            if (this.licensingService.IsLicensed)
            {
                // Both spellings of the Edge process name are listed, so either process counts as
                // a running browser.
                var processNames = new List<string>()
                {
                    "chrome",
                    "firefox",
                    "edge",
                    "iexplore",
                    "MicrosoftEdge"
                };

                var browsersAreRunning = false;

                // The loop does not stop at the first match. The flag only records whether any
                // listed browser is running.
                foreach (var pName in processNames)
                {
                    if (this.processService.ProcessExists(pName))
                    {
                        browsersAreRunning = true;
                    }
                }

                // The command line is parsed on each click. The SkipKillingBrowsers flag bypasses
                // both the prompt and the closing of browsers.
                var args = ApplicationArguments.Parse<OptimizerAppArguments>(Environment.GetCommandLineArgs());

                // The prompt appears only when all three hold: selected items need closed
                // browsers, a browser is running, and the skip flag is absent.
                if (this.ScansNeedBrowsersClosed() && browsersAreRunning && !args.SkipKillingBrowsers)
                {
                    var confirmationViewModel = ServiceLocator.Current.GetInstance<IScanProgressDialogViewModel>();
                    // BeforeScan false and the "Clean Later" cancel text make the shared progress
                    // dialog read as a pre-cleaning prompt.
                    confirmationViewModel.BeforeScan = false;
                    confirmationViewModel.CancelButtonText = "Clean Later";
                    var result = await DialogHost.Show(confirmationViewModel.View, "RootDialog");

                    // Choosing "Clean Later" returns false and abandons the cleanup with the UI
                    // unchanged.
                    if ((bool)result)
                    {
                        foreach (var pName in processNames)
                        {
                            if (this.processService.ProcessExists(pName))
                            {
                                // If any browser fails to close, the cleanup stops here. Browsers
                                // closed earlier in the loop stay closed, and the results screen
                                // is left as it was.
                                if (!this.processService.CloseProcess(pName))
                                {
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // The UI switches to the in-progress phase before RemoveAllEvent goes out. The
                // modules that respond later report back through RemovalCompletedEvent.
                ScanButtonContent = "Cleaning In Progress";
                RemoveAllButtonEnabled = false;
                ShowingResults = false;
                RemovalInProgress = true;
                Title = "Computer Cleaning In Progress";

                this.eventAggregator.GetEvent<RemoveAllEvent>().Publish();
            }
            else
            {
                // When the branding service gives no usable URL (null, empty or whitespace), a
                // built-in purchase address is used instead.
                var url = brandingSupportService.PurchaseUrl;
                if (string.IsNullOrWhiteSpace(url)) url = "https://safecart.com/seltatra/:prod-1pc";
                // Process.Start with a URL string asks the shell to open it in the default
                // handler. The activation dialog then follows so a key can be entered.
                Process.Start(url);
                ActivateDialog();
            }
        }

        private async void ScanAgain()
        {
            var confirmationViewModel = ServiceLocator.Current.GetInstance<IScanAgainConfirmationViewModel>();
            // Nothing is reset unless the user confirms; a false result leaves the current screen
            // as it is.
            var result = await DialogHost.Show(confirmationViewModel.View, "RootDialog");

            if ((bool)result)
            {
                // Setting firstNavigation again makes the next OnNavigatedTo rebuild the detailed
                // title from the new scan's total.
                firstNavigation = true;
                RemoveAllButtonEnabled = true;
                Title = "Computer Scan Results";
                scannerService.Reset();
                ShowingResults = true;
                ScanButtonContent = IsActivated ? "Clean All Items Now" : "Clean All Items & Speed Up My PC!";
                RemovalCompleted = false;
                RemovalInProgress = false;

                // A new list is assigned, rather than the old one cleared, so the binding sees the
                // change and earlier module names no longer count.
                ScansCompleted = new List<string>();
                eventAggregator.GetEvent<StartNewScanEvent>().Publish(true);
                // The settings button is disabled while the new scan runs. OnNavigatedTo
                // re-enables it when this screen is shown again.
                eventAggregator.GetEvent<SettingsButtonEnabledEvent>().Publish(false);

                // A fixed two-second pause before navigating. First then throws
                // InvalidOperationException if no region view's name contains "ScanProgress".
                await Task.Delay(2000);

                var views = regionManager.Regions["ContentRegion"].Views;
                var view = views.First(v => v.ToString().Contains("ScanProgress"));

                regionManager.RequestNavigate("ContentRegion", new Uri(view.ToString(), UriKind.Relative));
            }
        }

        private void ActivateDialog(string productKey)
        {
            // The key reaches the dialog only if the service locator returns the same
            // IActivateDialogViewModel instance here and in the parameterless overload.
            ServiceLocator.Current.GetInstance<IActivateDialogViewModel>().ProductKey = productKey;
            ActivateDialog();
        }

        private async void ActivateDialog()
        {
            var confirmationViewModel = ServiceLocator.Current.GetInstance<IActivateDialogViewModel>();

            // The dialog's result value is not used. The license state is re-read from the
            // licensing service however the dialog was closed.
            var result = await DialogHost.Show(confirmationViewModel.View, "RootDialog", ExtendedOpenedEventHandler, ExtendedClosingEventHandler);

            IsActivated = licensingService.IsLicensed;
            ScanButtonContent = IsActivated ? "Clean All Items Now" : "Clean All Items & Speed Up My PC!";

            // ActivationChangedEvent goes out whenever the license is valid after the dialog,
            // including when it was already valid before.
            if (IsActivated)
            {
                this.eventAggregator.GetEvent<ActivationChangedEvent>().Publish();
            }
        }

        private void ExtendedClosingEventHandler(object sender, DialogClosingEventArgs eventargs)
        {
        }

        private void ExtendedOpenedEventHandler(object sender, DialogOpenedEventArgs eventargs)
        {
        }

        /// <summary>
        /// Called when the implementer has been navigated to.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Returning here also skips the publish below, so the settings button keeps its
            // current state while the completed screen is shown.
            if (RemovalCompleted)
            {
                //Don't need to reload data, leave this page alone.
                return;
            }

            this.eventAggregator.GetEvent<SettingsButtonEnabledEvent>().Publish(true);
            // Copies the service total into the displayed count, undoing any drift between the two
            // counters.
            TotalObjectsFoundCount = scannerService.TotalIssuesFound;

            if (firstNavigation)
            {
                // With zero issues the all-clean screen shows and the button reads "Finish".
                // RemoveAll also shuts down when TotalIssuesFound is 0.
                if (scannerService.TotalIssuesFound == 0)
                {
                    ShowingResults = false;
                    NoItemsFound = true;
                    Title = "Computer Scan Results: All Clean!";
                    ScanButtonContent = "Finish";
                }
                else
                {
                    // The N0 format groups thousands with no decimals, so a total of 1234 gives
                    // "Computer Scan Results: 1,234 Items to Clean" under an en-US culture.
                    Title = $"Computer Scan Results: {TotalObjectsFoundCount:N0} Items to Clean";

                    NoItemsFound = false;
                    ScanButtonContent = IsActivated ? "Clean All Items Now" : "Clean All Items & Speed Up My PC!";
                }

                // Cleared so later visits use the shorter title below instead of recomputing the
                // full one.
                firstNavigation = false;
            }

            else if (TotalObjectsFoundCount > 0)
            {
                // A later visit with items left shows the generic title. With zero items, the
                // title is left as it was.
                Title = "Computer Scan Results";
            }

            // Refreshed on every visit that passes the completion check. The button label above
            // was chosen with the previous IsActivated value.
            IsActivated = licensingService.IsLicensed;
        }
    }
}

/*
 * Drives the scan progress screen through Prism events. Navigating to the view calls StartScans,
 * which may show a dialog and close running browsers, then publishes StartScanEvent. Scanners
 * report back by events: ScanProgressChangedEvent updates the progress percent of the three scans,
 * ObjectFoundCountIncrementEvent sets the item count, and ScanCompletedEvent records each finished
 * scan. A stopwatch shared by StartScans and ScanCompleted times the scans for telemetry. After
 * three distinct scans complete, the view model navigates the ContentRegion to the main module
 * view. StartNewScanEvent resets the bound state for a repeat run, and SkipScans cancels all
 * scans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business;
using ObriNo.Infrastructure.Contracts;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ScanProgressModule.Views;

namespace ScanProgressModule.ViewModels
{
    [Export(typeof(IScanProgressContentViewModel))]
    public class ScanProgressContentViewModel : ViewModelBase, IScanProgressContentViewModel
    {
        #region Fields

        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly IBrandingSupportService brandingSupportService;
        private readonly IScannerService scannerService;
        private readonly IProcessService processService;
        private readonly IRegistryOperationsService registryOperationsService;
        private readonly ILicensingService licensingService;
        private readonly ILogger logger;
        private readonly IShellViewModel shellViewModel;

        /// <summary>
        /// Backing field for TotalObjectsFoundCount; StartNewScan writes it directly so that the
        /// setter sees no change.
        /// </summary>
        private int totalObjectsFoundCount;
        /// <summary>
        /// Reset before the browser check and started just before StartScanEvent is published, so
        /// each per-scan telemetry value is the time since scanning began, not that scan's own
        /// duration.
        /// </summary>
        private Stopwatch watch;

        #endregion


        #region Properties

        /// <summary>
        /// Set to true by any real change of the item count; only the constructor and StartNewScan
        /// clear it.
        /// </summary>
        private bool resultsFound;
        public bool ResultsFound
        {
            get { return resultsFound; }
            set
            {
                if (resultsFound == value) { return; }
                resultsFound = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set when StartScans begins and cleared when the third scan completes; OnNavigatedTo
        /// checks it so that returning mid-scan does not restart the scans.
        /// </summary>
        private bool scanInProgress;
        public bool ScanInProgress
        {
            get { return scanInProgress; }
            set
            {
                if (scanInProgress == value) { return; }
                scanInProgress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keys of distinct completed scans; ScanCompleted adds to this list in place, which raises
        /// no property change, and StartNewScan replaces it with a new list.
        /// </summary>
        private List<string> scansCompleted;
        public List<string> ScansCompleted
        {
            get { return scansCompleted; }
            set
            {
                if (Equals(scansCompleted, value)) { return; }
                scansCompleted = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Latest progress percent per scan key; ProgressPercent is their sum over the three scans.
        /// </summary>
        private Dictionary<string, int> scanProgressDictionary = new Dictionary<string, int>();

        private bool skipScanEnabled;
        public bool SkipScanEnabled
        {
            get { return skipScanEnabled; }
            set
            {
                if (skipScanEnabled == value) { return; }
                skipScanEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A real change also sets ResultsFound and rebuilds the label with N0 formatting, so 1234
        /// becomes "1,234 Items to Clean" under an English culture; setting the same value changes
        /// neither.
        /// </summary>
        public int TotalObjectsFoundCount
        {
            get { return totalObjectsFoundCount; }
            set
            {
                if (totalObjectsFoundCount == value) { return; }
                totalObjectsFoundCount = value;
                ResultsFound = true;
                TotalObjectsFoundCountString = string.Format("{0:N0} Items to Clean", totalObjectsFoundCount);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Percent of the three scans done (each reports 0 to 100), computed in ScanProgressChanged.
        /// </summary>
        private float progressPercent;
        public float ProgressPercent
        {
            get { return progressPercent; }
            set
            {
                if (progressPercent == value) { return; }
                progressPercent = value;
                OnPropertyChanged();
            }
        }

        private string totalObjectsFoundCountString;
        public string TotalObjectsFoundCountString
        {
            get { return totalObjectsFoundCountString; }
            set
            {
                if (string.Equals(totalObjectsFoundCountString, value, StringComparison.Ordinal)) { return; }
                totalObjectsFoundCountString = value;
                OnPropertyChanged();
            }
        }

        private string skipScanButtonText;
        public string SkipScanButtonText
        {
            get { return skipScanButtonText; }
            set
            {
                if (string.Equals(skipScanButtonText, value, StringComparison.Ordinal)) { return; }
                skipScanButtonText = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand skipScansCommand;
        public DelegateCommand SkipScansCommand
        {
            get { return skipScansCommand; }
            set
            {
                if (Equals(skipScansCommand, value)) { return; }
                skipScansCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        [ImportingConstructor]
        public ScanProgressContentViewModel(IScanProgressContentView view, IRegionManager regionManager,
            IEventAggregator eventAggregator, IBrandingSupportService brandingSupportService, IScannerService scannerService, IProcessService processService,
            IRegistryOperationsService registryOperationsService, ILicensingService licensingService, ILoggingService loggingService,
            IOperatingEnvironmentService osService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.brandingSupportService = brandingSupportService;
            this.scannerService = scannerService;
            this.processService = processService;
            this.registryOperationsService = registryOperationsService;
            this.licensingService = licensingService;
            this.shellViewModel = ServiceLocator.Current.GetInstance<IShellViewModel>();
            this.logger = loggingService.CreateLogger<ScanProgressContentViewModel>();
            watch = new Stopwatch();

            ResultsFound = false;
            ScansCompleted = new List<string>();

            ProgressPercent = 0;
            // The backing field already holds 0, so this setter returns early and ResultsFound
            // stays false; the label is therefore set on the next line.
            TotalObjectsFoundCount = 0;
            TotalObjectsFoundCountString = "0 Items to Clean";

            // ActivationChanged and StartNewScan recompute this text the same way from the licence
            // state.
            SkipScanButtonText = licensingService.IsLicensed ? "Skip Scans" : "Skip Scans and Clean My PC Now!";

            SkipScanEnabled = true;
            SkipScansCommand = new DelegateCommand(SkipScans);

            // These subscriptions are the screen's only inputs; scanners report progress, counts
            // and completion through events rather than direct calls.
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
            eventAggregator.GetEvent<ObjectFoundCountIncrementEvent>().Subscribe(ObjectFoundCountIncrement);
            eventAggregator.GetEvent<ScanProgressChangedEvent>().Subscribe(ScanProgressChanged);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
            eventAggregator.GetEvent<ActivationChangedEvent>().Subscribe(ActivationChanged);
        }

        #endregion

        #region Methods

        private void ActivationChanged()
        {
            SkipScanButtonText = licensingService.IsLicensed ? "Skip Scans" : "Skip Scans and Clean My PC Now!";
        }

        /// <summary>
        /// Disables the button until the third ScanCompleted re-enables it. An unlicensed user is
        /// also sent to the purchase URL, and all scans are cancelled either way.
        /// </summary>
        private void SkipScans()
        {
            SkipScanEnabled = false;
            if (!licensingService.IsLicensed)
            {
                Process.Start(brandingSupportService.PurchaseUrl);
            }
            eventAggregator.GetEvent<CancelAllScansEvent>().Publish(true);
        }

        /// <summary>
        /// Restores the constructor's state for a repeat run; the bool payload is ignored.
        /// </summary>
        private void StartNewScan(bool obj)
        {
            ResultsFound = false;
            ScansCompleted = new List<string>();
            scanProgressDictionary.Clear();
            ProgressPercent = 0;
            // Zeroing the backing field first makes the next setter see no change, so it does not
            // set ResultsFound back to true right after it was cleared.
            totalObjectsFoundCount = 0;
            TotalObjectsFoundCount = 0;
            TotalObjectsFoundCountString = "0 Items to Clean";
            SkipScanButtonText = licensingService.IsLicensed ? "Skip Scans" : "Skip Scans and Clean My PC Now!";
        }

        private void ScanProgressChanged(Dictionary<string, int> scanProgress)
        {
            try
            {
                // Each event is read as one scan key with its progress value. An empty dictionary
                // makes First throw InvalidOperationException, which the catch writes to the
                // console, leaving progress unchanged.
                string currentKey = scanProgress.Keys.First();
                int currentValue = scanProgress.Values.First();

                if (!scanProgressDictionary.ContainsKey(currentKey))
                {
                    scanProgressDictionary.Add(currentKey, currentValue);
                }

                //Update (or add) after each scan.
                scanProgressDictionary[currentKey] = currentValue;

                // The divisor is the number of scans however many keys have reported, so three
                // scans at 100 give ProgressPercent 100.
                int totalItems = 3;    //Number of scans
                int totalItemsCompleted = scanProgressDictionary.Sum(keyValuePair => keyValuePair.Value);
                ProgressPercent = (float)totalItemsCompleted / totalItems;


            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine("InvalidOperationException caught: {0}", e.Message);
            }

        }

        private void ObjectFoundCountIncrement(int totalCount)
        {
            // Assigns the payload as the new total rather than adding to it, so publishers send
            // the running count.
            TotalObjectsFoundCount = totalCount;
        }

        /// <summary>
        /// While a scan is in progress, only the base class runs. Otherwise the view announces
        /// itself, seeds the count from the scanner service and starts the scans.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            if (ScanInProgress)
            {
                return;
            }
            
            eventAggregator.GetEvent<ScanProgressViewLoadedEvent>().Publish(true);
            
            // If the stored total differs from the current count, this also sets ResultsFound.
            TotalObjectsFoundCount = scannerService.TotalIssuesFound;
            
            StartScans();
        }

         /// <summary>
         /// Async void, so control returns to OnNavigatedTo at the dialog await. ScanInProgress is
         /// already set by then, so a second navigation returns early.
         /// </summary>
         private async void StartScans()
        {
            logger.Info("Compiling list of browser processses.");
            ScanInProgress = true;
            watch.Reset();

            List<string> processNames = new List<string>();
            processNames.AddRange(new List<string>() {"chrome", "firefox", "edge", "iexplore", "MicrosoftEdge"});

            logger.Info("Browser process list complete.");
            logger.Info("Checking if browser processes exist.");

            //Start the scan
            
            bool processExists = false;

            // The loop does not stop at the first match: any running browser name sets the flag.
            foreach (string processName in processNames)
            {
                if (processService.ProcessExists(processName))
                {
                    processExists = true;
                }
            }

            var appArgs = ApplicationArguments.Parse<OptimizerAppArguments>(Environment.GetCommandLineArgs());

            // The dialog is shown only when a browser runs, the SkipKillingBrowsers argument is
            // unset and the shell's root dialog host is not already open.
            if (processExists && !appArgs.SkipKillingBrowsers && !shellViewModel.RootDialogHostIsOpen)
            {
                //dialog should reside in root dialog host
                if ((bool)await DialogHost.Show(ServiceLocator.Current.GetInstance<IScanProgressDialogViewModel>().View, "RootDialog"))
                {
                    // Confirmed: each running browser gets two CloseProcess attempts. If both
                    // fail, scanning starts with false and the remaining browsers are left
                    // running.
                    foreach (string processName in processNames)
                    {
                        if (processService.ProcessExists(processName))
                        {
                            if (!processService.CloseProcess(processName))
                            {
                                if (!processService.CloseProcess(processName))
                                {
                                    watch.Start();
                                    eventAggregator.GetEvent<StartScanEvent>().Publish(false);
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Declined: logged as skipped, and scanning starts with false, as after a
                    // failed close.
                    logger.Info("Scans skipped.");
                    watch.Start();
                    eventAggregator.GetEvent<StartScanEvent>().Publish(false);
                    return;
                }
            }
            // Reached when no browser runs, the argument is set, a root dialog is open, or every
            // browser closed; scanning then starts with true.
            watch.Start();

            eventAggregator.GetEvent<StartScanEvent>().Publish(true);
        }

        private async void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (!ScansCompleted.Contains(completedScan.Key))
            {
                ScansCompleted.Add(completedScan.Key);
            }
            apiService.EnqueueTelementryEvent(EventType.Performance, EventSubType.ScanProgress, $"{completedScan.Key} : {watch.ElapsedMilliseconds}", EventDataFlags.None);

            // Exactly three distinct keys end the run; a fourth distinct key makes the count 4 and
            // does not repeat this block.
            if (ScansCompleted.Count == 3)
            {
                ScanInProgress = false;

                await Task.Delay(TimeSpan.FromSeconds(1.3));  //Let the scan complete indicator show on the UI for a second.

                // The watch stops after the 1.3 second delay, so the All Scans figure includes
                // that delay.
                watch.Stop();
                logger.Info($"All Scans Took: {watch.ElapsedMilliseconds}ms");
                apiService.EnqueueTelementryEvent(EventType.Performance, EventSubType.ScanAll, $"All Scans : {watch.ElapsedMilliseconds}", EventDataFlags.None);

                //Don't change views if the user isn't on the scan view.
                var activeView = regionManager.Regions["ContentRegion"].ActiveViews.FirstOrDefault();
                // If the user has moved to another view, the screen stays where it is and only
                // re-enables the skip button.
                if (activeView != null && !activeView.ToString().Contains("ScanProgressContent"))
                {
                    SkipScanEnabled = true;
                    return;
                }

                // First throws InvalidOperationException if no view's ToString text contains
                // MainModule; the matched text also serves as the navigation URI.
                var moduleView = regionManager.Regions["ContentRegion"].Views.First(v => v.ToString().Contains("MainModule"));
                regionManager.RequestNavigate("ContentRegion", new Uri(moduleView.ToString(), UriKind.Relative));
                
                SkipScanEnabled = true;
            }
        }

        #endregion


    }


}

/*
 * Keeps a dashboard card in step with the scanner service's browser-cleanup results: a found-item
 * count, scan-state flags, texts, icon names and brushes that a bound view reads. The constructor
 * takes the starting count and settings from the scanner service and subscribes six handlers to
 * Prism events, so nearly all later changes come from published events, not direct calls. A
 * typical cycle runs StartNewScan (reset), IncrementCount/DecrementCount while scanning,
 * ScansCompleted (re-read results), then RemoveAll or ScanCancelled. Several handlers read the
 * shared `scannerService.PrivacyProtectorScanResults` collection. The two commands navigate the
 * "ContentRegion" region to a settings view or a results view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models;
using ObriNo.Business.Models.Settings;
using PrivacyProtectorModule.Views;
using PrivacyProtectorModule.ViewModels.Results;
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Prism.Regions;
using Prism.Commands;

namespace PrivacyProtectorModule.ViewModels
{
    /// <summary>
    /// Exported to MEF under its interface; the importing constructor below receives the view and
    /// services from the container.
    /// </summary>
    [Export(typeof(IPrivacyProtectorCardViewModel))]
    public class PrivacyProtectorCardViewModel : ViewModelBase, IPrivacyProtectorCardViewModel
    {
        /// <summary>
        /// Starts at the results count, is reset to it on scan completion, and is otherwise moved
        /// one step at a time by events and by RemoveAll. The decrement paths never take it below
        /// zero, but IncrementCount has no upper bound.
        /// </summary>
        private int objectsFoundCount;
        private bool removing;
        private bool removalComplete;
        private string title;
        private string threatLevelDescription;
        private string threatIndicatorDescription;
        private string packIconKind;
        private double low1Opacity;
        private double med1Opacity;
        private double high1Opacity;
        private string fontWeightLow;
        private string fontWeightMedium;
        private string fontWeightHigh;
        /// <summary>
        /// ScanNormal, ScanSkipped and ScanDisabled are independent flags, not one state.
        /// ScanSkipped and ScanDisabled make RemoveAll and ScansCompleted skip their main work.
        /// </summary>
        private bool scanNormal;
        private bool scanSkipped;
        private bool scanDisabled;
        private bool threatIndicatorVisible;
        private bool detailsButtonVisible;
        private bool checkMarkVisible;
        private string threatPackIconKind;
        private SolidColorBrush primaryColorBrush;
        private SolidColorBrush cardBackground;
        private PrivacyProtectorSettings settings;
        private DelegateCommand showDetailsCommand;
        private DelegateCommand showSettingsCommand;

        /// <summary>
        /// Assigned once in the constructor; the handlers use them to read scan results, check
        /// licensing, delete items, publish events and navigate.
        /// </summary>
        readonly ILicensingService licensingService;
        readonly IRegionManager regionManager;
        readonly IEventAggregator eventAggregator;
        readonly IScannerService scannerService;
        readonly IBrowserCleanerService browserCleanerService;
        readonly ISettingsService settingsService;

        /// <summary>
        /// Every property below follows the same pattern: the setter returns early when the value
        /// is unchanged, so OnPropertyChanged fires only on a real change. Setting a value that is
        /// already current, as the constructor does with several false flags, notifies nothing.
        /// </summary>
        public int ObjectsFoundCount
        {
            get => objectsFoundCount;
            set
            {
                if (objectsFoundCount == value)
                {
                    return;
                }

                objectsFoundCount = value;
                OnPropertyChanged(nameof(ObjectsFoundCount));
            }
        }

        public bool Removing
        {
            get => removing;
            set
            {
                if (removing == value)
                {
                    return;
                }

                removing = value;
                OnPropertyChanged(nameof(Removing));
            }
        }

        public bool RemovalComplete
        {
            get => removalComplete;
            set
            {
                if (removalComplete == value)
                {
                    return;
                }

                removalComplete = value;
                OnPropertyChanged(nameof(RemovalComplete));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison treats two nulls as equal and otherwise compares characters
                // exactly, with no culture or case folding.
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string ThreatLevelDescription
        {
            get => threatLevelDescription;
            set
            {
                if (string.Equals(threatLevelDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                threatLevelDescription = value;
                OnPropertyChanged(nameof(ThreatLevelDescription));
            }
        }

        public string ThreatIndicatorDescription
        {
            get => threatIndicatorDescription;
            set
            {
                if (string.Equals(threatIndicatorDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                threatIndicatorDescription = value;
                OnPropertyChanged(nameof(ThreatIndicatorDescription));
            }
        }

        public string PackIconKind
        {
            get => packIconKind;
            set
            {
                if (string.Equals(packIconKind, value, StringComparison.Ordinal))
                {
                    return;
                }

                packIconKind = value;
                OnPropertyChanged(nameof(PackIconKind));
            }
        }

        /// <summary>
        /// Exact double equality; any different value, even a tiny one, counts as a change and
        /// raises the notification.
        /// </summary>
        public double Low1Opacity
        {
            get => low1Opacity;
            set
            {
                if (low1Opacity == value)
                {
                    return;
                }

                low1Opacity = value;
                OnPropertyChanged(nameof(Low1Opacity));
            }
        }

        public double Med1Opacity
        {
            get => med1Opacity;
            set
            {
                if (med1Opacity == value)
                {
                    return;
                }

                med1Opacity = value;
                OnPropertyChanged(nameof(Med1Opacity));
            }
        }

        public double High1Opacity
        {
            get => high1Opacity;
            set
            {
                if (high1Opacity == value)
                {
                    return;
                }

                high1Opacity = value;
                OnPropertyChanged(nameof(High1Opacity));
            }
        }

        public string FontWeightLow
        {
            get => fontWeightLow;
            set
            {
                if (string.Equals(fontWeightLow, value, StringComparison.Ordinal))
                {
                    return;
                }

                fontWeightLow = value;
                OnPropertyChanged(nameof(FontWeightLow));
            }
        }

        public string FontWeightMedium
        {
            get => fontWeightMedium;
            set
            {
                if (string.Equals(fontWeightMedium, value, StringComparison.Ordinal))
                {
                    return;
                }

                fontWeightMedium = value;
                OnPropertyChanged(nameof(FontWeightMedium));
            }
        }

        public string FontWeightHigh
        {
            get => fontWeightHigh;
            set
            {
                if (string.Equals(fontWeightHigh, value, StringComparison.Ordinal))
                {
                    return;
                }

                fontWeightHigh = value;
                OnPropertyChanged(nameof(FontWeightHigh));
            }
        }

        public bool ScanNormal
        {
            get => scanNormal;
            set
            {
                if (scanNormal == value)
                {
                    return;
                }

                scanNormal = value;
                OnPropertyChanged(nameof(ScanNormal));
            }
        }

        public bool ScanSkipped
        {
            get => scanSkipped;
            set
            {
                if (scanSkipped == value)
                {
                    return;
                }

                scanSkipped = value;
                OnPropertyChanged(nameof(ScanSkipped));
            }
        }

        public bool ScanDisabled
        {
            get => scanDisabled;
            set
            {
                if (scanDisabled == value)
                {
                    return;
                }

                scanDisabled = value;
                OnPropertyChanged(nameof(ScanDisabled));
            }
        }

        public bool ThreatIndicatorVisible
        {
            get => threatIndicatorVisible;
            set
            {
                if (threatIndicatorVisible == value)
                {
                    return;
                }

                threatIndicatorVisible = value;
                OnPropertyChanged(nameof(ThreatIndicatorVisible));
            }
        }

        public bool DetailsButtonVisible
        {
            get => detailsButtonVisible;
            set
            {
                if (detailsButtonVisible == value)
                {
                    return;
                }

                detailsButtonVisible = value;
                OnPropertyChanged(nameof(DetailsButtonVisible));
            }
        }

        public bool CheckMarkVisible
        {
            get => checkMarkVisible;
            set
            {
                if (checkMarkVisible == value)
                {
                    return;
                }

                checkMarkVisible = value;
                OnPropertyChanged(nameof(CheckMarkVisible));
            }
        }

        public string ThreatPackIconKind
        {
            get => threatPackIconKind;
            set
            {
                if (string.Equals(threatPackIconKind, value, StringComparison.Ordinal))
                {
                    return;
                }

                threatPackIconKind = value;
                OnPropertyChanged(nameof(ThreatPackIconKind));
            }
        }

        public SolidColorBrush PrimaryColorBrush
        {
            get => primaryColorBrush;
            set
            {
                // The static object.Equals handles null on either side, so assigning null over
                // null, or the same brush instance again, raises no notification.
                if (Equals(primaryColorBrush, value))
                {
                    return;
                }

                primaryColorBrush = value;
                OnPropertyChanged(nameof(PrimaryColorBrush));
            }
        }

        public SolidColorBrush CardBackground
        {
            get => cardBackground;
            set
            {
                if (Equals(cardBackground, value))
                {
                    return;
                }

                cardBackground = value;
                OnPropertyChanged(nameof(CardBackground));
            }
        }

        public PrivacyProtectorSettings Settings
        {
            get => settings;
            set
            {
                if (Equals(settings, value))
                {
                    return;
                }

                settings = value;
                OnPropertyChanged(nameof(Settings));
            }
        }

        public DelegateCommand ShowDetailsCommand
        {
            get => showDetailsCommand;
            set
            {
                if (Equals(showDetailsCommand, value))
                {
                    return;
                }

                showDetailsCommand = value;
                OnPropertyChanged(nameof(ShowDetailsCommand));
            }
        }

        public DelegateCommand ShowSettingsCommand
        {
            get => showSettingsCommand;
            set
            {
                if (Equals(showSettingsCommand, value))
                {
                    return;
                }

                showSettingsCommand = value;
                OnPropertyChanged(nameof(ShowSettingsCommand));
            }
        }

        /// <summary>
        /// Because MEF builds this object, every dependency arrives through this constructor. The
        /// event subscriptions at its end are what drive the card afterwards.
        /// </summary>
        [ImportingConstructor]
        public PrivacyProtectorCardViewModel(IPrivacyProtectorCardView view, ILicensingService licensingService, IRegionManager regionManager,
            IEventAggregator eventAggregator, IScannerService scannerService, IBrowserCleanerService browserCleanerService,
            ISettingsService settingsService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.licensingService = licensingService;
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.scannerService = scannerService;
            this.browserCleanerService = browserCleanerService;
            this.settingsService = settingsService;
            // Taking the count from results already in the scanner service lets a card created
            // after a scan show the current total at once.
            ObjectsFoundCount = scannerService.PrivacyProtectorScanResults.Count;
            PackIconKind = "Web";
            Title = "Browser Cleanup";
            ThreatLevelDescription = string.Empty;
            ThreatIndicatorDescription = "These unnecessary items expose your online history.";
            // The cast throws if the resource exists but is not a SolidColorBrush. A missing key
            // gives null from the resource indexer, which leaves the brush null.
            PrimaryColorBrush = (SolidColorBrush)Application.Current.Resources["PrimaryBlueMidBrush"];
            CardBackground = (SolidColorBrush)Application.Current.Resources["PrimaryBlueMidBrush"];
            // The `as` cast yields null when the settings are of another type. ScanDisabled then
            // stays false, so the card acts as enabled.
            Settings = scannerService.PrivacyProtectorSettings as PrivacyProtectorSettings;
            if (Settings != null)
            {
                ScanDisabled = !Settings.IsEnabled;
            }

            ScanNormal = false;
            ScanSkipped = false;
            ThreatIndicatorVisible = false;
            Removing = false;
            RemovalComplete = false;
            DetailsButtonVisible = true;
            CheckMarkVisible = false;
            ThreatPackIconKind = "CheckCircle";
            // Both commands have no CanExecute predicate, so they are always enabled.
            ShowDetailsCommand = new DelegateCommand(OpenResultsView);
            ShowSettingsCommand = new DelegateCommand(ShowSettings);
            // Each subscription ties one event to one handler. Handlers taking a bool or a
            // key/value pair match the payload type of their event.
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScansCompleted);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
            eventAggregator.GetEvent<RemoveAllEvent>().Subscribe(RemoveAll);
            eventAggregator.GetEvent<CancelAllScansEvent>().Subscribe(ScanCancelled);
            eventAggregator.GetEvent<IncrementScanResultTotalEvent>().Subscribe(IncrementCount);
            eventAggregator.GetEvent<DecrementScanResultTotalEvent>().Subscribe(DecrementCount);
        }

        /// <summary>
        /// The bool payload is ignored. Only a cancellation with no results at all turns the card
        /// into the skipped state; if any results exist, the card is left unchanged.
        /// </summary>
        private void ScanCancelled(bool obj)
        {
            if (ScanDisabled)
            {
                return;
            }

            if (!scannerService.PrivacyProtectorScanResults.Any())
            {
                ScanNormal = true;
                ScanSkipped = true;
                // Hiding the details button here matters because ScansCompleted and RemoveAll
                // treat ScanSkipped as a reason to do nothing, so nothing else would hide it.
                DetailsButtonVisible = false;
            }
        }

        /// <summary>
        /// Floors at zero, so a decrement event at count 0 is ignored rather than making the count
        /// -1.
        /// </summary>
        private void DecrementCount()
        {
            if (ObjectsFoundCount > 0)
            {
                ObjectsFoundCount--;
            }
        }

        private void IncrementCount()
        {
            ObjectsFoundCount++;
        }

        /// <summary>
        /// The settings event is published before the lookup, so listeners can act even when
        /// navigation does not happen. The view is found by the text of its ToString, and that same
        /// text is used as the relative navigation URI. If no view matches, only the event is
        /// published.
        /// </summary>
        private void ShowSettings()
        {
            eventAggregator.GetEvent<ShowSettingsEvent>().Publish("PrivacyProtectorModule");
            var regionName = regionManager.Regions["ContentRegion"].Views.FirstOrDefault(v => v.ToString().Contains("SettingsModule"));

            if (regionName != null)
            {
                regionManager.RequestNavigate("ContentRegion", new Uri(regionName.ToString(), UriKind.Relative));
            }
        }

        /// <summary>
        /// Re-reading the settings lets a change to IsEnabled since the last scan take effect for
        /// this scan. ObjectsFoundCount and ThreatPackIconKind are not reset here; the count is
        /// reset from the results in ScansCompleted.
        /// </summary>
        private void StartNewScan(bool obj)
        {
            Settings = scannerService.PrivacyProtectorSettings as PrivacyProtectorSettings;
            if (Settings != null)
            {
                ScanDisabled = !Settings.IsEnabled;
            }

            ScanNormal = false;
            ScanSkipped = false;
            Removing = false;
            RemovalComplete = false;
            DetailsButtonVisible = true;
            CheckMarkVisible = false;
            ThreatLevelDescription = string.Empty;
            ThreatIndicatorDescription = "These unnecessary items expose your online history.";
        }

        /// <summary>
        /// Cleanup runs only when the scan was neither skipped nor disabled and the license
        /// includes this feature. In every other case it falls straight through to RemovalComplete
        /// and the completion event, so listeners get that event even when nothing was deleted.
        /// </summary>
        private async void RemoveAll()
        {
            if (!ScanSkipped && !ScanDisabled && licensingService.IsLicensed && licensingService.HasFeature(LicenseFeature.PrivacyProtector))
            {
                Removing = true;
                DetailsButtonVisible = false;
                // Deletion is skipped when any result is a SkippedScan or the count is already
                // zero. The card still ends in the "All Clean" state below in that case.
                if (!scannerService.PrivacyProtectorScanResults.Any(x => x is SkippedScan) && ObjectsFoundCount > 0)
                {
                    // Cast throws InvalidCastException if any result is not a BrowserItemBase. The
                    // list is a snapshot of the collection, but IsSelected is read from the same
                    // item objects when filtering.
                    var results = scannerService.PrivacyProtectorScanResults.Cast<BrowserItemBase>().ToList();

                    // Only selected items are passed for deletion. The callback returns true and
                    // uses Dispatcher.Invoke, which runs the decrement synchronously on the UI
                    // thread whichever thread calls the callback; each decrement also publishes a
                    // total-count decrement.
                    await browserCleanerService.DeleteItemsAsync(results.Where(r => r.IsSelected).ToList(), browserItemBase =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (ObjectsFoundCount > 0)
                                {
                                    ObjectsFoundCount--;
                                    eventAggregator.GetEvent<TotalObjectFoundCountDecrementEvent>().Publish();
                                }
                            });
                            return true;
                        }, CancellationToken.None);

                    // Unselected items are not deleted but are still counted off. Example: 5
                    // results with 3 selected; if the callback runs once per deleted item, the
                    // card drops 5 → 2, then this loop takes it 2 → 0, publishing five total
                    // decrements in all. The > 0 guard stops any extra calls from going negative.
                    foreach (var item in results.Where(r => !r.IsSelected))
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (ObjectsFoundCount > 0)
                            {
                                ObjectsFoundCount--;
                                eventAggregator.GetEvent<TotalObjectFoundCountDecrementEvent>().Publish();
                            }
                        });
                    }
                }

                // Runs after the await, so the "All Clean" state shows only once deletion and the
                // count adjustment have finished.
                Removing = false;
                CheckMarkVisible = true;
                ThreatLevelDescription = "All Clean";
                ThreatIndicatorDescription = string.Empty;
            }

            RemovalComplete = true;
            eventAggregator.GetEvent<RemovalCompletedEvent>().Publish("PrivacyProtectorModule");
        }

        /// <summary>
        /// The disabled/skipped check runs before the key filter, so a completion event for any
        /// module hides this card's details button in those states. The bool Value of the pair is
        /// never read.
        /// </summary>
        private void ScansCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (ScanDisabled || ScanSkipped)
            {
                DetailsButtonVisible = false;
                return;
            }

            if (completedScan.Key.Contains("PrivacyProtectorModule"))
            {
                // A single SkippedScan among the results marks the whole scan as skipped; normal
                // items next to it are then neither counted nor shown.
                ScanSkipped = scannerService.PrivacyProtectorScanResults.Any(r => r is SkippedScan);
                if (ScanSkipped)
                {
                    ScanNormal = true;
                    DetailsButtonVisible = false;
                    return;
                }

                ScanNormal = true;
                // Overwrites whatever IncrementCount/DecrementCount built up during the scan with
                // the actual result count.
                ObjectsFoundCount = scannerService.PrivacyProtectorScanResults.Count;

                // With zero results the card goes straight to the clean state and hides the
                // details button, since there is nothing to open. With any results the texts set
                // by StartNewScan stay in place.
                if (ObjectsFoundCount == 0)
                {
                    CheckMarkVisible = true;
                    DetailsButtonVisible = false;
                    ThreatIndicatorDescription = string.Empty;
                    ThreatLevelDescription = "All Clean";
                    ThreatPackIconKind = "CheckCircle";
                }
            }
        }

        /// <summary>
        /// The results view is taken from the results view model resolved through the global
        /// service locator, and its ToString text serves as the relative URI for navigating
        /// "ContentRegion".
        /// </summary>
        private void OpenResultsView()
        {
            var privacyProtectorResultsView = ServiceLocator.Current.GetInstance<IPrivacyProtectorScanResultsViewModel>().View;
            regionManager.RequestNavigate("ContentRegion", new Uri(privacyProtectorResultsView.ToString(), UriKind.Relative));
        }
    }
}

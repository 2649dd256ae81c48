/*
 * Backs the scan-settings page: it shows how many quarantined items exist, lets the user restore
 * or delete them all or open the quarantine list, and edits the stored ToolbarScannerSettings. The
 * constructor loads the quarantine items and settings, fills the bindable properties and
 * subscribes to app-wide events. Update is the single refresh path: it re-reads the quarantine and
 * recomputes the count, button state and label, and it runs after bulk actions, on navigation, on
 * UpdateQuarantineCountEvent and after a removal for this module. Settings edits stay in memory
 * until SaveSettingsEvent arrives, and RestoreDefaultSettingsEvent saves defaults at once.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models.Settings;
using ObriNo.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToolbarScannerModule.ViewModels.Settings.Quarantine;
using ToolbarScannerModule.Views.Settings;

namespace ToolbarScannerModule.ViewModels.Settings
{
    [Export(typeof(IToolbarScannerScanSettingsViewModel))]
    public class ToolbarScannerScanSettingsViewModel : ViewModelBase, IToolbarScannerScanSettingsViewModel
    {
        private readonly IQuarantineService quarantineService;
        private readonly IRegionManager regionManager;
        private readonly ISettingsService settingsService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Snapshot of the quarantine taken by the constructor and by Update; RestoreAll and
        /// DeleteAll act on this snapshot, so items quarantined after the last refresh are not
        /// touched.
        /// </summary>
        private List<IScanResult> quarantinedItems;

        #region Property - QuarantineItemsCount

        private int _quarantineItemsCount;

        public int QuarantineItemsCount
        {
            get { return _quarantineItemsCount; }
            set
            {
                // Setters return early on an equal value so bindings are not notified needlessly;
                // for reference types such as the lists and commands this is reference equality,
                // so assigning a new instance always notifies while changing an existing list in
                // place does not.
                if (_quarantineItemsCount == value)
                {
                    return;
                }
                _quarantineItemsCount = value;
                OnPropertyChanged(() => QuarantineItemsCount);
            }
        }

        #endregion

        #region Property - ItemsText

        private string _itemsText;

        public string ItemsText
        {
            get { return _itemsText; }
            set
            {
                if (string.Equals(_itemsText, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _itemsText = value;
                OnPropertyChanged(() => ItemsText);
            }
        }

        #endregion

        #region Property - DeleteInterval

        private List<string> _deleteInterval;

        public List<string> DeleteInterval
        {
            get { return _deleteInterval; }
            set
            {
                if (Equals(_deleteInterval, value))
                {
                    return;
                }
                _deleteInterval = value;
                OnPropertyChanged(() => DeleteInterval);
            }
        }

        #endregion

        #region Property - DeleteIntervalIndex

        private int _deleteIntervalIndex;

        public int DeleteIntervalIndex
        {
            get { return _deleteIntervalIndex; }
            set
            {
                if (_deleteIntervalIndex == value)
                {
                    return;
                }
                _deleteIntervalIndex = value;
                OnPropertyChanged(() => DeleteIntervalIndex);
            }
        }

        #endregion

        #region Property - QuarantineButtonsEnabled

        private bool _quarantineButtonsEnabled;

        public bool QuarantineButtonsEnabled
        {
            get { return _quarantineButtonsEnabled; }
            set
            {
                if (_quarantineButtonsEnabled == value)
                {
                    return;
                }
                _quarantineButtonsEnabled = value;
                OnPropertyChanged(() => QuarantineButtonsEnabled);
            }
        }

        #endregion

        #region Property - ShowQuarantineCommand

        private DelegateCommand _showQuarantineCommand;

        public DelegateCommand ShowQuarantineCommand
        {
            get { return _showQuarantineCommand; }
            set
            {
                if (Equals(_showQuarantineCommand, value))
                {
                    return;
                }
                _showQuarantineCommand = value;
                OnPropertyChanged(() => ShowQuarantineCommand);
            }
        }

        #endregion

        #region Property - DeleteAllCommand

        private DelegateCommand _deleteAllCommand;

        public DelegateCommand DeleteAllCommand
        {
            get { return _deleteAllCommand; }
            set
            {
                if (Equals(_deleteAllCommand, value))
                {
                    return;
                }
                _deleteAllCommand = value;
                OnPropertyChanged(() => DeleteAllCommand);
            }
        }

        #endregion

        #region Property - RestoreAllCommand

        private DelegateCommand _restoreAllCommand;

        public DelegateCommand RestoreAllCommand
        {
            get { return _restoreAllCommand; }
            set
            {
                if (Equals(_restoreAllCommand, value))
                {
                    return;
                }
                _restoreAllCommand = value;
                OnPropertyChanged(() => RestoreAllCommand);
            }
        }

        #endregion

        #region Property - Settings

        private ToolbarScannerSettings _settings;

        public ToolbarScannerSettings Settings
        {
            get { return _settings; }
            set
            {
                if (Equals(_settings, value))
                {
                    return;
                }
                _settings = value;
                OnPropertyChanged(() => Settings);
            }
        }

        #endregion

        [ImportingConstructor]
        public ToolbarScannerScanSettingsViewModel(
             IToolbarScannerScanSettingsView view,
             IQuarantineService quarantineService,
             IRegionManager regionManager,
             ISettingsService settingsService,
             IEventAggregator eventAggregator,
             ILoggingService loggingService,
             IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.quarantineService = quarantineService;
            this.regionManager = regionManager;
            this.settingsService = settingsService;
            this.eventAggregator = eventAggregator;
            quarantinedItems = quarantineService.GetAllItems();

            // Settings must be loaded before DeleteIntervalIndex is read from it below.
            Settings = settingsService.GetSettingsForType<ToolbarScannerSettings>();

            QuarantineItemsCount = quarantinedItems.Count;
            QuarantineButtonsEnabled = quarantinedItems.Count > 0;
            // Singular only for exactly one: a count of 1 gives "Item", while 0 or 2 give "Items".
            ItemsText = QuarantineItemsCount == 1 ? "Item" : "Items";

            // The stored integer is copied unchanged into DeleteIntervalIndex and written back
            // unchanged by SaveSettings, so if the view binds it as the selected position in the
            // list below, reordering these entries changes which label each saved value shows.
            DeleteIntervalIndex = Settings.DeleteInterval;
            DeleteInterval = new List<string>
            {
                "Every 30 Days", "Every 14 Days", "Every 7 Days"
            };

            ShowQuarantineCommand = new DelegateCommand(ShowQuarantine);
            DeleteAllCommand = new DelegateCommand(DeleteAll);
            RestoreAllCommand = new DelegateCommand(RestoreAll);

            // These subscriptions are how the rest of the settings screen drives this view model:
            // the save and restore-defaults events come from outside, and
            // UpdateToolbarScannerSettingsEvent is published by
            // ToolbarScannerSettingsContentViewModel's UpdateSettingsCommand.
            eventAggregator.GetEvent<SaveSettingsEvent>().Subscribe(SaveSettings);
            eventAggregator.GetEvent<RestoreDefaultSettingsEvent>().Subscribe(RestoreDefaultSettings);

            eventAggregator.GetEvent<UpdateToolbarScannerSettingsEvent>().Subscribe(UpdateSettings);
            eventAggregator.GetEvent<UpdateQuarantineCountEvent>().Subscribe(Update);
            eventAggregator.GetEvent<RemovalCompletedEvent>().Subscribe(RemovalComplete);
        }

        /// <summary>
        /// Handles completions for every module, so the name check limits the refresh to removals
        /// for this module.
        /// </summary>
        private void RemovalComplete(string moduleName)
        {
            if (moduleName == "ToolbarScannerModule")
            {
                Update();
            }
        }

        private void Update()
        {
            quarantinedItems = quarantineService.GetAllItems();
            QuarantineItemsCount = quarantinedItems.Count;
            QuarantineButtonsEnabled = quarantinedItems.Count > 0;
            ItemsText = QuarantineItemsCount == 1 ? "Item" : "Items";
        }

        private void RestoreDefaultSettings()
        {
            Settings = settingsService.GetDefaultSettingsForType<ToolbarScannerSettings>();
            DeleteIntervalIndex = Settings.DeleteInterval;
            settingsService.SaveSettingsForType(Settings);
        }

        private void RestoreAll()
        {
            // The count is lowered once per item so the display moves during the loop; Update then
            // replaces it with a fresh read of the quarantine, so the final value reflects what is
            // actually still quarantined.
            foreach (IScanResult item in quarantinedItems)
            {
                quarantineService.RestoreItem(item);
                QuarantineItemsCount--;
            }
            Update();
        }

        private void DeleteAll()
        {
            foreach (IScanResult item in quarantinedItems)
            {
                quarantineService.DeleteItem(item);
                QuarantineItemsCount--;
            }
            Update();
        }

        private void ShowQuarantine()
        {
            // The quarantine view model comes from the service locator rather than being injected;
            // its View is added to the region only once, because adding the same view again on a
            // second click would duplicate it.
            IToolbarScannerQuarantineViewModel viewModel = ServiceLocator.Current.GetInstance<IToolbarScannerQuarantineViewModel>();

            if (!regionManager.Regions["SettingsContentRegion"].Views.Contains(viewModel.View))
            {
                regionManager.Regions["SettingsContentRegion"].Add(viewModel.View);
            }

            // Navigation targets the view by the relative URI built from its ToString, so that
            // string has to match how the region identifies the view.
            regionManager.RequestNavigate("SettingsContentRegion", new System.Uri(viewModel.View.ToString(), System.UriKind.Relative));
            // Published after navigation is requested, with no payload, for subscribers of the
            // quarantine page.
            eventAggregator.GetEvent<ToolbarScannerQuarantineEvent>().Publish();
        }

        private void UpdateSettings()
        {
            // Flips the flag in memory only; nothing is persisted until SaveSettings runs.
            Settings.IsEnabled = !Settings.IsEnabled;
        }

        private void SaveSettings()
        {
            // The selected interval lives only in DeleteIntervalIndex while the page is edited, so
            // it has to be copied into Settings before the save.
            Settings.DeleteInterval = DeleteIntervalIndex;
            settingsService.SaveSettingsForType(Settings);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Refreshes on every arrival at this view, so counts changed elsewhere since the last
            // visit are shown.
            Update();
        }
    }
}

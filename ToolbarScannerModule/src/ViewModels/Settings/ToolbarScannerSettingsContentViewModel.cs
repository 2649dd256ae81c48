/*
 * Hosts the toolbar scanner's settings content: a toggle command that only publishes
 * UpdateToolbarScannerSettingsEvent, handled by ToolbarScannerScanSettingsViewModel, and a handler
 * that shows the scan-settings view when a scan finishes. The handler adds that view to its region
 * on first use and then navigates to it.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models.Settings;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToolbarScannerModule.Views.Settings;

namespace ToolbarScannerModule.ViewModels.Settings
{
    [Export(typeof(IToolbarScannerSettingsContentViewModel))]
    public class ToolbarScannerSettingsContentViewModel : ViewModelBase, IToolbarScannerSettingsContentViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private readonly ISettingsService settingsService;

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

        #region Property - UpdateSettingsCommand

        private DelegateCommand _updateSettingsCommand;

        public DelegateCommand UpdateSettingsCommand
        {
            get { return _updateSettingsCommand; }
            set
            {
                if (Equals(_updateSettingsCommand, value))
                {
                    return;
                }
                _updateSettingsCommand = value;
                OnPropertyChanged(() => UpdateSettingsCommand);
            }
        }

        #endregion

        [ImportingConstructor]
        public ToolbarScannerSettingsContentViewModel(
            IToolbarScannerSettingsContentView view,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            ISettingsService settingsService,
            ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.settingsService = settingsService;
            // Loaded separately from the copy held by ToolbarScannerScanSettingsViewModel; this
            // class never saves it.
            Settings = settingsService.GetSettingsForType<ToolbarScannerSettings>();

            UpdateSettingsCommand = new DelegateCommand(UpdateSettings);
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
        }

        private void UpdateSettings()
        {
            // The toggle itself happens in the subscriber, which flips Settings.IsEnabled and
            // leaves saving to the save event.
            eventAggregator.GetEvent<UpdateToolbarScannerSettingsEvent>().Publish();
        }

        /// <summary>
        /// Only the key is checked; the bool half of the pair is ignored, so the view is shown for
        /// any completed ToolbarScannerModule scan.
        /// </summary>
        private void ScanCompleted(System.Collections.Generic.KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key == "ToolbarScannerModule")
            {
                // Prism subscriptions default to running on the publisher's thread, so region
                // changes are marshalled to the UI thread; Invoke blocks the caller until the
                // navigation request is made.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    IView toAdd = ServiceLocator.Current.GetInstance<IToolbarScannerScanSettingsViewModel>().View;

                    // Adds the view only if absent so repeated scans do not insert duplicates,
                    // then navigates by the view's ToString as a relative URI.
                    if (!regionManager.Regions["ToolbarScannerSettingsRegion"].Views.Contains(toAdd))
                    {
                        regionManager.Regions["ToolbarScannerSettingsRegion"].Add(toAdd);
                    }

                    regionManager.RequestNavigate("ToolbarScannerSettingsRegion", new System.Uri(toAdd.ToString(), System.UriKind.Relative));
                });
            }
        }
    }
}

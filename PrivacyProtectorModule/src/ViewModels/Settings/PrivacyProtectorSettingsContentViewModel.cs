/*
 * Hosts the privacy-protector settings page: it holds a PrivacyProtectorSettings object and a
 * Description caption, and places the scan-settings view in PrivacyProtectorSettingsRegion. That
 * view is added in two places: when a list item whose icon is DressShirt is selected, and when a
 * scan for PrivacyProtectorModule completes. Both places check the region first, so the view is
 * added only once. The settings object is reloaded on every navigation to this page and saved
 * through the settings service when SaveSettingsEvent fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Optimizer.Wpf;
using PrivacyProtectorModule.Views;
using PrivacyProtectorModule.Views.Settings;
using Microsoft.Practices.ServiceLocation;
using ObriNo.Business.Models.Settings;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;

namespace PrivacyProtectorModule.ViewModels.Settings
{
    [Export(typeof(IPrivacyProtectorSettingsContentViewModel))]
    public class PrivacyProtectorSettingsContentViewModel : ViewModelBase, IPrivacyProtectorSettingsContentViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly ISettingsService settingsService;
        private string description;
        private PrivacyProtectorSettings settings;
        private DelegateCommand<object> selectionChangedCommand;

        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                OnPropertyChanged();
            }
        }

        public PrivacyProtectorSettings Settings
        {
            get { return settings; }
            set
            {
                if (Equals(settings, value))
                    return;
                settings = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<object> SelectionChangedCommand
        {
            get { return selectionChangedCommand; }
            set
            {
                if (Equals(selectionChangedCommand, value))
                    return;
                selectionChangedCommand = value;
                OnPropertyChanged();
            }
        }

        [ImportingConstructor]
        public PrivacyProtectorSettingsContentViewModel(IPrivacyProtectorSettingsContentView view,
            IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService,
            ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.settingsService = settingsService;

            Description = "Scan Settings";
            Settings = settingsService.GetSettingsForType<PrivacyProtectorSettings>();

            SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
            eventAggregator.GetEvent<SaveSettingsEvent>().Subscribe(SaveSettings);
        }

        /// <summary>
        /// A null selection, an item with no PackIcon, or any icon kind other than DressShirt ends
        /// the method without navigating.
        /// </summary>
        private void SelectionChanged(object selectedItem)
        {
            if (selectedItem == null)
                return;

            // The selected item is treated as a ListBoxItem, and the first PackIcon found beneath
            // it decides which settings page to show.
            var icon = (selectedItem as ListBoxItem).FindVisualChildren<PackIcon>().FirstOrDefault();

            if (icon == null)
                return;

            var packIconKind = icon.Kind;
            if (packIconKind == PackIconKind.UserCh || packIconKind != PackIconKind.DressShirt)
                return;

            // The view comes from the scan-settings view model resolved through the service
            // locator; the Contains check prevents adding it to the region twice.
            var scanSettingsView = ServiceLocator.Current.GetInstance<IPrivacyProtectorScanSettingsViewModel>().View;
            if (!regionManager.Regions["PrivacyProtectorSettingsRegion"].Views.Contains(scanSettingsView))
                regionManager.Regions["PrivacyProtectorSettingsRegion"].Add(scanSettingsView);

            // Navigates with the view's ToString value as a relative URI, the same lookup style
            // the progress-information view model uses for its region.
            regionManager.RequestNavigate("PrivacyProtectorSettingsRegion",
                new Uri(scanSettingsView.ToString(), UriKind.Relative));

            Description = "Scan Settings";
        }

        /// <summary>
        /// Completion events for other modules are ignored. Dispatcher.Invoke runs the region
        /// update synchronously on the application's dispatcher thread, because regions and views
        /// are UI objects.
        /// </summary>
        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key != "PrivacyProtectorModule")
                return;

            Application.Current.Dispatcher.Invoke(() =>
            {
                var scanSettingsView = ServiceLocator.Current.GetInstance<IPrivacyProtectorScanSettingsViewModel>().View;
                if (!regionManager.Regions["PrivacyProtectorSettingsRegion"].Views.Contains(scanSettingsView))
                    regionManager.Regions["PrivacyProtectorSettingsRegion"].Add(scanSettingsView);
            });
        }

        /// <summary>
        /// Replaces Settings with whatever the service returns each time the page is shown; the
        /// setter notifies bindings only if the returned object differs by Equals.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            Settings = settingsService.GetSettingsForType<PrivacyProtectorSettings>();
        }

        /// <summary>
        /// Fetches the defaults and saves them at once through SaveSettings, so the stored settings
        /// are overwritten immediately.
        /// </summary>
        private void RestoreDefaults()
        {
            Settings = settingsService.GetDefaultSettingsForType<PrivacyProtectorSettings>();
            SaveSettings();
        }

        private void SaveSettings()
        {
            settingsService.SaveSettingsForType(Settings);
        }
    }
}

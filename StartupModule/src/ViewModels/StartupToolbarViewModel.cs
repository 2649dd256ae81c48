/*
 * Backs the startup toolbar, offering activate, settings, about and close commands plus flags
 * bound by the view. Activate shows the activation dialog, then rereads the license. If the app is
 * licensed, it publishes ActivationChangedEvent so other subscribers, such as the ad bar, can
 * refresh. The settings-enabled flag starts false and follows SettingsButtonEnabledEvent. Settings
 * and About navigate the shared ContentRegion to a view found by its ToString text.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using StartupModule.ViewModels.Dialog;
using StartupModule.Views;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace StartupModule.ViewModels
{
    [Export(typeof(IStartupToolbarViewModel))]
    public class StartupToolbarViewModel : ViewModelBase, IStartupToolbarViewModel
    {
        /// <summary>Holds a reference to the region manager responsible for regions within the scope of this module</summary>
        private readonly IRegionManager regionManager;
        private readonly ILicensingService licensingService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger logger;
        private bool isActivated;
        private bool settingsButtonEnabled;
        private bool isBrandedBuild;
        private DelegateCommand activateCommand;
        private DelegateCommand openSettingsViewCommand;
        private DelegateCommand openAboutViewCommand;
        private DelegateCommand closeCommand;

        #region Constructors

        [ImportingConstructor]
        public StartupToolbarViewModel(IStartupToolbarView view, IRegionManager regionManager, ILicensingService licensingService, IEventAggregator eventAggregator, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.licensingService = licensingService;
            this.eventAggregator = eventAggregator;
            this.logger = loggingService.CreateLogger<StartupToolbarViewModel>();
            // Starts from the current license state; later changes arrive through Activate or
            // ActivationChangedEvent.
            this.IsActivated = licensingService.IsLicensed;
            this.IsBrandedBuild = true;

            ActivateCommand = new DelegateCommand(Activate);
            // CanOpenSettingsView always returns true and CanExecuteChanged is never raised here,
            // so the command is always executable. Whether settings is available is carried
            // separately by SettingsButtonEnabled.
            OpenSettingsViewCommand = new DelegateCommand(OpenSettingsView, CanOpenSettingsView);
            OpenAboutViewCommand = new DelegateCommand(OpenAboutView);
            CloseCommand = new DelegateCommand(Close);

            // Stays false until a SettingsButtonEnabledEvent arrives carrying true.
            SettingsButtonEnabled = false;

            this.eventAggregator.GetEvent<SettingsButtonEnabledEvent>().Subscribe(SettingsButtonEnable);
            // This handler sets true without rereading the license. Any ActivationChangedEvent,
            // including the one Activate publishes, marks the toolbar as activated.
            this.eventAggregator.GetEvent<ActivationChangedEvent>().Subscribe(() => { this.IsActivated = true; });
        }
        #endregion

        #region Properties

        public bool IsActivated
        {
            get { return this.isActivated; }
            set
            {
                if (this.isActivated == value)
                {
                    return;
                }
                this.isActivated = value;
                this.OnPropertyChanged("IsActivated");
            }
        }

        public bool SettingsButtonEnabled
        {
            get { return this.settingsButtonEnabled; }
            set
            {
                if (this.settingsButtonEnabled == value)
                {
                    return;
                }
                this.settingsButtonEnabled = value;
                this.OnPropertyChanged("SettingsButtonEnabled");
            }
        }

        public bool IsBrandedBuild
        {
            get { return this.isBrandedBuild; }
            set
            {
                if (this.isBrandedBuild == value)
                {
                    return;
                }

                this.isBrandedBuild = value;
                this.OnPropertyChanged("IsBrandedBuild");
            }
        }

        public DelegateCommand ActivateCommand
        {
            get { return this.activateCommand; }
            set
            {
                // Equals(object, object) returns true for the same instance, so assigning the
                // current command again raises no notification.
                if (Equals(this.activateCommand, value))
                {
                    return;
                }

                this.activateCommand = value;
                this.OnPropertyChanged("ActivateCommand");
            }
        }

        public DelegateCommand OpenSettingsViewCommand
        {
            get { return this.openSettingsViewCommand; }
            set
            {
                if (Equals(this.openSettingsViewCommand, value))
                {
                    return;
                }

                this.openSettingsViewCommand = value;
                this.OnPropertyChanged("OpenSettingsViewCommand");
            }
        }

        public DelegateCommand OpenAboutViewCommand
        {
            get { return this.openAboutViewCommand; }
            set
            {
                if (Equals(this.openAboutViewCommand, value))
                {
                    return;
                }

                this.openAboutViewCommand = value;
                this.OnPropertyChanged("OpenAboutViewCommand");
            }
        }

        public DelegateCommand CloseCommand
        {
            get { return this.closeCommand; }
            set
            {
                if (Equals(this.closeCommand, value))
                {
                    return;
                }

                this.closeCommand = value;
                this.OnPropertyChanged("CloseCommand");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The license is rechecked after the dialog closes, however it was closed. The event is
        /// published only when the app is licensed; a lost license publishes nothing.
        /// </summary>
        private async void Activate()
        {
            await DialogHost.Show(
                ServiceLocator.Current.GetInstance<IActivateDialogViewModel>().View,
                "RootDialog");

            this.IsActivated = licensingService.IsLicensed;

            if (this.IsActivated)
            {
                this.eventAggregator.GetEvent<ActivationChangedEvent>().Publish();

            }
        }

        private void OpenAboutView()
        {
            // FirstOrDefault navigates to the first match only. If no view's text contains
            // "AboutView", the request is skipped.
            var aboutView = this.regionManager.Regions["ContentRegion"].Views.FirstOrDefault(v => v.ToString().Contains("AboutView"));
            if (aboutView != null)
            {
                this.regionManager.RequestNavigate("ContentRegion", new Uri(aboutView.ToString(), UriKind.Relative));
            }
        }

        private void Close()
        {

        }

        /// <summary>
        /// Handler for SettingsButtonEnabledEvent; the setter raises a notification only if the
        /// value changes.
        /// </summary>
        private void SettingsButtonEnable(bool enabled)
        {
            SettingsButtonEnabled = enabled;
        }

        private bool CanOpenSettingsView()
        {
            return true;
        }

        private void OpenSettingsView()
        {
            this.logger.Debug("OpenSettingsView Called.");
            // Unlike OpenAboutView, this requests navigation once for every matching view.
            foreach (var view in this.regionManager.Regions["ContentRegion"].Views.Where(v => v.ToString().Contains("SettingsContentView")))
            {
                this.regionManager.RequestNavigate("ContentRegion", new Uri(view.ToString(), UriKind.Relative));
            }
        }
        #endregion
    }
}

using System.ComponentModel.Composition;
using ObriNo.Business.Models.Settings;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using Prism.Regions;
using SpeedBoosterModule.Views.Settings;

namespace SpeedBoosterModule.ViewModels.Settings
{
    /// <summary>
    /// The "System Cleanup" page of the settings screen: the switches of SystemOptimizerSettings, saved on
    /// SaveSettingsEvent and read again when the page is shown or the defaults are restored.
    /// </summary>
    [Export(typeof(ISpeedBoosterSettingsContentViewModel))]
    public class SpeedBoosterSettingsContentViewModel : ViewModelBase, ISpeedBoosterSettingsContentViewModel
    {
        private readonly ISettingsService settingsService;
        private SystemOptimizerSettings settings;

        public SystemOptimizerSettings Settings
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

        [ImportingConstructor]
        public SpeedBoosterSettingsContentViewModel(ISpeedBoosterSettingsContentView view, IEventAggregator eventAggregator,
            ISettingsService settingsService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.settingsService = settingsService;
            Settings = settingsService.GetSettingsForType<SystemOptimizerSettings>();
            eventAggregator.GetEvent<SaveSettingsEvent>().Subscribe(SaveSettings);
            eventAggregator.GetEvent<RestoreDefaultSettingsEvent>().Subscribe(LoadSettings, true);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            LoadSettings();
        }

        private void LoadSettings()
        {
            Settings = settingsService.GetSettingsForType<SystemOptimizerSettings>();
        }

        private void SaveSettings()
        {
            settingsService.SaveSettingsForType(Settings);
        }
    }
}

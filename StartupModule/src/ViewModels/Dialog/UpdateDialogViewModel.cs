/*
 * View model for an update dialog, exported to MEF as IUpdateDialogViewModel. It loads
 * ObriNoSettings from the settings service when constructed, and its command saves that same
 * object back, so any changes made to it before the command runs are what get persisted.
 */
using System.ComponentModel.Composition;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models.Settings;
using Prism.Commands;
using StartupModule.Views.Dialog;

namespace StartupModule.ViewModels.Dialog
{
    [Export(typeof(IUpdateDialogViewModel))]
    public class UpdateDialogViewModel : ViewModelBase, IUpdateDialogViewModel
    {
        /// <summary>
        ///     Settings service where we load/save settings.
        /// </summary>
        private readonly ISettingsService settingsService;

        /// <summary>
        ///     Settings for the update dialog.
        /// </summary>
        private ObriNoSettings settings;

        /// <summary>
        ///     Command for toggling automatic update functions.
        /// </summary>
        private DelegateCommand automaticUpdatesChecked;

        public ObriNoSettings Settings
        {
            get => this.settings;
            set
            {
                // Skips assignment and change notification when the new value equals the current
                // one.
                if (object.Equals(this.settings, value))
                {
                    return;
                }

                this.settings = value;
                this.OnPropertyChanged("Settings");
            }
        }

        public DelegateCommand AutomaticUpdatesChecked
        {
            get => this.automaticUpdatesChecked;
            set
            {
                if (object.Equals(this.automaticUpdatesChecked, value))
                {
                    return;
                }

                this.automaticUpdatesChecked = value;
                this.OnPropertyChanged("AutomaticUpdatesChecked");
            }
        }

        /// <summary>
        /// MEF supplies all four constructor dependencies when it builds this view model.
        /// </summary>
        [ImportingConstructor]
        public UpdateDialogViewModel(IUpdateDialogView view, ISettingsService settingsService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.settingsService = settingsService;
            // Assigned through the property so listeners are notified.
            this.Settings = settingsService.GetSettingsForType<ObriNoSettings>();
            this.AutomaticUpdatesChecked = new DelegateCommand(this.ToggleAutomaticUpdates);
        }

        private void ToggleAutomaticUpdates()
        {
            // Saves the whole current Settings object, not just one flag; the command takes no
            // parameter.
            this.settingsService.SaveSettingsForType(this.Settings);
        }
    }
}

/*
 * Lets the user view and edit scan settings for Chrome, Edge, Firefox and Internet Explorer, each
 * paired with an opacity value and a command. The constructor loads all four settings objects from
 * the settings service and derives each opacity from IsEnabled: 1 when enabled, 0.56 when
 * disabled. Each browser's command recomputes only its own opacity from the current IsEnabled
 * value. Saving and restoring are triggered from outside through SaveSettingsEvent and
 * RestoreDefaultSettingsEvent, and both write all four objects back through the same service.
 */
using System.ComponentModel.Composition;
using Prism.Commands;
using Prism.Events;
using PrivacyProtectorModule.Views.Settings;
using ObriNo.Business.Models.Settings.Browsers;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;

namespace PrivacyProtectorModule.ViewModels.Settings
{
    /// <summary>
    /// Exported to MEF under its interface; the importing constructor below receives its view and
    /// services from the container.
    /// </summary>
    [Export(typeof(IPrivacyProtectorScanSettingsViewModel))]
    public class PrivacyProtectorScanSettingsViewModel : ViewModelBase, IPrivacyProtectorScanSettingsViewModel
    {
        /// <summary>
        /// Source and destination for all four browser settings objects; the save and restore
        /// handlers use it again after construction.
        /// </summary>
        private readonly ISettingsService settingsService;
        private PrivacyProtectorChromeSettings chromeSettings;
        /// <summary>
        /// Opacity for a browser: 1 when enabled, 0.56 when disabled. The other three opacity
        /// fields follow the same rule.
        /// </summary>
        private double chromeEnabledOpacity;
        private DelegateCommand chromeEnableButtonCommand;
        private PrivacyProtectorEdgeSettings edgeSettings;
        private double edgeEnabledOpacity;
        private DelegateCommand edgeEnableButtonCommand;
        private PrivacyProtectorFirefoxSettings firefoxSettings;
        private double firefoxEnabledOpacity;
        private DelegateCommand firefoxEnableButtonCommand;
        private PrivacyProtectorInternetExplorerSettings internetExplorerSettings;
        private double internetExplorerEnabledOpacity;
        private DelegateCommand internetExplorerEnableButtonCommand;

        /// <summary>
        /// PropertyChanged is raised only when Equals reports a difference, so assigning an object
        /// equal to the current one does not notify the view.
        /// </summary>
        public PrivacyProtectorChromeSettings ChromeSettings
        {
            get { return chromeSettings; }
            set
            {
                if (Equals(chromeSettings, value))
                    return;
                chromeSettings = value;
                OnPropertyChanged();
            }
        }

        public double ChromeEnabledOpacity
        {
            get { return chromeEnabledOpacity; }
            set
            {
                // Exact double comparison works because this class only ever assigns the literals
                // 1 and 0.56, never the result of arithmetic.
                if (chromeEnabledOpacity == value)
                    return;
                chromeEnabledOpacity = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ChromeEnableButtonCommand
        {
            get { return chromeEnableButtonCommand; }
            set
            {
                if (Equals(chromeEnableButtonCommand, value))
                    return;
                chromeEnableButtonCommand = value;
                OnPropertyChanged();
            }
        }

        public PrivacyProtectorEdgeSettings EdgeSettings
        {
            get { return edgeSettings; }
            set
            {
                if (Equals(edgeSettings, value))
                    return;
                edgeSettings = value;
                OnPropertyChanged();
            }
        }

        public double EdgeEnabledOpacity
        {
            get { return edgeEnabledOpacity; }
            set
            {
                if (edgeEnabledOpacity == value)
                    return;
                edgeEnabledOpacity = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand EdgeEnableButtonCommand
        {
            get { return edgeEnableButtonCommand; }
            set
            {
                if (Equals(edgeEnableButtonCommand, value))
                    return;
                edgeEnableButtonCommand = value;
                OnPropertyChanged();
            }
        }

        public PrivacyProtectorFirefoxSettings FirefoxSettings
        {
            get { return firefoxSettings; }
            set
            {
                if (Equals(firefoxSettings, value))
                    return;
                firefoxSettings = value;
                OnPropertyChanged();
            }
        }

        public double FirefoxEnabledOpacity
        {
            get { return firefoxEnabledOpacity; }
            set
            {
                if (firefoxEnabledOpacity == value)
                    return;
                firefoxEnabledOpacity = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand FirefoxEnableButtonCommand
        {
            get { return firefoxEnableButtonCommand; }
            set
            {
                if (Equals(firefoxEnableButtonCommand, value))
                    return;
                firefoxEnableButtonCommand = value;
                OnPropertyChanged();
            }
        }

        public PrivacyProtectorInternetExplorerSettings InternetExplorerSettings
        {
            get { return internetExplorerSettings; }
            set
            {
                if (Equals(internetExplorerSettings, value))
                    return;
                internetExplorerSettings = value;
                OnPropertyChanged();
            }
        }

        public double InternetExplorerEnabledOpacity
        {
            get { return internetExplorerEnabledOpacity; }
            set
            {
                if (internetExplorerEnabledOpacity == value)
                    return;
                internetExplorerEnabledOpacity = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand InternetExplorerEnableButtonCommand
        {
            get { return internetExplorerEnableButtonCommand; }
            set
            {
                if (Equals(internetExplorerEnableButtonCommand, value))
                    return;
                internetExplorerEnableButtonCommand = value;
                OnPropertyChanged();
            }
        }

        [ImportingConstructor]
        public PrivacyProtectorScanSettingsViewModel(IPrivacyProtectorScanSettingsView view,
            IEventAggregator eventAggregator, ISettingsService settingsService, ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.settingsService = settingsService;

            // The settings must be loaded before the opacities below, which read IsEnabled from
            // them; a null result from the service would throw on the IsEnabled access.
            ChromeSettings = settingsService.GetSettingsForType<PrivacyProtectorChromeSettings>();
            EdgeSettings = settingsService.GetSettingsForType<PrivacyProtectorEdgeSettings>();
            FirefoxSettings = settingsService.GetSettingsForType<PrivacyProtectorFirefoxSettings>();
            InternetExplorerSettings = settingsService.GetSettingsForType<PrivacyProtectorInternetExplorerSettings>();
            // Example: if ChromeSettings.IsEnabled is false, ChromeEnabledOpacity becomes 0.56; if
            // it is true, it becomes 1.
            ChromeEnabledOpacity = ChromeSettings.IsEnabled ? 1 : 0.56;
            EdgeEnabledOpacity = EdgeSettings.IsEnabled ? 1 : 0.56;
            FirefoxEnabledOpacity = FirefoxSettings.IsEnabled ? 1 : 0.56;
            InternetExplorerEnabledOpacity = InternetExplorerSettings.IsEnabled ? 1 : 0.56;

            // Each command only refreshes an opacity and does not change IsEnabled itself, so the
            // settings object must already hold the new value when the command runs.
            ChromeEnableButtonCommand = new DelegateCommand(ChromeEnableButton);
            FirefoxEnableButtonCommand = new DelegateCommand(FirefoxEnableButton);
            EdgeEnableButtonCommand = new DelegateCommand(EdgeEnableButton);
            InternetExplorerEnableButtonCommand = new DelegateCommand(InternetExplorerEnableButton);

            // Save uses the default subscription. Restore passes true, so the event aggregator
            // keeps a strong reference to its handler and this view model stays subscribed even
            // when nothing else references it.
            eventAggregator.GetEvent<SaveSettingsEvent>().Subscribe(SaveSettings);
            eventAggregator.GetEvent<RestoreDefaultSettingsEvent>().Subscribe(RestoreDefaultSettings, true);
        }

        /// <summary>
        /// Reloads all four objects through GetSettingsForType and reassigns the properties, so
        /// bound views are notified when an object differs, then writes each one back. The
        /// opacities are not recomputed here, so they keep the IsEnabled state from before the
        /// reload until a browser's command runs again.
        /// </summary>
        private void RestoreDefaultSettings()
        {
            ChromeSettings = settingsService.GetSettingsForType<PrivacyProtectorChromeSettings>();
            EdgeSettings = settingsService.GetSettingsForType<PrivacyProtectorEdgeSettings>();
            FirefoxSettings = settingsService.GetSettingsForType<PrivacyProtectorFirefoxSettings>();
            InternetExplorerSettings = settingsService.GetSettingsForType<PrivacyProtectorInternetExplorerSettings>();

            settingsService.SaveSettingsForType(ChromeSettings);
            settingsService.SaveSettingsForType(EdgeSettings);
            settingsService.SaveSettingsForType(FirefoxSettings);
            settingsService.SaveSettingsForType(InternetExplorerSettings);
        }

        /// <summary>
        /// Each browser uses the same pattern: read IsEnabled, map it to 1 or 0.56, and raise
        /// PropertyChanged only if the opacity actually changes.
        /// </summary>
        private void InternetExplorerEnableButton() =>
            InternetExplorerEnabledOpacity = InternetExplorerSettings.IsEnabled ? 1 : 0.56;

        private void EdgeEnableButton() => EdgeEnabledOpacity = EdgeSettings.IsEnabled ? 1 : 0.56;

        private void ChromeEnableButton() => ChromeEnabledOpacity = ChromeSettings.IsEnabled ? 1 : 0.56;

        private void FirefoxEnableButton() => FirefoxEnabledOpacity = FirefoxSettings.IsEnabled ? 1 : 0.56;

        /// <summary>
        /// Saves the current objects, including edits made through bindings, in the fixed order
        /// Chrome, Edge, Firefox, Internet Explorer; nothing is reloaded or checked first.
        /// </summary>
        private void SaveSettings()
        {
            settingsService.SaveSettingsForType(ChromeSettings);
            settingsService.SaveSettingsForType(EdgeSettings);
            settingsService.SaveSettingsForType(FirefoxSettings);
            settingsService.SaveSettingsForType(InternetExplorerSettings);
        }
    }
}

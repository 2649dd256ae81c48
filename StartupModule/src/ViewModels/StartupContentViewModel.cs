/*
 * Runs the update check behind the splash content and then hands off to the scan progress view.
 * The constructor loads the settings and starts ChangeSplashText without awaiting it, and
 * SplashText reports each stage as it happens. When an update is found, it is downloaded either
 * automatically or after the user accepts a dialog; declining shuts the application down. If a
 * downloaded package is applied and the apply call returns true, the process exits; otherwise the
 * content region navigates onward. KeepAlive returning false lets Prism remove this view from the
 * region once it is deactivated.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models.Settings;
using Prism.Events;
using Prism.Regions;
using StartupModule.ViewModels.Dialog;
using StartupModule.Views;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace StartupModule.ViewModels
{
    [Export(typeof(IStartupContentViewModel))]
    public class StartupContentViewModel : ViewModelBase, IStartupContentViewModel, IRegionMemberLifetime
    {
        private readonly IRegionManager regionManager;
        private readonly ISettingsService settingsService;
        private readonly ILogger logger;
        private readonly IUpdaterService updaterService;
        private string splashText;
        private ObriNoSettings settings;

        #region Constructors

        [ImportingConstructor]
        public StartupContentViewModel(IStartupContentView view, IRegionManager regionManager, ISettingsService settingsService, IUpdaterService updateService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {

            this.regionManager = regionManager;
            this.settingsService = settingsService;
            this.logger = loggingService.CreateLogger<StartupContentViewModel>();
            updaterService = updateService;
            // Read once, so AutomaticUpdateEnabled comes from this snapshot, not from any later
            // change to the settings.
            Settings = this.settingsService.GetSettingsForType<ObriNoSettings>();

         
            // Fire-and-forget: the constructor returns while the update check is still running.
            ChangeSplashText();
        }

        #endregion

        #region Properties

        public string SplashText
        {
            get { return this.splashText; }
            set
            {
                if (String.Equals(this.splashText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.splashText = value;
                this.OnPropertyChanged("SplashText");
            }
        }

        public ObriNoSettings Settings
        {
            get { return settings; }
            set
            {
                if (Equals(settings, value))
                {
                    return;
                }

                settings = value;
                this.OnPropertyChanged("Settings");
            }
        }

        /// <summary>
        /// Through IRegionMemberLifetime, false tells Prism to remove the view from its region when
        /// it is deactivated, rather than keeping it around.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Methods

        private async void ChangeSplashText()
        {
            this.SplashText = "";
            this.SplashText = "Checking for Updates";
         
            logger.Debug("Checking for Updates");

            // Passing CancellationToken.None means the check cannot be canceled from here.
            var updateAvailible = await updaterService.ProgramUpdatesAreAvailibleAsync(CancellationToken.None);

            var exitApp = false;

            if (updateAvailible)
            {
           

                string updateDownloaded;
                // Both branches run the same download-and-apply steps; they differ only in whether
                // the user is asked first.
                if (Settings.AutomaticUpdateEnabled)
                {
                    SplashText = "Downloading Update";
                    // A null or empty result means no package was obtained. In that case exitApp
                    // stays false and the main view opens even though an update was reported.
                    updateDownloaded = await updaterService.DownloadUpdatePackage(CancellationToken.None);
                    SplashText = "Applying Update";
                    // The pauses keep each stage's text on screen for two seconds.
                    await Task.Delay(2000);
                    if (!string.IsNullOrEmpty(updateDownloaded))
                    {
                        SplashText = "Restarting Application";
                        await Task.Delay(2000);
                        exitApp = updaterService.ApplyDownloadedPackageUpdate(updateDownloaded);
                    }
                }
                else
                {
                    // The update dialog must close with a bool parameter, because this cast
                    // requires one.
                    var result = (bool)await DialogHost.Show(ServiceLocator.Current.GetInstance<IUpdateDialogViewModel>().View, "RootDialog");
                    if (result)
                    {
                        SplashText = "Downloading Update";
                        updateDownloaded = await updaterService.DownloadUpdatePackage(CancellationToken.None);
                        SplashText = "Applying Update";
                        await Task.Delay(2000);
                        if (!string.IsNullOrEmpty(updateDownloaded))
                        {
                            SplashText = "Restarting Application";
                            await Task.Delay(2000);
                            exitApp = updaterService.ApplyDownloadedPackageUpdate(updateDownloaded);
                        }
                    }
                    else
                    {
                        // Return straight after Shutdown so that neither the navigation nor
                        // Environment.Exit below runs.
                        Application.Current.Shutdown();
                        return;

                    }

                }
            }

            if (!exitApp)
            {
                OpenMainView();
            }
            else
            {

                // Environment.Exit ends the process immediately with code 121, without running the
                // WPF application shutdown sequence.
                Environment.Exit(121);
            }
        }

        private void OpenMainView()
        {
            // Views are matched by their ToString text, and each match's text is used as the
            // relative navigation URI. If nothing matches, no navigation happens and the splash
            // stays shown.
            foreach (var view in this.regionManager.Regions["ContentRegion"].Views.Where(view => view.ToString().Contains("ScanProgressModule")))
            {
                this.regionManager.RequestNavigate("ContentRegion", new Uri(view.ToString(), UriKind.Relative));
            }
        }

        #endregion
    }
}

/*
 * Toolbar view model for the settings area whose one command shows the main settings content. It
 * looks up views in SettingsContentRegion whose string form contains "MainModuleSettingsContent"
 * and requests navigation to each one, using that string as a relative URI.
 */
#region using

using System;
using System.ComponentModel.Composition;
using System.Linq;

using MainModule.Views.Settings;

using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

using Prism.Commands;
using Prism.Regions;

#endregion using

namespace MainModule.ViewModels.Settings
{
    [Export(typeof(IMainModuleSettingsToolbarViewModel))]
    public class MainModuleSettingsToolbarViewModel : ViewModelBase, IMainModuleSettingsToolbarViewModel
    {
        private readonly IRegionManager regionManager;
        private DelegateCommand showMainSettingsCommand;

        #region Public Properties

        public DelegateCommand ShowMainSettingsCommand
        {
            get => showMainSettingsCommand;
            set
            {
                if (Equals(showMainSettingsCommand, value))
                {
                    return;
                }

                showMainSettingsCommand = value;
                OnPropertyChanged(nameof(ShowMainSettingsCommand));
            }
        }

        #endregion Public Properties

        #region Public Constructors

        [ImportingConstructor]
        public MainModuleSettingsToolbarViewModel(

            IMainModuleSettingsToolbarView view,
            IRegionManager regionManager,
            ILoggingService loggingService,
            IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            // The can-execute check always returns true, so the command is never disabled.
            ShowMainSettingsCommand = new DelegateCommand(ShowMainSettings, CanShowMainSettings);
        }

        #endregion Public Constructors

        #region Private Methods

        private bool CanShowMainSettings() => true;

        private void ShowMainSettings()
        {
            // The view's string form serves both as the match key and as the navigation target, so
            // it must equal a name registered for navigation in that region.
            var views = regionManager.Regions["SettingsContentRegion"].Views.Where(view => view.ToString().Contains("MainModuleSettingsContent"));

            foreach (var view in views)
            {
                // With several matching views, a navigation request is issued for each one in
                // turn, and the last request determines what is shown.
                regionManager.RequestNavigate("SettingsContentRegion", new Uri(view.ToString(), UriKind.Relative));
            }
        }

        #endregion Private Methods
    }
}

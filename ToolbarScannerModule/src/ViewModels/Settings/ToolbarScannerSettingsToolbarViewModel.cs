/*
 * Provides the settings-toolbar command that switches the settings content area to the toolbar
 * scanner's page. It finds the page among views already registered in SettingsContentRegion by
 * matching their ToString, and it adds nothing itself.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Regions;
using ToolbarScannerModule.Views.Settings;

namespace ToolbarScannerModule.ViewModels.Settings
{
    [Export(typeof(IToolbarScannerSettingsToolbarViewModel))]
    public class ToolbarScannerSettingsToolbarViewModel : ViewModelBase, IToolbarScannerSettingsToolbarViewModel
    {
        private readonly IRegionManager regionManager;

        #region Property - ShowToolbarScannerSettingsCommand

        private DelegateCommand _showToolbarScannerSettingsCommand;

        public DelegateCommand ShowToolbarScannerSettingsCommand
        {
            get { return _showToolbarScannerSettingsCommand; }
            set
            {
                if (Equals(_showToolbarScannerSettingsCommand, value))
                {
                    return;
                }
                _showToolbarScannerSettingsCommand = value;
                OnPropertyChanged(() => ShowToolbarScannerSettingsCommand);
            }
        }

        #endregion

        [ImportingConstructor]
        public ToolbarScannerSettingsToolbarViewModel(
            IToolbarScannerSettingsToolbarView view,
            IRegionManager regionManager,
            ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            ShowToolbarScannerSettingsCommand = new DelegateCommand(ShowToolbarScannerSettings);
        }

        private void ShowToolbarScannerSettings()
        {
            // Every view whose ToString contains the text is navigated to in turn, so with several
            // matches the last one stays shown, and with none the command does nothing.
            foreach (object item in regionManager.Regions["SettingsContentRegion"].Views.Where(v => v.ToString().Contains("ToolbarScannerSettingsContent")))
            {
                regionManager.RequestNavigate("SettingsContentRegion", new System.Uri(item.ToString(), System.UriKind.Relative));
            }
        }
    }
}

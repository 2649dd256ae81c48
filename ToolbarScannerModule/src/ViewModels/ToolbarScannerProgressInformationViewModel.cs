/*
 * Lets the scan-progress area step from this module's information view to the neighbouring
 * modules' views: back goes to the SpeedBoosterModule view and forward to the
 * PrivacyProtectorModule view. Each command finds the target among views already in
 * ScanProgressInformationRegion by ToString, requests navigation, then publishes
 * ProgressInformationViewChangedEvent with the target module name so other parts of the screen can
 * follow the change.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToolbarScannerModule.Views;

namespace ToolbarScannerModule.ViewModels
{
    [Export(typeof(IToolbarScannerProgressInformationViewModel))]
    public class ToolbarScannerProgressInformationViewModel : ViewModelBase, IToolbarScannerProgressInformationViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;

        #region Property - GoForwardCommand

        private DelegateCommand _goForwardCommand;

        public DelegateCommand GoForwardCommand
        {
            get { return _goForwardCommand; }
            set
            {
                if (Equals(_goForwardCommand, value))
                {
                    return;
                }
                _goForwardCommand = value;
                OnPropertyChanged(() => GoForwardCommand);
            }
        }

        #endregion

        #region Property - GoBackCommand

        private DelegateCommand _goBackCommand;

        public DelegateCommand GoBackCommand
        {
            get { return _goBackCommand; }
            set
            {
                if (Equals(_goBackCommand, value))
                {
                    return;
                }
                _goBackCommand = value;
                OnPropertyChanged(() => GoBackCommand);
            }
        }

        #endregion

        [ImportingConstructor]
        public ToolbarScannerProgressInformationViewModel(
            IToolbarScannerProgressInformationView view,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            GoForwardCommand = new DelegateCommand(GoForward);
            GoBackCommand = new DelegateCommand(GoBack);
        }

        private void GoBack()
        {
            string targetModule = "SpeedBoosterModule";
            // First throws InvalidOperationException if no view in the region has the module name
            // in its ToString, so the neighbouring module's view must already be registered there
            // before this command runs.
            object item = regionManager.Regions["ScanProgressInformationRegion"].Views.First(v => v.ToString().Contains(targetModule));

            regionManager.RequestNavigate("ScanProgressInformationRegion", new Uri(item.ToString(), UriKind.Relative));
            // Published right after the navigation request, carrying the same module name used to
            // find the view.
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);
        }

        private void GoForward()
        {
            string targetModule = "PrivacyProtectorModule";
            // Same lookup as GoBack with the other neighbour; it also throws if that module's view
            // is missing from the region.
            object item = regionManager.Regions["ScanProgressInformationRegion"].Views.First(v => v.ToString().Contains(targetModule));

            regionManager.RequestNavigate("ScanProgressInformationRegion", new Uri(item.ToString(), UriKind.Relative));
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);
        }
    }
}

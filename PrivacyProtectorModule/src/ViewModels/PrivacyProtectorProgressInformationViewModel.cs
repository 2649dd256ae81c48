/*
 * Switches the shared progress-information region between modules: the back command shows the view
 * whose string form contains ToolbarScannerModule, and the forward command shows the one
 * containing SpeedBoosterModule. Both commands search the views already in
 * ScanProgressInformationRegion for the target. They request navigation with that view's ToString
 * value as a relative URI, then publish ProgressInformationViewChangedEvent with the module name
 * so other listeners can follow the switch.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using PrivacyProtectorModule.Views;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;

namespace PrivacyProtectorModule.ViewModels
{
    [Export(typeof(IPrivacyProtectorProgressInformationViewModel))]
    public class PrivacyProtectorProgressInformationViewModel : ViewModelBase, IPrivacyProtectorProgressInformationViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;
        private DelegateCommand goForwardCommand;
        private DelegateCommand goBackCommand;

        public DelegateCommand GoForwardCommand
        {
            get { return goForwardCommand; }
            set
            {
                if (Equals(goForwardCommand, value))
                    return;
                goForwardCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand GoBackCommand
        {
            get { return goBackCommand; }
            set
            {
                if (Equals(goBackCommand, value))
                    return;
                goBackCommand = value;
                OnPropertyChanged();
            }
        }

        [ImportingConstructor]
        public PrivacyProtectorProgressInformationViewModel(IPrivacyProtectorProgressInformationView view,
            IRegionManager regionManager, IEventAggregator eventAggregator, ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;

            GoForwardCommand = new DelegateCommand(GoForward);
            GoBackCommand = new DelegateCommand(GoBack);
        }

        /// <summary>
        /// The target view is found by a substring match on ToString. First throws
        /// InvalidOperationException if no view in the region matches, so the target module's view
        /// must already be in the region.
        /// </summary>
        private void GoBack()
        {
            var targetModule = "ToolbarScannerModule";
            var view = regionManager.Regions["ScanProgressInformationRegion"].Views
                .First(v => v.ToString().Contains(targetModule));

            regionManager.RequestNavigate("ScanProgressInformationRegion",
                new System.Uri(view.ToString(), System.UriKind.Relative));
            // The event is published after the navigation request and carries only the module
            // name, not the view.
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);
        }

        /// <summary>
        /// Works like GoBack with SpeedBoosterModule as the target; the same First lookup throws if
        /// that view is absent.
        /// </summary>
        private void GoForward()
        {
            var targetModule = "SpeedBoosterModule";
            var view = regionManager.Regions["ScanProgressInformationRegion"].Views
                .First(v => v.ToString().Contains(targetModule));

            regionManager.RequestNavigate("ScanProgressInformationRegion",
                new System.Uri(view.ToString(), System.UriKind.Relative));
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.Linq;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SpeedBoosterModule.Views;

namespace SpeedBoosterModule.ViewModels
{
    /// <summary>
    /// The system cleanup page of the scan screen's information carousel, between the browser cleanup page (back)
    /// and the adware cleanup page (forward).
    /// </summary>
    [Export(typeof(ISpeedBoosterProgressInformationViewModel))]
    public class SpeedBoosterProgressInformationViewModel : ViewModelBase, ISpeedBoosterProgressInformationViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IEventAggregator eventAggregator;

        public DelegateCommand GoForwardCommand { get; }

        public DelegateCommand GoBackCommand { get; }

        [ImportingConstructor]
        public SpeedBoosterProgressInformationViewModel(ISpeedBoosterProgressInformationView view,
            IRegionManager regionManager, IEventAggregator eventAggregator, ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            GoForwardCommand = new DelegateCommand(() => Show("ToolbarScannerModule"));
            GoBackCommand = new DelegateCommand(() => Show("PrivacyProtectorModule"));
        }

        private void Show(string targetModule)
        {
            var view = regionManager.Regions["ScanProgressInformationRegion"].Views
                .First(v => v.ToString().Contains(targetModule));
            regionManager.RequestNavigate("ScanProgressInformationRegion", new Uri(view.ToString(), UriKind.Relative));
            eventAggregator.GetEvent<ProgressInformationViewChangedEvent>().Publish(targetModule);
        }
    }
}

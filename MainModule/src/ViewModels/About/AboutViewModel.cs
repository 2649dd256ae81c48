using System.ComponentModel.Composition;
using MainModule.ViewModels.Dialog;
using MainModule.Views.About;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Regions;

namespace MainModule.ViewModels.About
{
    public interface IAboutViewModel : IViewModel { }

    /// <summary>
    /// The about page: shows the third-party licences in the root dialog and goes back to the previous page.
    /// </summary>
    [Export(typeof(IAboutViewModel))]
    public class AboutViewModel : ViewModelBase, IAboutViewModel
    {
        private readonly IRegionManager regionManager;

        public DelegateCommand ShowThirdPartyLicensesCommand { get; }

        public DelegateCommand GoBackCommand { get; }

        [ImportingConstructor]
        public AboutViewModel(IAboutView view, IRegionManager regionManager, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            ShowThirdPartyLicensesCommand = new DelegateCommand(ShowThirdPartyLicenses);
            GoBackCommand = new DelegateCommand(GoBack);
        }

        private async void ShowThirdPartyLicenses()
        {
            var licensesViewModel = ServiceLocator.Current.GetInstance<IThirdPartyLicenseViewModel>();
            await DialogHost.Show(licensesViewModel.View, "RootDialog");
        }

        private void GoBack()
        {
            regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }
    }
}

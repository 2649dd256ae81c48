/*
 * Minimal view model for the scan-again confirmation dialog, exported to MEF under
 * IScanAgainConfirmationViewModel; it holds no state and passes the view, logging service and API
 * service to ViewModelBase.
 */
using System.ComponentModel.Composition;
using MainModule.Views.Dialog;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

namespace MainModule.ViewModels.Dialog
{
    [Export(typeof(IScanAgainConfirmationViewModel))]
    public class ScanAgainConfirmationViewModel : ViewModelBase, IScanAgainConfirmationViewModel
    {
        [ImportingConstructor]
        public ScanAgainConfirmationViewModel(IScanAgainConfirmationView view, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
        }
    }
}

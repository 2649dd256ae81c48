/*
 * Minimal view model for the reboot-required dialog, exported to MEF under
 * IRebootRequiredDialogViewModel; it holds no state and passes the view, logging service and API
 * service to ViewModelBase.
 */
using System.ComponentModel.Composition;
using MainModule.Views.Dialog;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

namespace MainModule.ViewModels.Dialog
{
    [Export(typeof(IRebootRequiredDialogViewModel))]
    public class RebootRequiredDialogViewModel : ViewModelBase, IRebootRequiredDialogViewModel
    {
        [ImportingConstructor]
        public RebootRequiredDialogViewModel(IRebootRequiredDialogView view, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
        }
    }
}

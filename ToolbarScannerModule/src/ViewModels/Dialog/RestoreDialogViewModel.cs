/*
 * Exports the restore dialog's view model through MEF. The importing constructor only passes the
 * view, logging and API services on to ViewModelBase and adds no state or event handling of its
 * own.
 */
using Prism.Events;
using System.ComponentModel.Composition;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using ToolbarScannerModule.Views.Dialog;

namespace ToolbarScannerModule.ViewModels.Dialog
{
    [Export(typeof(IRestoreDialogViewModel))]
    public class RestoreDialogViewModel : ViewModelBase, IRestoreDialogViewModel
    {

        [ImportingConstructor]
        public RestoreDialogViewModel(IRestoreDialogView view, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            
        }


    }
}

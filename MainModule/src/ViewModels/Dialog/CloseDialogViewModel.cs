/*
 * View model for the close dialog. Constructing it publishes SaveSettingsEvent with no payload.
 * Because MEF creates a new instance for each import, every time the close dialog is resolved, a
 * settings save is raised.
 */
using System.ComponentModel.Composition;
using MainModule.Views.Dialog;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;

namespace MainModule.ViewModels.Dialog
{
    [Export(typeof(ICloseDialogViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CloseDialogViewModel : ViewModelBase, ICloseDialogViewModel
    {
        [ImportingConstructor]
        public CloseDialogViewModel(ICloseDialogView view, ILoggingService loggingService, IEventAggregator eventAggregator, IApiService apiService) : base(view, loggingService, apiService)
        {
            eventAggregator.GetEvent<SaveSettingsEvent>().Publish();
        }
    }
}

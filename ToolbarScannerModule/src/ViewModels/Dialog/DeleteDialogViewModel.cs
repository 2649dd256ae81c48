/*
 * Holds the verb shown by a delete/restore dialog and switches it whenever a
 * DeleteRestoreDialogEvent is published through the Prism event aggregator. The constructor seeds
 * both strings and subscribes OpenDialog. Each publish sets the capitalised verb first and then
 * derives the lower-case copy from it, so bound view text updates through the change
 * notifications.
 */
using Prism.Events;
using System;
using System.ComponentModel.Composition;
using ToolbarScannerModule.Views.Dialog;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;

namespace ToolbarScannerModule.ViewModels.Dialog
{
    [Export(typeof(IDeleteDialogViewModel))]
    public class DeleteDialogViewModel : ViewModelBase, IDeleteDialogViewModel
    {

        private string _DeleteRestoreString;
        public string DeleteRestoreString
        {
            get
            {
                return _DeleteRestoreString;
            }

            set
            {
                // The ordinal equality check skips the notification when the value is unchanged,
                // so setting the same verb twice raises no PropertyChanged.
                if (String.Equals(_DeleteRestoreString, value, StringComparison.Ordinal))
                    return;

                _DeleteRestoreString = value;
                OnPropertyChanged("DeleteRestoreString");
            }
        }


        private string _DeleteRestoreStringLower;
        public string DeleteRestoreStringLower
        {
            get
            {
                return _DeleteRestoreStringLower;
            }

            set
            {
                if (String.Equals(_DeleteRestoreStringLower, value, StringComparison.Ordinal))
                    return;

                _DeleteRestoreStringLower = value;
                OnPropertyChanged("DeleteRestoreStringLower");
            }
        }


        [ImportingConstructor]
        public DeleteDialogViewModel(IDeleteDialogView view, IEventAggregator eventAggregator, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            DeleteRestoreString = "test";
            DeleteRestoreStringLower = "test";
            // From construction on, OpenDialog runs each time this event is published, with the
            // dialog type as its payload.
            eventAggregator.GetEvent<DeleteRestoreDialogEvent>().Subscribe(OpenDialog);
        }
        private void OpenDialog(DeleteRestoreDialogType dialogType)
        {
            if(dialogType == DeleteRestoreDialogType.Delete)
            {
                DeleteRestoreString = "Delete";
            }
            if (dialogType == DeleteRestoreDialogType.Restore)
            {
                DeleteRestoreString = "Restore";
            }
            // This runs after either branch, so the lower-case copy always follows the current
            // verb. For example, Restore gives "Restore" and then "restore". Any other type leaves
            // the previous verb in place and recomputes its lower-case copy.
            DeleteRestoreStringLower = DeleteRestoreString.ToLower();
        }
    }
}

namespace ToolbarScannerModule
{
    /// <summary>
    /// Selects which verb OpenDialog writes.
    /// </summary>
    internal enum DeleteRestoreDialogType {

        Delete,
        Restore
    }
}

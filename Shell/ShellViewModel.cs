using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using MaterialDesignThemes.Wpf;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Prism.Events;

namespace Optimizer
{
    [Export(typeof(IShellViewModel))]
    [Export(typeof(IMainSnackbarMessageQueue))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShellViewModel : IShellViewModel, IMainSnackbarMessageQueue, INotifyPropertyChanged
    {
        private bool rootDialogHostIsOpen;

        [ImportingConstructor]
        public ShellViewModel(IEventAggregator eventAggregator)
        {
            // A successful activation asks for the activation dialog, shown in the root dialog host, to close.
            eventAggregator.GetEvent<CloseActivationDialogEvent>().Subscribe(CloseActivationDialog);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Bound two-way to the IsOpen of the "RootDialog" host.</summary>
        public bool RootDialogHostIsOpen
        {
            get { return rootDialogHostIsOpen; }
            set
            {
                if (rootDialogHostIsOpen == value)
                {
                    return;
                }

                rootDialogHostIsOpen = value;
                OnPropertyChanged();
            }
        }

        public SnackbarMessageQueue MessageQueue { get; } = new SnackbarMessageQueue();

        private void CloseActivationDialog()
        {
            RootDialogHostIsOpen = false;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

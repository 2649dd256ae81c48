/*
 * MEF-exported update dialog control. Its ViewModel is kept in DataContext, so the XAML bindings
 * resolve against it.
 */
using Optimizer.Infrastructure.Contracts;
using StartupModule.ViewModels.Dialog;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace StartupModule.Views.Dialog
{
    [Export(typeof (IUpdateDialogView))]
    public partial class UpdateDialogView : UserControl, IUpdateDialogView
    {
        [ImportingConstructor]
        public UpdateDialogView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            // The cast throws InvalidCastException unless DataContext is null or an
            // UpdateDialogViewModel.
            get { return (UpdateDialogViewModel) DataContext; }
            set { DataContext = value; }
        }
    }
}

/*
 * Close-confirmation dialog view exported as ICloseDialogView; ViewModel is its DataContext, and
 * the getter casts it to CloseDialogViewModel, so it throws if another type was assigned.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace MainModule.Views.Dialog
{
    using Optimizer.Infrastructure.Contracts;
    using MainModule.ViewModels.Dialog;

    [Export(typeof(ICloseDialogView))]
    public partial class CloseDialogView : UserControl, ICloseDialogView
    {
        [ImportingConstructor]
        public CloseDialogView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (CloseDialogViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

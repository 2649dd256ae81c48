/*
 * Reboot-required dialog view exported as IRebootRequiredDialogView; setting ViewModel assigns
 * DataContext, and reading it casts back to RebootRequiredDialogViewModel, throwing if some other
 * view model was set.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace MainModule.Views.Dialog
{
    using Optimizer.Infrastructure.Contracts;
    using MainModule.ViewModels.Dialog;

    [Export(typeof(IRebootRequiredDialogView))]
    public partial class RebootRequiredDialogView : UserControl, IRebootRequiredDialogView
    {
        [ImportingConstructor]
        public RebootRequiredDialogView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (RebootRequiredDialogViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

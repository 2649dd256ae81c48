/*
 * Rescan-confirmation dialog view exported as IScanAgainConfirmationView; its view model is held
 * in DataContext, and the ViewModel getter casts it to ScanAgainConfirmationViewModel, failing for
 * any other type.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
namespace MainModule.Views.Dialog
{
    using Optimizer.Infrastructure.Contracts;
    using MainModule.ViewModels.Dialog;

    [Export(typeof(IScanAgainConfirmationView))]
    public partial class ScanAgainConfirmationView : UserControl, IScanAgainConfirmationView
    {
        [ImportingConstructor]
        public ScanAgainConfirmationView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (ScanAgainConfirmationViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

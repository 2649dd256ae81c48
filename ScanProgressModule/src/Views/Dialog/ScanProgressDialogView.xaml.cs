/*
 * Dialog view for the browser-closing prompt, exported to MEF as IScanProgressDialogView; its
 * ViewModel property is simply its DataContext.
 */
using System.ComponentModel.Composition;
using Optimizer.Infrastructure.Contracts;
using ScanProgressModule.ViewModels.Dialog;

namespace ScanProgressModule.Views.Dialog
{
    /// <summary>
    /// Interaction logic for ScanProgressDialogView.xaml
    /// </summary>
    [Export(typeof(IScanProgressDialogView))]
    public partial class ScanProgressDialogView : IScanProgressDialogView
    {
        [ImportingConstructor]
        public ScanProgressDialogView()
        {
            InitializeComponent();
        }
        public IViewModel ViewModel
        {
            // Reading casts, so the DataContext must hold a ScanProgressDialogViewModel or null.
            get { return (ScanProgressDialogViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}

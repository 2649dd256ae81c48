using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Dialog
{
    [Export(typeof(IDeleteDialogView))]
    public partial class DeleteDialogView : UserControl, IDeleteDialogView
    {
        [ImportingConstructor]
        public DeleteDialogView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }
    }
}

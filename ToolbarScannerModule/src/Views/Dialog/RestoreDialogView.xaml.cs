using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Dialog
{
    [Export(typeof(IRestoreDialogView))]
    public partial class RestoreDialogView : UserControl, IRestoreDialogView
    {
        [ImportingConstructor]
        public RestoreDialogView()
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

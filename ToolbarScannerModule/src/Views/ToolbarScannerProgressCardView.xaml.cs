using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views
{
    [Export(typeof(IToolbarScannerProgressCardView))]
    public partial class ToolbarScannerProgressCardView : UserControl, IToolbarScannerProgressCardView
    {
        [ImportingConstructor]
        public ToolbarScannerProgressCardView()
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

using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views
{
    [Export(typeof(IToolbarScannerResultsView))]
    public partial class ToolbarScannerResultsView : UserControl, IToolbarScannerResultsView
    {
        [ImportingConstructor]
        public ToolbarScannerResultsView()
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

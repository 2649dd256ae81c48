using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results
{
    [Export(typeof(IToolbarScannerBrowserSelectView))]
    public partial class ToolbarScannerBrowserSelectView : UserControl, IToolbarScannerBrowserSelectView
    {
        [ImportingConstructor]
        public ToolbarScannerBrowserSelectView()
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

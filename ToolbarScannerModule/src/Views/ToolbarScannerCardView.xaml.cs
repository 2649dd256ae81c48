using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views
{
    [Export(typeof(IToolbarScannerCardView))]
    public partial class ToolbarScannerCardView : UserControl, IToolbarScannerCardView
    {
        [ImportingConstructor]
        public ToolbarScannerCardView()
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

using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views
{
    [Export(typeof(IToolbarScannerProgressInformationView))]
    public partial class ToolbarScannerProgressInformationView : UserControl, IToolbarScannerProgressInformationView
    {
        [ImportingConstructor]
        public ToolbarScannerProgressInformationView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }

        public override string ToString() => GetType().FullName;
    }
}

using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Settings.Quarantine
{
    [Export(typeof(IToolbarScannerQuarantineView))]
    public partial class ToolbarScannerQuarantineView : UserControl, IToolbarScannerQuarantineView
    {
        [ImportingConstructor]
        public ToolbarScannerQuarantineView()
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

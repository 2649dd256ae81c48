using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Settings
{
    [Export(typeof(IToolbarScannerSettingsContentView))]
    public partial class ToolbarScannerSettingsContentView : UserControl, IToolbarScannerSettingsContentView
    {
        [ImportingConstructor]
        public ToolbarScannerSettingsContentView()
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

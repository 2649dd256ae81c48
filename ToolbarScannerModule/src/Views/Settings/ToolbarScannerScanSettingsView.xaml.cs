using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Settings
{
    [Export(typeof(IToolbarScannerScanSettingsView))]
    public partial class ToolbarScannerScanSettingsView : UserControl, IToolbarScannerScanSettingsView
    {
        [ImportingConstructor]
        public ToolbarScannerScanSettingsView()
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

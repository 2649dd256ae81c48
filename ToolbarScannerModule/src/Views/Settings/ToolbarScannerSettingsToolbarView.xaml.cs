using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Settings
{
    [Export(typeof(IToolbarScannerSettingsToolbarView))]
    public partial class ToolbarScannerSettingsToolbarView : UserControl, IToolbarScannerSettingsToolbarView
    {
        [ImportingConstructor]
        public ToolbarScannerSettingsToolbarView()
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

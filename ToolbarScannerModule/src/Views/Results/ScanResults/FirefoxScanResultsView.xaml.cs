using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using ToolbarScannerModule.ViewModels.Results.ScanResults;

namespace ToolbarScannerModule.Views.Results.ScanResults
{
    [Export(typeof(IFirefoxScanResultsView))]
    public partial class FirefoxScanResultsView : UserControl, IFirefoxScanResultsView
    {
        [ImportingConstructor]
        public FirefoxScanResultsView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }

        private void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBox.SelectedItem != null)
                ((FirefoxScanResultsViewModel)DataContext).SelectionChangedCommand.Execute(ListBox.SelectedItem);
        }
    }
}

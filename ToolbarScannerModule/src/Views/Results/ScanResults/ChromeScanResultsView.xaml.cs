using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using ToolbarScannerModule.ViewModels.Results.ScanResults;

namespace ToolbarScannerModule.Views.Results.ScanResults
{
    [Export(typeof(IChromeScanResultsView))]
    public partial class ChromeScanResultsView : UserControl, IChromeScanResultsView
    {
        [ImportingConstructor]
        public ChromeScanResultsView()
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
                ((ChromeScanResultsViewModel)DataContext).SelectionChangedCommand.Execute(ListBox.SelectedItem);
        }
    }
}

using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using PrivacyProtectorModule.ViewModels.Results.ScanResults;

namespace PrivacyProtectorModule.Views.Results.ScanResults
{
    [Export(typeof(IPrivacyProtectorEdgeScanResultsView))]
    public partial class PrivacyProtectorEdgeScanResultsView : UserControl, IPrivacyProtectorEdgeScanResultsView
    {
        public PrivacyProtectorEdgeScanResultsView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get => DataContext as IViewModel;
            set => DataContext = value;
        }

        public override string ToString() => GetType().FullName;

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as EdgeScanResultsViewModel)?.SelectionChangedCommand.Execute(((ListBox)sender).SelectedItem);
        }
    }
}

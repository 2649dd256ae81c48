using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using PrivacyProtectorModule.ViewModels.Results.ScanResults;

namespace PrivacyProtectorModule.Views.Results.ScanResults
{
    [Export(typeof(IPrivacyProtectorFirefoxScanResultsView))]
    public partial class PrivacyProtectorFirefoxScanResultsView : UserControl, IPrivacyProtectorFirefoxScanResultsView
    {
        public PrivacyProtectorFirefoxScanResultsView()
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
            (DataContext as FirefoxScanResultsViewModel)?.SelectionChangedCommand.Execute(((ListBox)sender).SelectedItem);
        }
    }
}

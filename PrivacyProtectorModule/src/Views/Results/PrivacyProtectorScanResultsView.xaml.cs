using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using PrivacyProtectorModule.ViewModels.Results;

namespace PrivacyProtectorModule.Views.Results
{
    [Export(typeof(IPrivacyProtectorScanResultsView))]
    public partial class PrivacyProtectorScanResultsView : UserControl, IPrivacyProtectorScanResultsView
    {
        public PrivacyProtectorScanResultsView()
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
            (DataContext as PrivacyProtectorScanResultsViewModel)?.SelectionChangedCommand.Execute(((ListBox)sender).SelectedItem);
        }
    }
}

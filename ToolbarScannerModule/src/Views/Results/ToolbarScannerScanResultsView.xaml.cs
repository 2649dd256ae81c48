using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using ToolbarScannerModule.ViewModels.Results;

namespace ToolbarScannerModule.Views.Results
{
    [Export(typeof(IToolbarScannerScanResultsView))]
    public partial class ToolbarScannerScanResultsView : UserControl, IToolbarScannerScanResultsView
    {
        [ImportingConstructor]
        public ToolbarScannerScanResultsView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }

        public override string ToString() => GetType().FullName;

        private void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBox.SelectedItem != null)
                ((ToolbarScannerScanResultsViewModel)DataContext).SelectionChangedCommand.Execute(ListBox.SelectedItem);
        }
    }
}

using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;

namespace PrivacyProtectorModule.Views.Results.History
{
    /// <summary>
    /// Lists the history items of one browser. Four view models (one per browser) each import their own instance.
    /// Ticking or unticking an item moves the counts of its browser's results and of the results total.
    /// </summary>
    [Export(typeof(IBrowserHistoryResultsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BrowserHistoryResultsView : UserControl, IBrowserHistoryResultsView
    {
        private readonly IEventAggregator eventAggregator;

        [ImportingConstructor]
        public BrowserHistoryResultsView(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get => DataContext as IViewModel;
            set => DataContext = value;
        }

        public override string ToString() => GetType().FullName;

        private void ItemCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            BrowserResultSelection.Publish(eventAggregator, checkBox.IsChecked == true, ((BrowserItemBase)checkBox.DataContext).Browser, "history");
        }
    }
}

using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Models;
using Prism.Events;

namespace PrivacyProtectorModule.Views.Results.Cache
{
    /// <summary>
    /// Lists the cache items of one browser. Four view models (one per browser) each import their own instance.
    /// Ticking or unticking an item moves the counts of its browser's results and of the results total.
    /// </summary>
    [Export(typeof(IBrowserCacheResultsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BrowserCacheResultsView : UserControl, IBrowserCacheResultsView
    {
        private readonly IEventAggregator eventAggregator;

        [ImportingConstructor]
        public BrowserCacheResultsView(IEventAggregator eventAggregator)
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
            BrowserResultSelection.Publish(eventAggregator, checkBox.IsChecked == true, ((BrowserCacheItemProxy)checkBox.DataContext).Browser, "cache");
        }
    }
}

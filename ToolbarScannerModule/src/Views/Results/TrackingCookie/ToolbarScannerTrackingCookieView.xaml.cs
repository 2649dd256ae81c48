using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Prism.Events;

namespace ToolbarScannerModule.Views.Results.TrackingCookie
{
    [Export(typeof(IToolbarScannerTrackingCookieView))]
    public partial class ToolbarScannerTrackingCookieView : UserControl, IToolbarScannerTrackingCookieView
    {
        private readonly IEventAggregator eventAggregator;

        [ImportingConstructor]
        public ToolbarScannerTrackingCookieView(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }

        public override string ToString() => GetType().FullName;

        private void ItemCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked == true)
                eventAggregator.GetEvent<IncrementCountEvent>().Publish("trackingcookie");
            else
                eventAggregator.GetEvent<DecrementCountEvent>().Publish("trackingcookie");
        }
    }
}

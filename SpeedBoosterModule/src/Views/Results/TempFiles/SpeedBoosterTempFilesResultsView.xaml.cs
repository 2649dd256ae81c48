using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Prism.Events;
using Prism.Regions;

namespace SpeedBoosterModule.Views.Results.TempFiles
{
    [Export(typeof(ISpeedBoosterTempFilesResultsView))]
    public partial class SpeedBoosterTempFilesResultsView : UserControl, ISpeedBoosterTempFilesResultsView
    {
        public SpeedBoosterTempFilesResultsView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }

        public override string ToString() => GetType().FullName;

        /// <summary>
        /// A check box of the list changed its file's selection: the count follows it, and the scan results take it.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (((CheckBox)sender).IsChecked == true)
            {
                eventAggregator.GetEvent<IncrementCountEvent>().Publish("tempfiles");
            }
            else
            {
                eventAggregator.GetEvent<DecrementCountEvent>().Publish("tempfiles");
            }

            eventAggregator.GetEvent<UpdateResultsEvent>().Publish();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceLocator.Current.GetInstance<IRegionManager>().Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }
    }
}

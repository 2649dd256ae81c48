using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;
using PrivacyProtectorModule.ViewModels.Settings;

namespace PrivacyProtectorModule.Views.Settings
{
    [Export(typeof(IPrivacyProtectorSettingsContentView))]
    public partial class PrivacyProtectorSettingsContentView : UserControl, IPrivacyProtectorSettingsContentView
    {
        public PrivacyProtectorSettingsContentView()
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
            (DataContext as PrivacyProtectorSettingsContentViewModel)?.SelectionChangedCommand.Execute(((ListBox)sender).SelectedItem);
        }
    }
}

using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views.Settings
{
    [Export(typeof(IPrivacyProtectorScanSettingsView))]
    public partial class PrivacyProtectorScanSettingsView : UserControl, IPrivacyProtectorScanSettingsView
    {
        public PrivacyProtectorScanSettingsView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get => DataContext as IViewModel;
            set => DataContext = value;
        }

        public override string ToString() => GetType().FullName;
    }
}

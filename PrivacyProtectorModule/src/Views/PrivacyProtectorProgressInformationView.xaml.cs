using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views
{
    [Export(typeof(IPrivacyProtectorProgressInformationView))]
    public partial class PrivacyProtectorProgressInformationView : UserControl, IPrivacyProtectorProgressInformationView
    {
        public PrivacyProtectorProgressInformationView()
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

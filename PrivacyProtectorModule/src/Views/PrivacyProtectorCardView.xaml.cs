using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views
{
    [Export(typeof(IPrivacyProtectorCardView))]
    public partial class PrivacyProtectorCardView : UserControl, IPrivacyProtectorCardView
    {
        public PrivacyProtectorCardView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get => DataContext as IViewModel;
            set => DataContext = value;
        }
    }
}

using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views
{
    [Export(typeof(IPrivacyProtectorProgressCardView))]
    public partial class PrivacyProtectorProgressCardView : UserControl, IPrivacyProtectorProgressCardView
    {
        public PrivacyProtectorProgressCardView()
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

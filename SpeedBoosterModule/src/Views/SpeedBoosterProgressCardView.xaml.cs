using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace SpeedBoosterModule.Views
{
    [Export(typeof(ISpeedBoosterProgressCardView))]
    public partial class SpeedBoosterProgressCardView : UserControl, ISpeedBoosterProgressCardView
    {
        public SpeedBoosterProgressCardView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }
    }
}

using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace SpeedBoosterModule.Views
{
    [Export(typeof(ISpeedBoosterCardView))]
    public partial class SpeedBoosterCardView : UserControl, ISpeedBoosterCardView
    {
        public SpeedBoosterCardView()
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

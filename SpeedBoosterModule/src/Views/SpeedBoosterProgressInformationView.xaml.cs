using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace SpeedBoosterModule.Views
{
    [Export(typeof(ISpeedBoosterProgressInformationView))]
    public partial class SpeedBoosterProgressInformationView : UserControl, ISpeedBoosterProgressInformationView
    {
        public SpeedBoosterProgressInformationView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return DataContext as IViewModel; }
            set { DataContext = value; }
        }

        public override string ToString() => GetType().FullName;
    }
}

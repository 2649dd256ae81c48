using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace SpeedBoosterModule.Views.Settings
{
    [Export(typeof(ISpeedBoosterSettingsContentView))]
    public partial class SpeedBoosterSettingsContentView : UserControl, ISpeedBoosterSettingsContentView
    {
        public SpeedBoosterSettingsContentView()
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

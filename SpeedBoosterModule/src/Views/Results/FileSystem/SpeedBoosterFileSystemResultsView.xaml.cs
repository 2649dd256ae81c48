using System.ComponentModel.Composition;
using System.Windows.Controls;
using Optimizer.Infrastructure.Contracts;

namespace SpeedBoosterModule.Views.Results.FileSystem
{
    [Export(typeof(ISpeedBoosterFileSystemResultsView))]
    public partial class SpeedBoosterFileSystemResultsView : UserControl, ISpeedBoosterFileSystemResultsView
    {
        public SpeedBoosterFileSystemResultsView()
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

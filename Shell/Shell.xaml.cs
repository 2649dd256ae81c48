using System.ComponentModel.Composition;
using System.Windows;
using Optimizer.Infrastructure.Contracts;

namespace Optimizer
{
    /// <summary>
    /// The main window: the root dialog host, the toolbar, content and ad bar regions and the snackbar.
    /// </summary>
    [Export]
    public partial class Shell : Window
    {
        [ImportingConstructor]
        public Shell(IShellViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}

/*
 * MEF-exported splash content control. Its ViewModel is kept in DataContext, so the XAML bindings
 * resolve against it.
 */
using Optimizer.Infrastructure.Contracts;
using StartupModule.ViewModels;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace StartupModule.Views
{
    [Export(typeof (IStartupContentView))]
    public partial class StartupContentView : UserControl, IStartupContentView
    {
        [ImportingConstructor]
        public StartupContentView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            // The cast throws InvalidCastException unless DataContext is null or a
            // StartupContentViewModel.
            get { return (StartupContentViewModel) DataContext; }
            set { DataContext = value; }
        }
    }
}

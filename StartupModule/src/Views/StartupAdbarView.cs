/*
 * MEF-exported user control for the startup ad bar. Its ViewModel lives in DataContext, so the
 * XAML bindings resolve against it.
 */
using Optimizer.Infrastructure.Contracts;
using StartupModule.ViewModels;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace StartupModule.Views
{
    [Export(typeof (IStartupAdbarView))]
    public partial class StartupAdbarView : UserControl, IStartupAdbarView
    {
        [ImportingConstructor]
        public StartupAdbarView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            // The cast throws InvalidCastException unless DataContext is null or a
            // StartupAdbarViewModel.
            get { return (StartupAdbarViewModel) DataContext; }
            set { DataContext = value; }
        }
    }
}

/*
 * Exported to MEF as IContentMainView; ViewModel simply wraps DataContext, and its getter casts to
 * ContentMainViewModel, so reading it throws if another view model type was assigned.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
namespace MainModule.Views
{
    using Optimizer.Infrastructure.Contracts;
    using ViewModels;

    [Export(typeof(IContentMainView))]
    public partial class ContentMainView : UserControl, IContentMainView
    {
        [ImportingConstructor]
        public ContentMainView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (ContentMainViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        public override string ToString() => this.GetType().FullName;
    }
}

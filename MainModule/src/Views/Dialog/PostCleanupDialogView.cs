/*
 * Post-cleanup dialog view exported as IPostCleanupDialogView, which keeps its view model in
 * DataContext; the ViewModel getter casts it to PostCleanupDialogViewModel and throws on a
 * mismatched type.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace MainModule.Views.Dialog
{
    using Optimizer.Infrastructure.Contracts;
    using MainModule.ViewModels.Dialog;

    [Export(typeof(IPostCleanupDialogView))]
    public partial class PostCleanupDialogView : UserControl, IPostCleanupDialogView
    {
        [ImportingConstructor]
        public PostCleanupDialogView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (PostCleanupDialogViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

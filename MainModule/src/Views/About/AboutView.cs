/*
 * About page view exported as IAboutView; ViewModel is backed by DataContext, and the getter casts
 * it to AboutViewModel, so it throws when a different view model is assigned.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace MainModule.Views.About
{
    using Optimizer.Infrastructure.Contracts;
    using MainModule.ViewModels.About;

    [Export(typeof(IAboutView))]
    public partial class AboutView : UserControl, IAboutView
    {
        [ImportingConstructor]
        public AboutView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (AboutViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        public override string ToString() => this.GetType().FullName;
    }
}

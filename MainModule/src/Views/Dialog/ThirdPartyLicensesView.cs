/*
 * Third-party licenses dialog view exported as IThirdPartyLicensesView; ViewModel stores the view
 * model as DataContext and casts it to ThirdPartyLicenseViewModel on read, throwing if the type
 * differs.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace MainModule.Views.Dialog
{
    using Optimizer.Infrastructure.Contracts;
    using MainModule.ViewModels.Dialog;

    [Export(typeof(IThirdPartyLicensesView))]
    public partial class ThirdPartyLicensesView : UserControl, IThirdPartyLicensesView
    {
        [ImportingConstructor]
        public ThirdPartyLicensesView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (ThirdPartyLicenseViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

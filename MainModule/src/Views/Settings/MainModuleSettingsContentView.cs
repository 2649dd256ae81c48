/*
 * Settings content page exported as IMainModuleSettingsContentView; ViewModel lives in DataContext
 * and is cast to MainModuleSettingsContentViewModel on read, and MEF builds the view through its
 * parameterless constructor.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
namespace MainModule.Views.Settings
{
    using Optimizer.Infrastructure.Contracts;
    using ViewModels.Settings;

    [Export(typeof(IMainModuleSettingsContentView))]
    public partial class MainModuleSettingsContentView : UserControl, IMainModuleSettingsContentView
    {
        public MainModuleSettingsContentView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (MainModuleSettingsContentViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        public override string ToString() => this.GetType().FullName;
    }
}

/*
 * Settings toolbar view exported as IMainModuleSettingsToolbarView; the assigned view model
 * becomes its DataContext, and the getter casts it back to MainModuleSettingsToolbarViewModel,
 * throwing on any other type.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
namespace MainModule.Views.Settings
{
    using Optimizer.Infrastructure.Contracts;
    using ViewModels.Settings;

    [Export(typeof(IMainModuleSettingsToolbarView))]
    public partial class MainModuleSettingsToolbarView : UserControl, IMainModuleSettingsToolbarView
    {
        [ImportingConstructor]
        public MainModuleSettingsToolbarView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (MainModuleSettingsToolbarViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }
    }
}

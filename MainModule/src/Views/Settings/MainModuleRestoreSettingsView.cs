/*
 * Restore-settings page exported as IMainModuleRestoreSettingsView, whose ViewModel is stored as
 * its DataContext; reading ViewModel casts to MainModuleRestoreSettingsViewModel and throws if a
 * different type was set.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace MainModule.Views.Settings
{
    using Optimizer.Infrastructure.Contracts;
    using ViewModels.Settings;

    [Export(typeof(IMainModuleRestoreSettingsView))]
    public partial class MainModuleRestoreSettingsView : UserControl, IMainModuleRestoreSettingsView
    {
        [ImportingConstructor]
        public MainModuleRestoreSettingsView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (MainModuleRestoreSettingsViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        public override string ToString() => this.GetType().FullName;
    }
}

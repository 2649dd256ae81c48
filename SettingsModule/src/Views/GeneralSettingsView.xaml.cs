/*
 * Exports the general settings screen through MEF as IGeneralSettingsView and keeps whatever view
 * model it is given in its WPF data context.
 */
using Prism.Events;
using Prism.Regions;
using SettingsModule.ViewModels;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace SettingsModule.Views
{
    [Export(typeof(IGeneralSettingsView))]
    public partial class GeneralSettingsView : UserControl, IGeneralSettingsView
    {
        [ImportingConstructor]
        public GeneralSettingsView()
        {
            InitializeComponent();       
        }

        #region Implementation of IView

        /// <summary>Gets or sets the view model.</summary>
        /// <value>The view model.</value>
        public Optimizer.Infrastructure.Contracts.IViewModel ViewModel
        {
            // Reading needs the data context to be a GeneralSettingsViewModel or null, because the
            // setter accepts any IViewModel and another type makes this cast throw.
            get { return (GeneralSettingsViewModel) DataContext;}
            set { DataContext = value; }
        }

        public override string ToString() => GetType().FullName;
        #endregion
    }
}

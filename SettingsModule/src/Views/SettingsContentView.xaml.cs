/*
 * Hosts the settings content in a WPF list box and keeps its view model as the data context. Every
 * left mouse press on a list item first parks the selection on the separator (the third entry), so that the click
 * that follows always selects the pressed item anew.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using SettingsModule.ViewModels;

namespace SettingsModule.Views
{
    [Export(typeof(ISettingsContentView))]
    public partial class SettingsContentView : UserControl, ISettingsContentView
    {
        #region Implementation of IView

        /// <summary>Gets or sets the view model.</summary>
        /// <value>The view model.</value>
        public Optimizer.Infrastructure.Contracts.IViewModel ViewModel
        {
            // As in the general view, any view model type other than SettingsContentViewModel
            // makes this cast throw.
            get { return (SettingsContentViewModel) DataContext; }
            set { DataContext = value; }
        }
        #endregion
        [ImportingConstructor]
        public SettingsContentView()
        {
            InitializeComponent();         
        }

        private void EventSetter_OnHandler(object sender, MouseButtonEventArgs e)
        {
            // Index 2 is the separator: the press parks the selection there, so the item's own click then selects the
            // pressed item and raises SelectionChanged, even when that item was selected already.
            ListBox.SelectedIndex = 2;
        }

        private void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SettingsContentViewModel)?.SelectionChangedCommand?.Execute(ListBox.SelectedItem);
        }

        public override string ToString() => GetType().FullName;
    }
}

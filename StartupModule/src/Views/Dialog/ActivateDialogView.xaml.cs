/*
 * Licence activation view, created anew for each import. It keeps its view model in DataContext
 * and regroups the key text box on every key press.
 */
using Optimizer.Infrastructure.Contracts;
using StartupModule.ViewModels.Dialog;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace StartupModule.Views.Dialog
{
    [Export(typeof (IActivateDialogView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ActivateDialogView : UserControl, IActivateDialogView
    {
        [ImportingConstructor]
        public ActivateDialogView()
        {
            InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (ActivateDialogViewModel) DataContext; }
            set { DataContext = value; }
        }

        private void LicenseKeyTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Back is let through without regrouping, so that a character or a dash can be deleted.
            if (e.Key == Key.Back)
            {
                return;
            }

            // KeyDown fires before the key's character is inserted, so this regroups the text
            // typed so far.
            var currentLicenseCode = LicenseKeyTextBox.Text;

            if (string.IsNullOrWhiteSpace(currentLicenseCode)) return;

            // Dashes are stripped, then each full five-character run gets one, so "ABCDEABCDEA"
            // becomes "ABCDE-ABCDE-A".
            currentLicenseCode = currentLicenseCode.Replace("-", "");
            var groupCode = System.Text.RegularExpressions.Regex.Replace(currentLicenseCode, ".{5}", "$0-");
            LicenseKeyTextBox.Text = groupCode;
            // Setting Text resets the caret, so it is moved back to the end.
            LicenseKeyTextBox.SelectionStart = LicenseKeyTextBox.Text.Length;
        }

        private void LicenseKeyTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}

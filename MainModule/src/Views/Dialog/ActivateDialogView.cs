/*
 * License-key entry view exported as IActivateDialogView that regroups typed text into
 * five-character blocks; ViewModel wraps DataContext as ActivateDialogViewModel.
 */
using System;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
namespace MainModule.Views.Dialog
{
    using Optimizer.Infrastructure.Contracts;
    using MainModule.ViewModels.Dialog;

    [Export(typeof(IActivateDialogView))]
    public partial class ActivateDialogView : UserControl, IActivateDialogView
    {
        [ImportingConstructor]
        public ActivateDialogView()
        {
            this.InitializeComponent();
        }

        public IViewModel ViewModel
        {
            get { return (ActivateDialogViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// KeyDown fires before the pressed key's character reaches Text, so the text typed so far
        /// is regrouped. For example, with "ABCDE" typed and F pressed, dashes are stripped, ".{5}"
        /// appends a dash after the full block to give "ABCDE-", and F then lands after it.
        /// Backspace is skipped so that a dash can be deleted.
        /// </summary>
        private void LicenseKeyTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            var text = this.LicenseKeyTextBox.Text;

            if (!string.IsNullOrEmpty(text) && e.Key != Key.Back)
            {
                text = text.Replace("-", "");
                string formatted = Regex.Replace(text, ".{5}", "$0-");

                this.LicenseKeyTextBox.Text = formatted;
                this.LicenseKeyTextBox.SelectionStart = this.LicenseKeyTextBox.Text.Length;
            }
        }
    }
}

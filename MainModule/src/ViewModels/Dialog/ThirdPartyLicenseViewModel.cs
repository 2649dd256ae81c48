/*
 * Loads the third-party license text embedded in the assembly as a manifest resource and exposes
 * it through the bindable Text property. The constructor reads the whole resource once; any
 * exception during that read leaves a generic error message as the text instead.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using MainModule.Views.Dialog;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

namespace MainModule.ViewModels.Dialog
{
    [Export(typeof(IThirdPartyLicenseViewModel))]
    public class ThirdPartyLicenseViewModel : ViewModelBase, IThirdPartyLicenseViewModel
    {
        private string text;

        public string Text
        {
            get { return text; }
            set
            {
                if (string.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        [ImportingConstructor]
        public ThirdPartyLicenseViewModel(IThirdPartyLicensesView view, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            try
            {
                // If no resource matches this exact name, the stream is null and the StreamReader
                // constructor throws, which the catch below turns into the error message.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MainModule.Resources.licenses.txt"))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        Text = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                Text = "An unexpected error has occurred.";
            }
        }
    }
}

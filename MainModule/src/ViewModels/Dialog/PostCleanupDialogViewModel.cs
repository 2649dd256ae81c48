/*
 * Backs the dialog shown after a cleanup, exposing text, visibility and height values that the
 * view picks up through property-change notifications. The constructor always builds the no-reboot
 * layout and picks its variant from whether the scheduled task is enabled: with it, a finished
 * message and no Cancel button; without it, the bold description variant. Calling
 * SetRebootRequired afterwards switches the same instance to the reboot layout, overwriting what
 * the constructor chose.
 */
using System;
using System.ComponentModel.Composition;
using MainModule.Views.Dialog;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

namespace MainModule.ViewModels.Dialog
{
    [Export(typeof(IPostCleanupDialogViewModel))]
    public class PostCleanupDialogViewModel : ViewModelBase, IPostCleanupDialogViewModel
    {
        private readonly IScannerService scannerService;

        /// <summary>
        /// Backing fields for the bindable properties below; each setter returns early when the
        /// value is unchanged, so repeated sets raise no extra PropertyChanged.
        /// </summary>
        private string description;
        private bool descriptionWithBoldVisible;
        private bool rebootRequired;
        private bool scheduledTaskEnabled;
        private string okButtonText;
        private string cancelButtonText;
        private bool cancelButtonVisible;
        private int viewHeight;

        public string Description
        {
            get { return description; }
            set
            {
                // Ordinal comparison, so strings differing only in case still count as a change,
                // while null against null counts as equal and raises nothing.
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool DescriptionWithBoldVisible
        {
            get { return descriptionWithBoldVisible; }
            set
            {
                if (descriptionWithBoldVisible == value)
                {
                    return;
                }
                descriptionWithBoldVisible = value;
                OnPropertyChanged(nameof(DescriptionWithBoldVisible));
            }
        }

        public bool RebootRequired
        {
            get { return rebootRequired; }
            set
            {
                if (rebootRequired == value)
                {
                    return;
                }
                rebootRequired = value;
                OnPropertyChanged(nameof(RebootRequired));
            }
        }

        public bool ScheduledTaskEnabled
        {
            get { return scheduledTaskEnabled; }
            set
            {
                if (scheduledTaskEnabled == value)
                {
                    return;
                }
                scheduledTaskEnabled = value;
                OnPropertyChanged(nameof(ScheduledTaskEnabled));
            }
        }

        public string OkButtonText
        {
            get { return okButtonText; }
            set
            {
                if (string.Equals(okButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }
                okButtonText = value;
                OnPropertyChanged(nameof(OkButtonText));
            }
        }

        public string CancelButtonText
        {
            get { return cancelButtonText; }
            set
            {
                if (string.Equals(cancelButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }
                cancelButtonText = value;
                OnPropertyChanged(nameof(CancelButtonText));
            }
        }

        public bool CancelButtonVisible
        {
            get { return cancelButtonVisible; }
            set
            {
                if (cancelButtonVisible == value)
                {
                    return;
                }
                cancelButtonVisible = value;
                OnPropertyChanged(nameof(CancelButtonVisible));
            }
        }

        public int ViewHeight
        {
            get { return viewHeight; }
            set
            {
                if (viewHeight == value)
                {
                    return;
                }
                viewHeight = value;
                OnPropertyChanged(nameof(ViewHeight));
            }
        }

        [ImportingConstructor]
        public PostCleanupDialogViewModel(IPostCleanupDialogView view, IScannerService scannerService, IOperatingEnvironmentService operatingEnvironmentService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.scannerService = scannerService;
            // Goes through the setter, but the field already defaults to false, so no notification
            // is raised here.
            RebootRequired = false;
            ScheduledTaskEnabled = operatingEnvironmentService.IsScheduledTaskEnabled();

            // RebootRequired was just set to false, so this yields 135 and the next line "Ok"; the
            // same ternaries run again in SetRebootRequired, where they yield 200 and "Restart
            // PC".
            ViewHeight = RebootRequired ? 200 : 135;
            OkButtonText = RebootRequired ? "Restart PC" : "Ok";
            CancelButtonText = "Cancel";
            CancelButtonVisible = true;

            // Must follow the ScheduledTaskEnabled assignment, since the branch taken depends on
            // it; RebootRequired is false at this point, so the early return inside is not taken
            // from here.
            SetDescriptionText();
        }

        /// <summary>
        /// Switches to the reboot layout. The description and its bold variant are cleared so
        /// nothing from the constructor's choice remains. Cancel is made visible again in case
        /// SetDescriptionText hid it. The ternaries now give a height of 200 and a "Restart PC"
        /// button, with Cancel relabelled "Restart Later".
        /// </summary>
        public void SetRebootRequired()
        {
            RebootRequired = true;
            DescriptionWithBoldVisible = false;
            Description = string.Empty;
            CancelButtonVisible = true;

            ViewHeight = RebootRequired ? 200 : 135;
            OkButtonText = RebootRequired ? "Restart PC" : "Ok";
            CancelButtonText = "Restart Later";
        }

        /// <summary>
        /// Chooses the no-reboot message. With the scheduled task enabled, a plain sentence is
        /// shown and Cancel is hidden; otherwise only the bold variant is switched on and
        /// Description keeps its unset null value.
        /// </summary>
        private void SetDescriptionText()
        {
            if (RebootRequired)
            {
                return;
            }

            if (ScheduledTaskEnabled)
            {
                Description = "SeltaTra has finished cleaning your computer.";
                CancelButtonVisible = false;
            }
            else
            {
                DescriptionWithBoldVisible = true;
            }
        }
    }
}

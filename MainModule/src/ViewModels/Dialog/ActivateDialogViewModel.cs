/*
 * Runs the product-activation dialog: the view binds to the status flags, title, phone number and
 * four commands, and the commands move the dialog between its states. Activate puts the dialog in
 * its busy state and rejects a blank key. It then calls the licensing service on a worker thread
 * and ends in one of three states: generic failure, limit reached or success. On success it queues
 * a snackbar message and publishes events that announce the activation change and ask for the
 * dialog to close. TryAgain restores the starting state so that another key can be entered.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using MainModule.Views.Dialog;
using Optimizer.Infrastructure;
using Prism.Commands;
using Prism.Events;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

namespace MainModule.ViewModels.Dialog
{
    /// <summary>
    /// Exported under IActivateDialogViewModel, so MEF composition supplies it wherever that
    /// contract is imported.
    /// </summary>
    [Export(typeof(IActivateDialogViewModel))]
    public class ActivateDialogViewModel : ViewModelBase, IActivateDialogViewModel
    {
        private readonly IMainSnackbarMessageQueue mainSnackbarMessageQueue;
        private readonly IBrandingSupportService brandingSupportService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILicensingService licensingService;
        /// <summary>
        /// Backing fields for the bound properties; each setter below stores a value and raises a
        /// change notification only when the value differs from the stored one.
        /// </summary>
        private string title;
        private string productKey;
        private bool activationFailed;
        private bool notActivated;
        private bool activationLimitReached;
        private bool activating;
        private bool activationButtonVisible;
        private string phoneNumber;
        private DelegateCommand openPurchasePageCommand;
        private DelegateCommand openContactUsPageCommand;
        private DelegateCommand activateCommand;
        private DelegateCommand tryAgainCommand;

        public string Title
        {
            get { return title; }
            set
            {
                // Ordinal comparison means a change in letter case alone counts as a new value and
                // raises a notification.
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string ProductKey
        {
            get { return productKey; }
            set
            {
                if (string.Equals(productKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                productKey = value;
                OnPropertyChanged(nameof(ProductKey));
            }
        }

        public bool ActivationFailed
        {
            get { return activationFailed; }
            set
            {
                if (activationFailed == value)
                {
                    return;
                }
                activationFailed = value;
                OnPropertyChanged(nameof(ActivationFailed));
            }
        }

        public bool NotActivated
        {
            get { return notActivated; }
            set
            {
                if (notActivated == value)
                {
                    return;
                }
                notActivated = value;
                OnPropertyChanged(nameof(NotActivated));
            }
        }

        public bool ActivationLimitReached
        {
            get { return activationLimitReached; }
            set
            {
                if (activationLimitReached == value)
                {
                    return;
                }
                activationLimitReached = value;
                OnPropertyChanged(nameof(ActivationLimitReached));
            }
        }

        public bool Activating
        {
            get { return activating; }
            set
            {
                if (activating == value)
                {
                    return;
                }
                activating = value;
                OnPropertyChanged(nameof(Activating));
            }
        }

        public bool ActivationButtonVisible
        {
            get { return activationButtonVisible; }
            set
            {
                if (activationButtonVisible == value)
                {
                    return;
                }
                activationButtonVisible = value;
                OnPropertyChanged(nameof(ActivationButtonVisible));
            }
        }

        public string PhoneNumber
        {
            get { return phoneNumber; }
            set
            {
                if (string.Equals(phoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        public DelegateCommand OpenPurchasePageCommand
        {
            get { return openPurchasePageCommand; }
            set
            {
                // Static object.Equals handles null on either side, so the first assignment over a
                // null field raises a notification.
                if (Equals(openPurchasePageCommand, value))
                {
                    return;
                }
                openPurchasePageCommand = value;
                OnPropertyChanged(nameof(OpenPurchasePageCommand));
            }
        }

        public DelegateCommand OpenContactUsPageCommand
        {
            get { return openContactUsPageCommand; }
            set
            {
                if (Equals(openContactUsPageCommand, value))
                {
                    return;
                }
                openContactUsPageCommand = value;
                OnPropertyChanged(nameof(OpenContactUsPageCommand));
            }
        }

        public DelegateCommand ActivateCommand
        {
            get { return activateCommand; }
            set
            {
                if (Equals(activateCommand, value))
                {
                    return;
                }
                activateCommand = value;
                OnPropertyChanged(nameof(ActivateCommand));
            }
        }

        public DelegateCommand TryAgainCommand
        {
            get { return tryAgainCommand; }
            set
            {
                if (Equals(tryAgainCommand, value))
                {
                    return;
                }
                tryAgainCommand = value;
                OnPropertyChanged(nameof(TryAgainCommand));
            }
        }

        /// <summary>
        /// The view, logging and API services go to the base class; the apiService used for
        /// telemetry below is inherited from there.
        /// </summary>
        [ImportingConstructor]
        public ActivateDialogViewModel(IActivateDialogView view, IMainSnackbarMessageQueue mainSnackbarMessageQueue, IBrandingSupportService brandingSupportService, IEventAggregator eventAggregator, ILicensingService licensingService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.mainSnackbarMessageQueue = mainSnackbarMessageQueue;
            this.brandingSupportService = brandingSupportService;
            this.eventAggregator = eventAggregator;
            this.licensingService = licensingService;
            // Starting state: entry form shown, no failure, not busy. TryAgain later restores the
            // same flags and title.
            NotActivated = true;
            ActivationFailed = false;
            Activating = false;
            ActivationLimitReached = false;
            ActivationButtonVisible = true;
            Title = "Enter Activation Code";
            // The support number shown by the view is fixed here and is not taken from the
            // branding service.
            PhoneNumber = "800-555-0100";
            // Commands are created once here and none has a can-execute check, so the command
            // objects themselves never disable their buttons.
            ActivateCommand = new DelegateCommand(Activate);
            OpenPurchasePageCommand = new DelegateCommand(OpenPurchasePage);
            OpenContactUsPageCommand = new DelegateCommand(OpenContactUsPage);
            TryAgainCommand = new DelegateCommand(TryAgain);
        }

        private void TryAgain()
        {
            // Records a telemetry event named TryAgain, using the same numeric arguments as
            // Activate. It then resets every flag a failure path sets, along with the title.
            apiService.EnqueueTelementryEvent(DateTime.UtcNow, 2u, 256u, "TryAgain", EventDataFlags.None);
            NotActivated = true;
            ActivationFailed = false;
            ActivationLimitReached = false;
            ActivationButtonVisible = true;
            Title = "Enter Activation Code";
        }

        private void OpenContactUsPage()
        {
            // Hands the contact page address to Process.Start, which launches it as a shell
            // target.
            Process.Start("https://www.support.example/contact-us.html");
        }

        private void OpenPurchasePage()
        {
            // The purchase address comes from the branding service, so it follows whatever URL
            // that service reports.
            Process.Start(brandingSupportService.PurchaseUrl);
        }

        /// <summary>
        /// Declared async void so it can serve as the DelegateCommand action while awaiting the
        /// licensing call.
        /// </summary>
        private async void Activate()
        {
            apiService.EnqueueTelementryEvent(DateTime.UtcNow, 2u, 256u, "Activate", EventDataFlags.None);
            // Switches the view to its busy state first, on the UI thread through the dispatcher,
            // before any validation runs.
            Application.Current.Dispatcher.Invoke(() =>
            {
                NotActivated = false;
                Activating = true;
                ActivationButtonVisible = false;
            });

            // A null, empty or whitespace-only key never reaches the licensing service. It goes
            // straight to the failure state and the field is cleared.
            if (!IsValidActivationKey(ProductKey))
            {
                SetActivationFailed();
                ProductKey = string.Empty;
                return;
            }

            // Initialised because the lambda captures it and writes it through the out argument.
            // It is read only after the await, once the Task.Run work has finished.
            var hasKeyAlreadyBeenUsed = false;
            // Runs the licensing call on a thread-pool thread so the dialog stays responsive;
            // ProductKey is read on that thread.
            var activationSucceeded = await Task.Run(() => licensingService.Activate(ProductKey, out hasKeyAlreadyBeenUsed));
            // The key is cleared whatever the outcome, so a later attempt starts from an empty
            // field.
            ProductKey = string.Empty;

            // Failure splits two ways. An already-used key gives the limit-reached state and
            // leaves Title unchanged. Any other failure goes through SetActivationFailed, which
            // also changes the title.
            if (!activationSucceeded)
            {
                if (hasKeyAlreadyBeenUsed)
                {
                    // ActivationButtonVisible stays false from the start of Activate, so only
                    // TryAgain brings the entry button back.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Activating = false;
                        ActivationFailed = true;
                        ActivationLimitReached = true;
                        NotActivated = false;
                    });
                    return;
                }
                SetActivationFailed();
                return;
            }

            // Success clears the busy and failure flags. NotActivated and ActivationButtonVisible
            // stay false from the start of the method.
            Activating = false;
            ActivationFailed = false;
            // The snackbar action is empty, so pressing OK only dismisses the message.
            mainSnackbarMessageQueue.MessageQueue.Enqueue("Activation Successful", "OK", () => { });
            // ActivationChangedEvent is published before CloseActivationDialogEvent, so the
            // activation-change notice goes out before the close request.
            eventAggregator.GetEvent<ActivationChangedEvent>().Publish();
            eventAggregator.GetEvent<CloseActivationDialogEvent>().Publish();
        }

        /// <summary>
        /// Only checks for content; any non-blank string, whatever its length or format, is passed
        /// on to the licensing service.
        /// </summary>
        private bool IsValidActivationKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared by the blank-key path and the plain-failure path, and marshalled to the UI thread
        /// like the other state changes. It leaves NotActivated false and ActivationLimitReached as
        /// it was, so the view stays in the failure state until TryAgain runs.
        /// </summary>
        private void SetActivationFailed()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ActivationFailed = true;
                Title = "Activation Failed";
                Activating = false;
                ActivationButtonVisible = false;
            });
        }
    }
}

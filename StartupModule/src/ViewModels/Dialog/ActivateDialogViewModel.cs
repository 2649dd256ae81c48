/*
 * Backs the product activation dialog: it holds the entered key, a title and a set of boolean
 * flags that the view binds to, and it exposes commands for activating, retrying, and opening the
 * purchase and contact pages. Activate moves the flags from the entry state to an in-progress
 * state and checks that the key is not blank. It then calls the licensing service on the thread
 * pool and ends in one of three outcomes: failure, limit reached, or success. On success it queues
 * a snackbar message and publishes events through the event aggregator. TryAgain puts the flags
 * back into the entry state so a new attempt can start.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using StartupModule.Views.Dialog;

namespace StartupModule.ViewModels.Dialog
{
    /// <summary>
    /// Adds the entered product key on top of IViewModel; the class below is exported under this
    /// interface.
    /// </summary>
    public interface IActivateDialogViewModel : IViewModel
    {
        string ProductKey { get; set; }
    }

    /// <summary>
    /// MEF exports this class under IActivateDialogViewModel, so importers ask for the interface
    /// rather than the concrete type.
    /// </summary>
    [Export(typeof(IActivateDialogViewModel))]
    public class ActivateDialogViewModel : ViewModelBase, IActivateDialogViewModel
    {
        /// <summary>
        /// Services handed in by the constructor: the licensing service performs the activation,
        /// and the others carry the result message, the purchase link and the activation events.
        /// </summary>
        private readonly IMainSnackbarMessageQueue mainSnackbarMessageQueue;
        private readonly IBrandingSupportService brandingSupportService;
        private readonly IEventAggregator eventAggregator;
        private readonly ILicensingService licensingService;

        /// <summary>
        ///     The dialogs title.
        /// </summary>
        private string title;

        /// <summary>
        ///     The users entered product key.
        /// </summary>
        private string productKey;

        /// <summary>
        ///     Shows if activation failed.
        /// </summary>
        private bool activationFailed;

        /// <summary>
        ///     Whether the user hasn't made an activation attempt yet.
        /// </summary>
        private bool notActivated;

        /// <summary>
        ///     Whether the dialog can't be activated cause the limit has been reached
        /// </summary>
        private bool activationLimitReached;

        /// <summary>
        ///     Whether the program is currently in the works of activating the program.
        /// </summary>
        private bool activating;

        /// <summary>
        ///     Whether the activate button is visible.
        /// </summary>
        private bool activationButtonVisible;

        /// <summary>
        ///     Phone number for the Pc Cleaner support.
        /// </summary>
        private string phoneNumber;

        public string Title
        {
            get => this.title;
            set
            {
                // Ordinal comparison skips the change notification when the same text is assigned
                // again; the other setters follow the same pattern, using == for booleans and
                // object.Equals for commands.
                if (string.Equals(this.title, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.title = value;
                this.OnPropertyChanged("Title");
            }
        }

        public string ProductKey
        {
            get => this.productKey;
            set
            {
                if (string.Equals(this.productKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.productKey = value;
                this.OnPropertyChanged("ProductKey");
            }
        }

        public bool ActivationFailed
        {
            get => this.activationFailed;
            set
            {
                if (this.activationFailed == value)
                {
                    return;
                }

                this.activationFailed = value;
                this.OnPropertyChanged("ActivationFailed");
            }
        }

        public bool NotActivated
        {
            get => this.notActivated;
            set
            {
                if (this.notActivated == value)
                {
                    return;
                }

                this.notActivated = value;
                this.OnPropertyChanged("NotActivated");
            }
        }

        public bool ActivationLimitReached
        {
            get => this.activationLimitReached;
            set
            {
                if (this.activationLimitReached == value)
                {
                    return;
                }

                this.activationLimitReached = value;
                this.OnPropertyChanged("ActivationLimitReached");
            }
        }

        public bool Activating
        {
            get => this.activating;
            set
            {
                if (this.activating == value)
                {
                    return;
                }

                this.activating = value;
                this.OnPropertyChanged("Activating");
            }
        }

        public bool ActivationButtonVisible
        {
            get => this.activationButtonVisible;
            set
            {
                if (this.activationButtonVisible == value)
                {
                    return;
                }

                this.activationButtonVisible = value;
                this.OnPropertyChanged("ActivationButtonVisible");
            }
        }

        public string PhoneNumber
        {
            get => this.phoneNumber;
            set
            {
                if (string.Equals(this.phoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.phoneNumber = value;
                this.OnPropertyChanged("PhoneNumber");
            }
        }

        /// <summary>
        ///     Opens the page for purchasing a new product key.
        /// </summary>
        private DelegateCommand openPurchasePageCommand;

        /// <summary>
        ///     Opens the page for contacting us.
        /// </summary>
        private DelegateCommand openContactUsPageCommand;

        public DelegateCommand OpenPurchasePageCommand
        {
            get => this.openPurchasePageCommand;
            set
            {
                if (object.Equals(this.openPurchasePageCommand, value))
                {
                    return;
                }

                this.openPurchasePageCommand = value;
                this.OnPropertyChanged("OpenPurchasePageCommand");
            }
        }

        public DelegateCommand OpenContactUsPageCommand
        {
            get => this.openContactUsPageCommand;
            set
            {
                if (object.Equals(this.openContactUsPageCommand, value))
                {
                    return;
                }

                this.openContactUsPageCommand = value;
                this.OnPropertyChanged("OpenContactUsPageCommand");
            }
        }

        /// <summary>
        ///     Activates the program.
        /// </summary>
        private DelegateCommand activateCommand;

        public DelegateCommand ActivateCommand
        {
            get => this.activateCommand;
            set
            {
                if (object.Equals(this.activateCommand, value))
                {
                    return;
                }

                this.activateCommand = value;
                this.OnPropertyChanged("ActivateCommand");
            }
        }

        /// <summary>
        ///     Try again button
        /// </summary>
        private DelegateCommand tryAgainCommand;

        public DelegateCommand TryAgainCommand
        {
            get => this.tryAgainCommand;
            set
            {
                if (object.Equals(this.tryAgainCommand, value))
                {
                    return;
                }

                this.tryAgainCommand = value;
                this.OnPropertyChanged("TryAgainCommand");
            }
        }

        /// <summary>
        /// MEF builds the view model through this constructor and passes the view, logging and API
        /// services on to the base class.
        /// </summary>
        [ImportingConstructor]
        public ActivateDialogViewModel(IActivateDialogView view, IMainSnackbarMessageQueue mainSnackbarMessageQueue, IBrandingSupportService brandingSupportService, IEventAggregator eventAggregator, ILicensingService licensingService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.mainSnackbarMessageQueue = mainSnackbarMessageQueue;
            this.brandingSupportService = brandingSupportService;
            this.eventAggregator = eventAggregator;
            this.licensingService = licensingService;
            // These starting values describe the entry state: input shown, activate button
            // visible, no failure and nothing in progress; TryAgain later restores the same
            // values.
            this.NotActivated = true;
            this.ActivationFailed = false;
            this.Activating = false;
            this.ActivationLimitReached = false;
            this.ActivationButtonVisible = true;
            this.Title = "Enter Activation Code";
            this.PhoneNumber = "(555) 010-0199";
            // Each command wraps a private method with no can-execute delegate, so the commands
            // stay executable whatever the flags say.
            this.ActivateCommand = new DelegateCommand(this.Activate);
            this.OpenPurchasePageCommand = new DelegateCommand(this.OpenPurchasePage);
            this.OpenContactUsPageCommand = new DelegateCommand(this.OpenContactUsPage);
            this.TryAgainCommand = new DelegateCommand(this.TryAgain);
        }

        private void TryAgain()
        {
            // Queues a telemetry event named after the action before the flags are reset.
            apiService.EnqueueTelementryEvent(DateTime.UtcNow, 2, 2 << 7, "TryAgain", 0);
            // Activating is not touched here because every failure path has already set it to
            // false before the view can offer a retry.
            this.NotActivated = true;
            this.ActivationFailed = false;
            this.ActivationLimitReached = false;
            this.ActivationButtonVisible = true;
            this.Title = "Enter Activation Code";
        }

        private void OpenContactUsPage()
        {
            // Opens the fixed contact address through Process.Start, which hands it to the
            // system's default handler.
            Process.Start("https://www.support-site.example/contact-us.html");
        }

        private void OpenPurchasePage()
        {
            // The purchase address comes from the branding service instead of being fixed in this
            // class.
            Process.Start(this.brandingSupportService.PurchaseUrl);
        }

        /// <summary>
        /// Drives one activation attempt; the command does not wait for it, and the licensing call
        /// runs on the thread pool so the UI thread is not blocked.
        /// </summary>
        private async void Activate()
        {
            apiService.EnqueueTelementryEvent(DateTime.UtcNow, 2, 2 << 7, "Activate", 0);
            // The in-progress flags are set through the dispatcher before the key is checked, so
            // the view leaves the entry state at once.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.NotActivated = false;
                this.Activating = true;
                this.ActivationButtonVisible = false;
            });
            // A null, empty or whitespace key such as "   " fails here without reaching the
            // licensing service, and the field is cleared.
            if (!this.IsValidActivationKey(this.ProductKey))
            {
                this.SetActivationFailed();
                this.ProductKey = string.Empty;
                return;
            }

            // The out value cannot pass through the lambda's return value, so it is captured in
            // this local; it is written inside Task.Run and read only after the await, once the
            // call has finished.
            var hasKeyAlreadyBeenUsed = false;
            var activationResult = await
                Task.Run(() => this.licensingService.Activate(this.ProductKey, out hasKeyAlreadyBeenUsed));
            // The key is cleared whatever the outcome, so a retry starts from an empty field.
            this.ProductKey = string.Empty;

            if (!activationResult)
            {
                // A false result with the key unused is a plain failure; a false result with the
                // key already used takes the limit-reached branch.
                if (!hasKeyAlreadyBeenUsed)
                {
                    this.SetActivationFailed();
                }
                else
                {
                    // This branch keeps the current title, and the activate button stays hidden
                    // from the start of the attempt, while ActivationLimitReached gives the view a
                    // separate state to show.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.Activating = false;
                        this.ActivationFailed = true;
                        this.ActivationLimitReached = true;
                        this.NotActivated = false;
                    });
                }

                return;
            }

            // On the success path, clearing these flags ends the in-progress state, and
            // NotActivated stays false from the start of the attempt.
            this.Activating = false;
            this.ActivationFailed = false;

            this.mainSnackbarMessageQueue.MessageQueue.Enqueue("Activation Successful", "OK", () => { });
            // ActivationChangedEvent is published before CloseActivationDialogEvent, so
            // subscribers learn of the new activation state before the close request.
            this.eventAggregator.GetEvent<ActivationChangedEvent>().Publish();
            this.eventAggregator.GetEvent<CloseActivationDialogEvent>().Publish();
        }

        /// <summary>
        /// The only local rule is that the key is not null, empty or whitespace; anything else is
        /// passed to the licensing service.
        /// </summary>
        private bool IsValidActivationKey(string key)
        {
            return !string.IsNullOrWhiteSpace(key);
        }

        private void SetActivationFailed()
        {
            // Marshalled to the UI thread because Activate calls it both before and after the
            // await; it sets the failed title and keeps the activate button hidden until TryAgain
            // shows it again.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.ActivationFailed = true;
                this.Title = "Activation Failed";
                this.Activating = false;
                this.ActivationButtonVisible = false;
            });
        }
    }
}

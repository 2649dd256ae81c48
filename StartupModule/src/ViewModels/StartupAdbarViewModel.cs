/*
 * Backs the startup ad bar, exposing whether the app is licensed and a short license message for
 * binding. Both values are computed from the licensing service once in the constructor, then again
 * each time ActivationChangedEvent is published. A full license shows its expiry date, an
 * evaluation license shows a trial label, and an unlicensed state shows an empty message. The
 * property setters raise change notification only when the stored value actually changes.
 */
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using StartupModule.Views;
using System;
using System.ComponentModel.Composition;

namespace StartupModule.ViewModels
{
    [Export(typeof(IStartupAdbarViewModel))]
    public class StartupAdbarViewModel : ViewModelBase, IStartupAdbarViewModel
    {
        private readonly ILicensingService licensingService;
        private bool isActivated;
        private bool isBrandedBuild;
        private string activationMessage;

        #region Constructors

        [ImportingConstructor]
        public StartupAdbarViewModel(IStartupAdbarView view, IEventAggregator eventAggregator, ILicensingService licensingService, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.licensingService = licensingService;
            // Set to true here, and nothing in this class changes it afterwards.
            this.IsBrandedBuild = true;

            this.IsActivated = licensingService.IsLicensed;
            // Empty by default, so an unlicensed start shows no text; it is only replaced when the
            // license check below succeeds.
            this.ActivationMessage = string.Empty;

            if (this.IsActivated)
            {
                if (!licensingService.IsEvaluation)
                {
                    // ToShortDateString uses the current culture's short date pattern, so the
                    // shown date format depends on the user's locale.
                    ActivationMessage = string.Format("License Active Until: {0}", licensingService.Expiry.ToShortDateString());
                }
                else
                {
                    ActivationMessage = "Trial License";
                }
            }

            // The event carries no payload, so the handler rereads the licensing service to learn
            // the new state.
            eventAggregator.GetEvent<ActivationChangedEvent>().Subscribe(ActivationChanged);
        }

        #endregion

        #region Properties
        public bool IsActivated
        {
            get { return this.isActivated; }
            set
            {
                if (this.isActivated == value)
                {
                    return;
                }
                this.isActivated = value;
                this.OnPropertyChanged("IsActivated");
            }
        }

        public bool IsBrandedBuild
        {
            get { return this.isBrandedBuild; }
            set
            {
                if (this.isBrandedBuild == value)
                {
                    return;
                }

                this.isBrandedBuild = value;
                this.OnPropertyChanged("IsBrandedBuild");
            }
        }

        public string ActivationMessage
        {
            get { return this.activationMessage; }
            set
            {
                // Ordinal comparison: null equals null, but null and an empty string count as
                // different and do raise a notification.
                if (String.Equals(this.activationMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.activationMessage = value;
                this.OnPropertyChanged("ActivationMessage");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Unlike the constructor, this clears the message when the license is no longer valid, so
        /// an old expiry date does not stay on screen.
        /// </summary>
        private void ActivationChanged()
        {
            this.IsActivated = licensingService.IsLicensed;

            if (IsActivated)
            {
                if (!licensingService.IsEvaluation)
                {
                    this.ActivationMessage = string.Format("License Active Until: {0}", licensingService.Expiry.ToShortDateString());
                }
                else
                {
                    ActivationMessage = "Trial License";
                }
            }
            else
            {
                this.ActivationMessage = string.Empty;

            }
        }
        #endregion
    }
}

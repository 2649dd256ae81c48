/*
 * Backs the dialog that StartScans shows in the root dialog host before closing browsers. The
 * constructor sets the pre-scan state and then subscribes to StartNewScanEvent, so BeforeScan and
 * the cancel text are restored for every repeat scan. DialogCloseCommand only clears IsDialogOpen.
 */
using System;
using System.ComponentModel.Composition;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Infrastructure.Contracts;
using Prism.Commands;
using Prism.Events;
using ScanProgressModule.Views.Dialog;

namespace ScanProgressModule.ViewModels.Dialog
{
    [Export(typeof(IScanProgressDialogViewModel))]
    public class ScanProgressDialogViewModel : ViewModelBase, IScanProgressDialogViewModel

    {
        #region Properties
        /// <summary>
        /// Like every property here, it raises a change notification only when the value actually
        /// changes.
        /// </summary>
        private bool isDialogOpen;
        public bool IsDialogOpen
        {
            get { return isDialogOpen; }
            set
            {
                if (isDialogOpen == value) { return; }
                isDialogOpen = value;
                OnPropertyChanged();
            }
        }

        private bool beforeScan;
        public bool BeforeScan
        {
            get { return beforeScan; }
            set
            {
                if (beforeScan == value) { return; }
                beforeScan = value;
                OnPropertyChanged();
            }
        }
        private DelegateCommand dialogCloseCommand;

        public DelegateCommand DialogCloseCommand
        {
            get { return dialogCloseCommand; }
            set {
                if (Equals(dialogCloseCommand, value)) { return; }
                dialogCloseCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Mefh
        [ImportingConstructor]
        public ScanProgressDialogViewModel(IScanProgressDialogView view, ILoggingService loggingService, IEventAggregator eventAggregator, IApiService apiService) : base(view, loggingService, apiService)
        {
            DialogCloseCommand = new DelegateCommand(DialogClose);
            // Called directly once, because the subscription on the next line covers only scans
            // started after construction.
            StartScan(true);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartScan);
        }

        #endregion

        #region Methods
        /// <summary>
        /// The bool payload is ignored; in this class BeforeScan is only ever set to true.
        /// </summary>
        private void StartScan(bool obj)
        {
            BeforeScan = true;
            CancelButtonText = "Skip Adware/Browser Scans";
        }

        /// <summary>
        /// Clears IsDialogOpen and nothing else; BeforeScan and the button text wait for the next
        /// StartNewScanEvent.
        /// </summary>
        private void DialogClose()
        {
            IsDialogOpen = false;
        }
        #endregion

        #region Binding
        private string description;

        public string Description
        {
            get { return description; }
            set
            {
                // The comparison is ordinal, so a value that differs only in case still counts as
                // a change.
                if (string.Equals(description, value, StringComparison.Ordinal)) { return; }
                description = value;
                OnPropertyChanged();
            }
        }

        private string cancelButtonText;
        public string CancelButtonText
        {
            get { return cancelButtonText; }
            set
            {
                if (string.Equals(cancelButtonText, value, StringComparison.Ordinal)) { return; }
                cancelButtonText = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}

/*
 * Builds a checklist of the scanner's registry results that belong to Google Chrome and lets the
 * user select or clear them all at once or go back. The constructor takes a one-time snapshot of
 * the scanner's result list, so results added to the scanner later do not show up here. The two
 * commands work on that snapshot and on the region manager's navigation journal.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models;
using Prism.Commands;
using Prism.Regions;
using ToolbarScannerModule.Views.Results.Registry;

namespace ToolbarScannerModule.ViewModels.Results.Registry
{
    [Export(typeof(IChromeRegistryResultsViewModel))]
    public class ChromeRegistryResultsViewModel : Optimizer.Infrastructure.ViewModelBase,
        IChromeRegistryResultsViewModel
    {
        #region Fields

        private readonly IRegionManager regionManager;
        private bool allChecked;
        private string title;
        private List<ToolbarScannerRegistryScanResult> scanResults;
        private DelegateCommand goBackCommand;
        private DelegateCommand checkAllCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Stores the desired state for the select-all action. Setting it changes no items; only
        /// CheckAll pushes the value onto the results.
        /// </summary>
        public bool AllChecked
        {
            get => allChecked;
            set
            {
                if (allChecked == value) return;
                allChecked = value;
                OnPropertyChanged(nameof(AllChecked));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison means a title differing only in case still counts as a change
                // and raises a notification.
                if (string.Equals(title, value, System.StringComparison.Ordinal)) return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<ToolbarScannerRegistryScanResult> ScanResults
        {
            get => scanResults;
            set
            {
                // List equality is by reference, so assigning a new list with the same items still
                // raises a notification.
                if (Equals(scanResults, value)) return;
                scanResults = value;
                OnPropertyChanged(nameof(ScanResults));
            }
        }

        public DelegateCommand GoBackCommand
        {
            get => goBackCommand;
            set
            {
                if (Equals(goBackCommand, value)) return;
                goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }

        public DelegateCommand CheckAllCommand
        {
            get => checkAllCommand;
            set
            {
                if (Equals(checkAllCommand, value)) return;
                checkAllCommand = value;
                OnPropertyChanged(nameof(CheckAllCommand));
            }
        }
        #endregion

        #region Constructors

        [ImportingConstructor]
        public ChromeRegistryResultsViewModel(IToolbarScannerRegistryResultsView view, IRegionManager regionManager,
            IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            // Starts as true without changing any item's IsSelected, so the items keep whatever
            // selection the scanner gave them until CheckAll runs.
            AllChecked = true;
            Title = "Google Chrome Registry";
            // The type test runs before the BrowserType check and before Cast, so non-registry
            // results are dropped rather than causing an invalid cast. ToList copies the matches
            // into a new list.
            ScanResults = scannerService.ToolbarRemoverScanResults.Where(x => x is ToolbarScannerRegistryScanResult && ((ToolbarScannerRegistryScanResult) x).BrowserType == BrowserType.GoogleChrome).Cast<ToolbarScannerRegistryScanResult>().ToList();
            GoBackCommand = new DelegateCommand(GoBack);
            CheckAllCommand = new DelegateCommand(CheckAll);
        }

        #endregion

        #region Private Methods

        private void GoBack()
        {
            // Goes back through the journal of the region registered as "ContentRegion". That
            // region must exist in the region manager when the command runs.
            regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }

        /// <summary>
        /// Does not flip AllChecked; it copies its current value to every result. For example, with
        /// AllChecked false, all of the Chrome results end up with IsSelected false.
        /// </summary>
        private void CheckAll()
        {
            if (AllChecked)
            {
                ScanResults.ForEach(x=>x.IsSelected = true);
            }
            else
            {
                ScanResults.ForEach(x => x.IsSelected = false);
            }
        }


        #endregion
    }
}

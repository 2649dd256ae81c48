/*
 * Lists the Mozilla Firefox registry results. The constructor takes from the scanner service's
 * ToolbarRemoverScanResults only the ToolbarScannerRegistryScanResult entries whose BrowserType is
 * FireFox. The properties notify the bound registry view on change. CheckAllCommand sets every
 * item's IsSelected from AllChecked, and GoBackCommand walks the "ContentRegion" navigation
 * journal back one step.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ObriNo.Business.Models;
using ToolbarScannerModule.Views.Results.Registry;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;

namespace ToolbarScannerModule.ViewModels.Results.Registry
{
    /// <summary>
    /// Registered with MEF as IFirefoxRegistryResultsViewModel, so it is found through that
    /// interface.
    /// </summary>
    [Export(typeof(IFirefoxRegistryResultsViewModel))]
    public class FirefoxRegistryResultsViewModel : ViewModelBase, IFirefoxRegistryResultsViewModel
    {
        private readonly Prism.Regions.IRegionManager regionManager;
        private bool allChecked;
        private string title;
        private List<ToolbarScannerRegistryScanResult> scanResults;
        private Prism.Commands.DelegateCommand goBackCommand;
        private Prism.Commands.DelegateCommand checkAllCommand;

        public bool AllChecked
        {
            get => this.allChecked;

            set
            {
                if (this.allChecked == value) return;
                this.allChecked = value;
                this.OnPropertyChanged("AllChecked");
            }
        }

        public string Title
        {
            get => this.title;

            set
            {
                if (string.Equals(this.title, value, System.StringComparison.Ordinal)) return;
                this.title = value;
                this.OnPropertyChanged("Title");
            }
        }

        public List<ToolbarScannerRegistryScanResult> ScanResults
        {
            get => this.scanResults;

            set
            {
                // List equality is by reference, so a new list instance notifies even when its
                // contents match.
                if (Equals(this.scanResults, value)) return;
                this.scanResults = value;
                this.OnPropertyChanged("ScanResults");
            }
        }

        public Prism.Commands.DelegateCommand GoBackCommand
        {
            get => this.goBackCommand;

            set
            {
                if (Equals(this.goBackCommand, value)) return;
                this.goBackCommand = value;
                this.OnPropertyChanged("GoBackCommand");
            }
        }

        public Prism.Commands.DelegateCommand CheckAllCommand
        {
            get => this.checkAllCommand;

            set
            {
                if (Equals(this.checkAllCommand, value)) return;
                this.checkAllCommand = value;
                this.OnPropertyChanged("CheckAllCommand");
            }
        }

        [ImportingConstructor]
        public FirefoxRegistryResultsViewModel(
            IToolbarScannerRegistryResultsView view, 
            Prism.Regions.IRegionManager regionManager, 
            IScannerService scannerService,
            ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            // The initial state is "all checked"; the listed items are not updated to match here.
            AllChecked = true;
            Title = "Mozilla Firefox Registry";
            // File-system results and results for other browsers fail the type and browser test.
            // For example, two FireFox registry results and two InternetExplorer ones give a list
            // of two. The list is a one-time copy taken at construction.
            this.ScanResults = scannerService.ToolbarRemoverScanResults.Where(x => x is ToolbarScannerRegistryScanResult && ((ToolbarScannerRegistryScanResult) x).BrowserType == BrowserType.FireFox).Cast<ToolbarScannerRegistryScanResult>().ToList();
            GoBackCommand = new Prism.Commands.DelegateCommand(GoBack);
            CheckAllCommand = new Prism.Commands.DelegateCommand(CheckAll);
        }

        #region Methods + Relay Commands

        private void GoBack()
        {
            // Needs a region named ContentRegion when the command runs, since the lookup happens
            // on each call.
            this.regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }

        private void CheckAll()
        {
            // Sets IsSelected to the present AllChecked value; running it twice with the same flag
            // gives the same result.
            if (this.AllChecked) this.ScanResults.ForEach(x => x.IsSelected = true);
            else this.ScanResults.ForEach(x => x.IsSelected = false);
        }

        #endregion
    }
}

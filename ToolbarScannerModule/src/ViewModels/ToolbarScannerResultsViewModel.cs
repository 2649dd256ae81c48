/*
 * Shows the toolbar scanner's detailed results under a fixed title and returns to the previous
 * page. The result list starts empty and is replaced wholesale from the scanner service each time
 * ToolbarScannerDetailsLoadedEvent is published. Going back uses the ContentRegion navigation
 * journal rather than naming a target view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToolbarScannerModule.Views;

namespace ToolbarScannerModule.ViewModels
{
    [Export(typeof(IToolbarScannerResultsViewModel))]
    public class ToolbarScannerResultsViewModel : ViewModelBase, IToolbarScannerResultsViewModel
    {
        #region Property - Title

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(() => Title);
            }
        }

        #endregion

        #region Property - GoBackCommand

        private DelegateCommand _goBackCommand;

        public DelegateCommand GoBackCommand
        {
            get { return _goBackCommand; }
            set
            {
                if (Equals(_goBackCommand, value))
                {
                    return;
                }
                _goBackCommand = value;
                OnPropertyChanged(() => GoBackCommand);
            }
        }

        #endregion

        #region Property - ScanResults

        private List<IFileSystemScanResult> _scanResults;

        public List<IFileSystemScanResult> ScanResults
        {
            get { return _scanResults; }
            set
            {
                if (Equals(_scanResults, value))
                {
                    return;
                }
                _scanResults = value;
                OnPropertyChanged(() => ScanResults);
            }
        }

        #endregion

        private readonly IRegionManager regionManager;
        private readonly IScannerService scannerService;

        [ImportingConstructor]
        public ToolbarScannerResultsViewModel(
            IToolbarScannerResultsView view,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IScannerService scannerService,
            ILoggingService loggingService,
            IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;

            // Starts with an empty list so bindings have a non-null source before details load.
            ScanResults = new List<IFileSystemScanResult>();
            Title = "Adware Cleaner";
            GoBackCommand = new DelegateCommand(GoBack);
            // The event aggregator is used only here, so it is not kept in a field.
            eventAggregator.GetEvent<ToolbarScannerDetailsLoadedEvent>().Subscribe(DetailsLoaded);
        }

        private void DetailsLoaded()
        {
            // Cast is applied while ToList enumerates, so any element that does not implement
            // IFileSystemScanResult throws InvalidCastException here; building a new list also
            // always passes the reference-equality check in the setter and notifies the view.
            ScanResults = scannerService.ToolbarRemoverScanResults.Cast<IFileSystemScanResult>().ToList();
        }

        private void GoBack()
        {
            // Returns to whichever page was previously navigated to in ContentRegion, so the
            // destination depends on the journal's history.
            regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }
    }
}

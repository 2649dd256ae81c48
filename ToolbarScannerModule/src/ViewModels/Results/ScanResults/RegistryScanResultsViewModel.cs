/*
 * Registry counterpart of the file-system results view model: it shows the scanner's registry
 * results and tracks how many are selected. On each load event it rebuilds the list from the
 * scanner and recounts the selected items. Between loads, increment and decrement events tagged
 * "registry" adjust the count by one.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models;
using Prism.Events;
using ToolbarScannerModule.Views.Results.Registry;

namespace ToolbarScannerModule.ViewModels.Results.ScanResults
{
    [Export(typeof(IRegistryScanResultsViewModel))]
    public class RegistryScanResultsViewModel : Optimizer.Infrastructure.ViewModelBase,
        IRegistryScanResultsViewModel
    {
        #region Fields

        private readonly IScannerService scannerService;
        private ObservableCollection<ScanResult> scanResults;
        /// <summary>
        /// Updated by count events, so it may not match the selected items until the next load
        /// event recounts them.
        /// </summary>
        private int objectsSelected;

        #endregion

        #region Properties

        public ObservableCollection<ScanResult> ScanResults
        {
            get => scanResults;
            set
            {
                if (Equals(scanResults, value)) return;
                scanResults = value;
                OnPropertyChanged(nameof(ScanResults));
            }
        }

        public int ObjectsSelected
        {
            get => objectsSelected;
            set
            {
                if (objectsSelected == value) return;
                objectsSelected = value;
                OnPropertyChanged(nameof(ObjectsSelected));
            }
        }

        #endregion

        #region Constructors

        [ImportingConstructor]
        public RegistryScanResultsViewModel(IToolbarScannerRegistryResultsView view, IEventAggregator eventAggregator,
            IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.scannerService = scannerService;
            // Gives bindings an empty list to show until the first load event fills it.
            ScanResults = new ObservableCollection<ScanResult>();

            // Every view model subscribed to this event rebuilds on each publish, whatever its
            // scan type.
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ScanResultsViewLoaded);
            eventAggregator.GetEvent<IncrementCountEvent>().Subscribe(IncrementCount);
            eventAggregator.GetEvent<DecrementCountEvent>().Subscribe(DecrementCount);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Acts only on the exact tag "registry". The guard stops the count at 0; for example, two
        /// decrements from 1 give 0, not -1.
        /// </summary>
        private void DecrementCount(string scanType)
        {
            if (scanType == "registry" && ObjectsSelected > 0)
            {
                ObjectsSelected = ObjectsSelected - 1;
            }
        }

        /// <summary>
        /// Has no upper bound, so repeated increments can push the count above the number of
        /// results.
        /// </summary>
        private void IncrementCount(string scanType)
        {
            if (scanType == "registry")
            {
                ObjectsSelected = ObjectsSelected + 1;
            }
        }

        /// <summary>
        /// The type test in the filter runs before Cast, so entries that are not ScanResult
        /// instances are skipped rather than throwing.
        /// </summary>
        private void ScanResultsViewLoaded()
        {
            ScanResults = new ObservableCollection<ScanResult>(scannerService.ToolbarRemoverScanResults.Where(r =>
            {
                if (!(r is ScanResult)) { return false; }
                var res = (ScanResult)r;
                return res.Type == ScanType.Registry;
            }).Cast<ScanResult>());
            // Recomputes the counter from IsSelected, discarding any drift left by earlier count
            // events.
            ObjectsSelected = ScanResults.Count(r => r.IsSelected);
        }

        #endregion
    }
}

/*
 * Shows the scanner's file-system results and keeps a running count of how many are selected. A
 * load event rebuilds the list from the scanner and recounts the selected items from scratch.
 * Increment and decrement events tagged "filesystem" then adjust that count step by step without
 * reading the list again. All three handlers are subscribed through the shared event aggregator in
 * the constructor.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using ToolbarScannerModule.Views.Results.FileSystem;

namespace ToolbarScannerModule.ViewModels.Results.ScanResults
{
    [Export(typeof(IFileSystemScanResultsViewModel))]
    public class FileSystemScanResultsViewModel : Optimizer.Infrastructure.ViewModelBase,
        IFileSystemScanResultsViewModel
    {
        #region Fields

        private readonly IScannerService scannerService;
        private ObservableCollection<ObriNo.Business.Models.ScanResult> scanResults;
        /// <summary>
        /// Counter driven by events; it can drift from the real number of selected items until the
        /// next load event recounts them.
        /// </summary>
        private int objectsSelected;

        #endregion

        #region Properties

        public ObservableCollection<ObriNo.Business.Models.ScanResult> ScanResults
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
        public FileSystemScanResultsViewModel(IToolbarScannerFileSystemResultsView view, IEventAggregator eventAggregator,
            IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.scannerService = scannerService;
            // Starts with an empty collection so a binding has something to show before the first
            // load event arrives.
            ScanResults = new ObservableCollection<ObriNo.Business.Models.ScanResult>();

            // The load event is not filtered by scan type, so every publish rebuilds this list.
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ScanResultsViewLoaded);
            eventAggregator.GetEvent<IncrementCountEvent>().Subscribe(IncrementCount);
            eventAggregator.GetEvent<DecrementCountEvent>().Subscribe(DecrementCount);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The tag is compared exactly and case-sensitively. The greater-than-zero guard keeps the
        /// count at 0 instead of letting it go negative.
        /// </summary>
        private void DecrementCount(string scanType)
        {
            if (scanType == "filesystem" && ObjectsSelected > 0)
            {
                ObjectsSelected = ObjectsSelected - 1;
            }
        }

        /// <summary>
        /// Other scan types' tags are ignored, so shared count events reach only the matching view
        /// model.
        /// </summary>
        private void IncrementCount(string scanType)
        {
            if (scanType == "filesystem")
            {
                ObjectsSelected = ObjectsSelected + 1;
            }
        }

        /// <summary>
        /// Replaces the whole collection rather than changing it in place, which raises a single
        /// ScanResults notification.
        /// </summary>
        private void ScanResultsViewLoaded()
        {
            ScanResults = new ObservableCollection<ObriNo.Business.Models.ScanResult>(scannerService.ToolbarRemoverScanResults.Where(r =>
            {
                if (!(r is ObriNo.Business.Models.ScanResult)){return false;}
                var res = (ObriNo.Business.Models.ScanResult)r;
                return res.Type == ScanType.FileSystem;
            }).Cast<ObriNo.Business.Models.ScanResult>());
            // Resets the counter from the real selection. For example, three file-system results
            // with two selected give 2, and a later "filesystem" increment raises it to 3.
            ObjectsSelected = ScanResults.Count(r => r.IsSelected);
        }

        #endregion
    }
}

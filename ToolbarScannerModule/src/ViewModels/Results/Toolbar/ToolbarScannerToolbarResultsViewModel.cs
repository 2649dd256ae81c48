/*
 * Keeps a bindable list of toolbar-type scan results and a running count of how many of them are
 * selected. The list and the count are rebuilt from the scanner service whenever
 * ScanResultsViewLoadedEvent fires. Between rebuilds, IncrementCountEvent and DecrementCountEvent
 * messages tagged "toolbar" move the count up or down.
 */
namespace ToolbarScannerModule.ViewModels.Results.Toolbar {
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel.Composition;
	using System.Linq;
	using ToolbarScannerModule.Views.Results.Toolbar;
	using Optimizer.Infrastructure;
	using Optimizer.Infrastructure.Contracts;
	using Optimizer.Infrastructure.Contracts.ScanResults;
	using Optimizer.Infrastructure.Contracts.Services;
	using ObriNo.Business.Models;
	using Prism.Events;

	[Export(typeof(IToolbarScannerToolbarResultsViewModel))]
	public class ToolbarScannerToolbarResultsViewModel : ViewModelBase, IToolbarScannerToolbarResultsViewModel {

		private readonly IScannerService scannerService;

		public ObservableCollection<ScanResult> ScanResults {
			get {
				return this.scanResults;
			}
			set {
				if (object.Equals(this.scanResults, value)) {
					return;
				}
				this.scanResults = value;
				OnPropertyChanged("ScanResults");
			}
		}

		public int ObjectsSelected {
			get {
				return this.objectsSelected;
			}
			set {
				if (this.objectsSelected == value) {
					return;
				}
				this.objectsSelected = value;
				OnPropertyChanged("ObjectsSelected");
			}
		}

		private ObservableCollection<ScanResult> scanResults;
		private int objectsSelected;

		[ImportingConstructor]
		public ToolbarScannerToolbarResultsViewModel(IToolbarScannerToolbarResultsView view, IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService, IApiService apiService)
			: base(view, loggingService, apiService) {
			
			this.scannerService = scannerService;
			this.ScanResults = new ObservableCollection<ScanResult>();

			// The view model is subscribed from construction on, so it must be resolved before
			// these events are published to receive them.
			eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ScanResultsViewLoaded);
			eventAggregator.GetEvent<IncrementCountEvent>().Subscribe(IncrementCount);
			eventAggregator.GetEvent<DecrementCountEvent>().Subscribe(DecrementCount);
		}

		private void DecrementCount(string scanType) {
			// Messages for other lists, such as "trackingcookie", are ignored, and at zero a
			// decrement does nothing, so the count never goes negative.
			if(scanType == "toolbar" && ObjectsSelected > 0) {
				ObjectsSelected -= 1;
			}
		}

		private void IncrementCount(string scanType) {
			if(scanType == "toolbar") {
				ObjectsSelected += 1;
			}
		}

		private void ScanResultsViewLoaded() {
			// Keeps only ScanResult entries whose Type is Toolbar. A new collection instance is
			// assigned, so the setter's equality check passes and bindings are notified.
			this.ScanResults = new ObservableCollection<ScanResult>(scannerService.ToolbarRemoverScanResults.Where(r => r is ScanResult && (r as ScanResult).Type == ScanType.Toolbar).Cast<ScanResult>());
			// The count restarts from the items' IsSelected flags: for example, 5 toolbar results
			// with 2 selected give 2, and a later "toolbar" increment makes it 3.
			ObjectsSelected = ScanResults.Count(r => r.IsSelected);
		}
	}
}

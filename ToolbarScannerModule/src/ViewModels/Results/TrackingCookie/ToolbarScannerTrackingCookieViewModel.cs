/*
 * Keeps a bindable list of the browser cookie items in the scanner's results and a running count
 * of how many are selected. The list and the count are rebuilt when ScanResultsViewLoadedEvent
 * fires. Between rebuilds, IncrementCountEvent and DecrementCountEvent messages tagged
 * "trackingcookie" move the count.
 */
namespace ToolbarScannerModule.ViewModels.Results.TrackingCookie {
	using System;
	using System.Collections.ObjectModel;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Windows;
	using ToolbarScannerModule.ViewModels.Results.Toolbar;
	using ToolbarScannerModule.Views.Results.TrackingCookie;
	using Optimizer.Infrastructure;
	using Optimizer.Infrastructure.Contracts;
	using Optimizer.Infrastructure.Contracts.ScanResults;
	using Optimizer.Infrastructure.Contracts.Services;
	using ObriNo.Business.Models;
	using Prism.Events;

	[Export(typeof(IToolbarScannerTrackingCookieViewModel))]
	public class ToolbarScannerTrackingCookieViewModel : ViewModelBase, IToolbarScannerTrackingCookieViewModel {

		private readonly IScannerService scannerService;

		public ObservableCollection<BrowserCookieItem> ScanResults {
			get {
				return this.scanResults;
			}
			set {
				if(object.Equals(this.scanResults, value)) {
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
				if(this.objectsSelected == value) {
					return;
				}
				this.objectsSelected = value;
				OnPropertyChanged("ObjectsSelected");
			}
		}

		private ObservableCollection<BrowserCookieItem> scanResults;
		private int objectsSelected;

		[ImportingConstructor]
		public ToolbarScannerTrackingCookieViewModel(IToolbarScannerTrackingCookieView view, IScannerService scannerService, IEventAggregator eventAggregator, ILoggingService loggingService, IApiService apiService)
			: base(view, loggingService, apiService) {
			
			this.scannerService = scannerService;
			this.ScanResults = new ObservableCollection<BrowserCookieItem>();

			// Subscribing in the constructor means this view model must be resolved before
			// ScanResultsViewLoadedEvent is published to receive it.
			eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ScanResultsViewLoaded);
			eventAggregator.GetEvent<IncrementCountEvent>().Subscribe(IncrementCount);
			eventAggregator.GetEvent<DecrementCountEvent>().Subscribe(DecrementCount);
		}

		private void DecrementCount(string scanType) {
			// Messages for other lists, such as "toolbar", are ignored, and the count stops at
			// zero rather than going negative.
			if(scanType == "trackingcookie" && ObjectsSelected > 0) {
				ObjectsSelected -= 1;
			}
		}

		private void IncrementCount(string scanType) {
			if(scanType == "trackingcookie") {
				ObjectsSelected += 1;
			}
		}

		private void ScanResultsViewLoaded() {
			// Unlike the toolbar list, no Type filter applies: every BrowserCookieItem in the
			// shared results is taken. A new collection instance replaces the old one, so bindings
			// are notified.
			this.ScanResults = new ObservableCollection<BrowserCookieItem>(scannerService.ToolbarRemoverScanResults.Where(r => r is BrowserCookieItem).Cast<BrowserCookieItem>());
			// The count restarts from the IsSelected flags: for example, 4 cookies with 1 selected
			// give 1, and one "trackingcookie" decrement then gives 0.
			ObjectsSelected = ScanResults.Count(r => r.IsSelected);
		}
	}
}

/*
 * Drives the scanner results screen, where a list of categories chooses which result view fills
 * "ToolbarScannerResultsRegion". When a scan keyed "ToolbarScannerModule" completes, it puts the
 * four result views into that region and publishes ScanResultsViewLoadedEvent so their view models
 * reload from the scanner service. When the screen is navigated to, it counts results per type to
 * pick the first category that has data. After that, list selections, matched by their label text,
 * either navigate the results region or step back in the "ContentRegion" journal.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace ToolbarScannerModule.ViewModels.Results {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using Microsoft.Practices.ServiceLocation;
	using ToolbarScannerModule.Views.Results;
	using ToolbarScannerModule.ViewModels.Results.ScanResults;
	using ToolbarScannerModule.ViewModels.Results.Toolbar;
	using ToolbarScannerModule.ViewModels.Results.TrackingCookie;
	using Optimizer.Infrastructure;
	using Optimizer.Infrastructure.Contracts;
	using Optimizer.Infrastructure.Contracts.Services;
	using Optimizer.Infrastructure.Contracts.ScanResults;
	using ObriNo.Business.Models;
	using Optimizer.Wpf;

	[Export(typeof(IToolbarScannerScanResultsViewModel))]
	public class ToolbarScannerScanResultsViewModel : ViewModelBase, IToolbarScannerScanResultsViewModel {

		private readonly IRegionManager regionManager;
		private readonly IScannerService scannerService;
		private readonly IEventAggregator eventAggregator;

		private ListBoxItem filesListBoxItem;
		private ListBoxItem registryListBoxItem;
		private ListBoxItem previousListBoxItem;

		public ListBoxItem SelectedItem {
			get {
				return this.selectedItem;
			}
			set {
				if (object.Equals(this.selectedItem, value)) {
					return;
				}
				this.selectedItem = value;
				OnPropertyChanged("SelectedItem");
			}
		}

		public int SelectedIndex {
			get {
				return this.selectedIndex;
			}
			set {
				if (this.selectedIndex == value) {
					return;
				}
				this.selectedIndex = value;
				OnPropertyChanged("SelectedIndex");
			}
		}

		public DelegateCommand GoBackCommand {
			get {
				return this.goBackCommand;
			}
			set {
				if (object.Equals(this.goBackCommand, value)) {
					return;
				}
				this.goBackCommand = value;
				OnPropertyChanged("GoBackCommand");
			}
		}

		public DelegateCommand<object> SelectionChangedCommand {
			get {
				return this.selectionChangedCommand;
			}
			set {
				if (object.Equals(this.selectionChangedCommand, value)) {
					return;
				}
				this.selectionChangedCommand = value;
				OnPropertyChanged("SelectionChangedCommand");
			}
		}

		/// <summary>
		/// When true, the next SelectionChanged call is consumed without acting; only the "Back to
		/// Results" entry sets it.
		/// </summary>
		private bool cancelNextSelectionChanged;
		private int filesCount;
		private int registryCount;
		private int toolbarCount;
		private ListBoxItem selectedItem;
		private int selectedIndex;
		private DelegateCommand goBackCommand;
		private DelegateCommand<object> selectionChangedCommand;

		[ImportingConstructor]
		public ToolbarScannerScanResultsViewModel(IToolbarScannerScanResultsView view, IRegionManager regionManager, ILoggingService loggingService, IScannerService scannerService, IEventAggregator eventAggregator, IApiService apiService)
			: base(view, loggingService, apiService) {
			
			this.regionManager = regionManager;
			this.scannerService = scannerService;
			this.eventAggregator = eventAggregator;
			
			this.previousListBoxItem = SelectedItem;
			this.cancelNextSelectionChanged = false;

			// This is the same starting index OnNavigatedTo uses when file-system results exist.
			SelectedIndex = 1;

			GoBackCommand = new DelegateCommand(GoBack);
			SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);

			eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
		}

		/// <summary>
		/// Only completions keyed "ToolbarScannerModule" are handled. Prism delivers to this
		/// handler on the publishing thread by default, so the region work is sent to the UI
		/// dispatcher with Invoke, which blocks until that work finishes.
		/// </summary>
		private void ScanCompleted(KeyValuePair<string, bool> completedScan) {
			if(completedScan.Key == "ToolbarScannerModule") {
				Application.Current.Dispatcher.Invoke(() => {
					List<IView> views = new List<IView>();

					// Resolving the four view models here gives instances whose constructors (the
					// toolbar and tracking cookie ones shown) subscribe to
					// ScanResultsViewLoadedEvent, so those subscribers exist before the publish
					// below.
					views.Add(ServiceLocator.Current.GetInstance<IFileSystemScanResultsViewModel>().View);
					views.Add(ServiceLocator.Current.GetInstance<IRegistryScanResultsViewModel>().View);
					views.Add(ServiceLocator.Current.GetInstance<IToolbarScannerToolbarResultsViewModel>().View);
					views.Add(ServiceLocator.Current.GetInstance<IToolbarScannerTrackingCookieViewModel>().View);

					foreach(IView view in views) {
						// The Contains check keeps each view in the region at most once across
						// repeated scans.
						if(!regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(view)) {
							regionManager.Regions["ToolbarScannerResultsRegion"].Add(view);
						}
					}

					// Published only after the views are in place, so each results list refills
					// with this scan's data.
					eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Publish();
				});
			}
		}

		private void GoBack() {
			// Steps back in the outer content region's history and leaves the results region as it
			// is.
			this.regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
		}

		private void SelectionChanged(object item) {
			// With the flag set, this call clears it and returns, whatever item it carries.
			if(this.cancelNextSelectionChanged) {
				this.cancelNextSelectionChanged = false;
				return;
			}

			// The category is identified by the first TextBlock in the item's visual tree, so the
			// switch depends on the exact label text; if there is no TextBlock, nothing happens.
			TextBlock textBlock = (item as ListBoxItem).FindVisualChildren<TextBlock>().FirstOrDefault();

			if(textBlock != null) {
				switch(textBlock.Text) {
					// The flag is set before going back, so the next selection-changed call does
					// nothing.
					case "Back to Results":
						this.cancelNextSelectionChanged = true;
						this.regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
						break;
					case "Files":
						this.filesListBoxItem = item as ListBoxItem;
						IView fileSystemResults = ServiceLocator.Current.GetInstance<IFileSystemScanResultsViewModel>().View;
						// Each case follows the same pattern: add the view to the results region
						// if it is absent, then navigate to a relative URI built from the view's
						// ToString().
						if(!this.regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(fileSystemResults))
							this.regionManager.Regions["ToolbarScannerResultsRegion"].Add(fileSystemResults);
						this.regionManager.RequestNavigate("ToolbarScannerResultsRegion", new Uri(fileSystemResults.ToString(), UriKind.Relative));
						break;
					case "Registry Entries":
						this.registryListBoxItem = item as ListBoxItem;
						IView registryResults = ServiceLocator.Current.GetInstance<IRegistryScanResultsViewModel>().View;
						if(!this.regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(registryResults))
							this.regionManager.Regions["ToolbarScannerResultsRegion"].Add(registryResults);
						this.regionManager.RequestNavigate("ToolbarScannerResultsRegion", new Uri(registryResults.ToString(), UriKind.Relative));
						break;
					case "Extensions":
						this.registryListBoxItem = item as ListBoxItem;
						IView toolbarResults = ServiceLocator.Current.GetInstance<IToolbarScannerToolbarResultsViewModel>().View;
						if(!this.regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(toolbarResults))
							this.regionManager.Regions["ToolbarScannerResultsRegion"].Add(toolbarResults);
						this.regionManager.RequestNavigate("ToolbarScannerResultsRegion", new Uri(toolbarResults.ToString(), UriKind.Relative));
						break;
					case "Tracking Cookies":
						this.registryListBoxItem = item as ListBoxItem;
						IView trackingCookieResults = ServiceLocator.Current.GetInstance<IToolbarScannerTrackingCookieViewModel>().View;
						if(!this.regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(trackingCookieResults))
							this.regionManager.Regions["ToolbarScannerResultsRegion"].Add(trackingCookieResults);
						this.regionManager.RequestNavigate("ToolbarScannerResultsRegion", new Uri(trackingCookieResults.ToString(), UriKind.Relative));
						break;
				}

				// Updated for any label found, including one that matches no case.
				this.previousListBoxItem = item as ListBoxItem;
			}
		}

		public override void OnNavigatedTo(NavigationContext navigationContext) {
			base.OnNavigatedTo(navigationContext);
			
			// ToolbarRemoverScanResults holds more than ScanResult objects (the tracking cookie
			// list reads BrowserCookieItem entries from it), so each count checks the type first.
			this.filesCount = scannerService.ToolbarRemoverScanResults.Count(r => r is ScanResult && ((r as ScanResult).Type == ScanType.FileSystem));
			this.registryCount = scannerService.ToolbarRemoverScanResults.Count(r => r is ScanResult && ((r as ScanResult).Type == ScanType.Registry));
			this.toolbarCount = scannerService.ToolbarRemoverScanResults.Count(r => r is ScanResult && ((r as ScanResult).Type == ScanType.Toolbar));

			IView view;
			// Picks the first category with data, in the order files, registry, toolbar. For
			// example, 0 files and 3 registry entries give SelectedIndex 2 and the registry view.
			// With no files or registry entries, the toolbar view is shown even if it is empty as
			// well.
			if(this.filesCount > 0) {
				SelectedIndex = 1;

				view = ServiceLocator.Current.GetInstance<IFileSystemScanResultsViewModel>().View;
				if(!this.regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(view))
					this.regionManager.Regions["ToolbarScannerResultsRegion"].Add(view);
			}
			else if(this.registryCount > 0) {
				SelectedIndex = 2;

				view = ServiceLocator.Current.GetInstance<IRegistryScanResultsViewModel>().View;
				if(!this.regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(view))
					this.regionManager.Regions["ToolbarScannerResultsRegion"].Add(view);
			}
			else {
				SelectedIndex = 3;

				view = ServiceLocator.Current.GetInstance<IToolbarScannerToolbarResultsViewModel>().View;
				if(!this.regionManager.Regions["ToolbarScannerResultsRegion"].Views.Contains(view))
					this.regionManager.Regions["ToolbarScannerResultsRegion"].Add(view);
			}
			
			// Every branch above assigns view, so this navigation always targets the chosen view.
			this.regionManager.RequestNavigate("ToolbarScannerResultsRegion", new Uri(view.ToString(), UriKind.Relative));
		}
	}
}

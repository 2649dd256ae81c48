/*
 * Drives the Chrome part of the toolbar scan results by showing a title and a one-line count, and
 * by swapping the detail view in the shared ToolbarScannerChromeResultsRegion. When the results
 * screen raises its loaded event, the file-system results view is placed in that region and shown.
 * After that, SelectionChangedCommand handles each list selection by finding the first icon inside
 * the selected item and choosing the file-system or registry view from the icon's kind. Both paths
 * get the detail view model from the service locator, add its view only if it is absent, navigate
 * to it and then reset Description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ToolbarScannerModule.Views.Results.ScanResults;
using ToolbarScannerModule.ViewModels.Results.FileSystem;
using ToolbarScannerModule.ViewModels.Results.Registry;

namespace ToolbarScannerModule.ViewModels.Results.ScanResults {
	[Export(typeof(IChromeScanResultsViewModel))]
	public class ChromeScanResultsViewModel : ViewModelBase, IChromeScanResultsViewModel {
		
		private readonly IRegionManager regionManager;
		private readonly IScannerService scannerService;

		public string Title {
			get {
				return this.title;
			}
			set {
				// The ordinal comparison makes the setter do nothing for equal text, so
				// PropertyChanged fires only on a real change.
				if(string.Equals(this.title, value, StringComparison.Ordinal)) {
					return;
				}
				this.title = value;
				OnPropertyChanged("Title");
			}
		}

		public string Description {
			get {
				return this.description;
			}
			set {
				if(string.Equals(this.description, value, StringComparison.Ordinal)) {
					return;
				}
				this.description = value;
				OnPropertyChanged("Description");
			}
		}

		public DelegateCommand<object> SelectionChangedCommand {
			get {
				return this.selectionChangedCommand;
			}
			set {
				if(object.Equals(this.selectionChangedCommand, value)) {
					return;
				}
				this.selectionChangedCommand = value;
				OnPropertyChanged("SelectionChangedCommand");
			}
		}

		private string title;
		private string description;
		private DelegateCommand<object> selectionChangedCommand;

		[ImportingConstructor]
		public ChromeScanResultsViewModel(IChromeScanResultsView view, IRegionManager regionManager, IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService, IApiService apiService)
			: base(view, loggingService, apiService) {
			
			this.regionManager = regionManager;
			this.scannerService = scannerService;

			Title = "Google Chrome Results";
			Description = "";

			SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);
			// ViewLoaded runs on every published ScanResultsViewLoadedEvent, not just once, and
			// its containment check stops repeats from adding the view twice.
			eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ViewLoaded);
		}

		private void ViewLoaded() {
			IView chromeResults = ServiceLocator.Current.GetInstance<IChromeFileSystemResultsViewModel>().View;
			if (!this.regionManager.Regions["ToolbarScannerChromeResultsRegion"].Views.Contains(chromeResults))
				this.regionManager.Regions["ToolbarScannerChromeResultsRegion"].Add(chromeResults);

			// The relative URI is built from the view's ToString text, so navigation finds the
			// view already added to the region by that same text.
			this.regionManager.RequestNavigate("ToolbarScannerChromeResultsRegion", new Uri(chromeResults.ToString(), UriKind.Relative));
			SetFileSystemFound();
		}

		private void SetFileSystemFound() {
			Description = "0 files found";
		}

		private void SetRegistryFound() {
			Description = "0 registry entries found";
		}

		private void SelectionChanged(object item) {
			if (item == null) {
				return;
			}

			// Only the first icon in the selected item's visual tree decides the target view, so
			// an item with no icon, or an icon of another kind, changes nothing.
			PackIcon currentIcon = this.FindVisualChildren<PackIcon>(item as ListBoxItem).FirstOrDefault();

			if (currentIcon != null) {
				switch (currentIcon.Kind) {
					case PackIconKind.FileDocumentOutline:
						IView chromeFileSystemResults = ServiceLocator.Current.GetInstance<IChromeFileSystemResultsViewModel>().View;
						if (!this.regionManager.Regions["ToolbarScannerChromeResultsRegion"].Views.Contains(chromeFileSystemResults))
							this.regionManager.Regions["ToolbarScannerChromeResultsRegion"].Add(chromeFileSystemResults);
						this.regionManager.RequestNavigate("ToolbarScannerChromeResultsRegion", new Uri(chromeFileSystemResults.ToString(), UriKind.Relative));
						SetFileSystemFound();
						break;
					case PackIconKind.Database:
						IView chromeRegistryResults = ServiceLocator.Current.GetInstance<IChromeRegistryResultsViewModel>().View;
						if (!this.regionManager.Regions["ToolbarScannerChromeResultsRegion"].Views.Contains(chromeRegistryResults))
							this.regionManager.Regions["ToolbarScannerChromeResultsRegion"].Add(chromeRegistryResults, null, createRegionManagerScope: true);
						this.regionManager.RequestNavigate("ToolbarScannerChromeResultsRegion", new Uri(chromeRegistryResults.ToString(), UriKind.Relative));
						SetRegistryFound();
						break;
				}
			}
		}
    
	    /// <summary>
	    /// Walks the visual tree depth-first in child order and yields matches lazily, and it does
	    /// not search inside a child that matches. For item, border, PackIcon, path, only the
	    /// PackIcon is returned.
	    /// </summary>
	    private IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject {
		    for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
			    var child = VisualTreeHelper.GetChild(parent, i);
			    if (child != null && child is T typedChild) {
				    yield return typedChild;
			    }
			    else {
				    var childOfChildren = this.FindVisualChildren<T>(child);
				    if (childOfChildren != null)
					    foreach (var subChild in childOfChildren)
						    yield return subChild;
			    }
		    }
	    }
	}
}

/*
 * Shows either a file-system or a registry results view inside the
 * ToolbarScannerFirefoxResultsRegion, and exposes a Title and Description for binding. When
 * ScanResultsViewLoadedEvent is published it shows the file-system view. After that, each
 * SelectionChangedCommand call reads the chosen item's first PackIcon and switches the region to
 * the matching view. Child views are resolved through the service locator, added to the region
 * only if absent, then shown with RequestNavigate, and each switch rewrites Description.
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

namespace ToolbarScannerModule.ViewModels.Results.ScanResults
{
    /// <summary>
    /// Exported to MEF under its interface, so it is composed wherever IFirefoxScanResultsViewModel
    /// is imported.
    /// </summary>
    [Export(typeof(IFirefoxScanResultsViewModel))]
    public class FirefoxScanResultsViewModel : Optimizer.Infrastructure.ViewModelBase,
       IFirefoxScanResultsViewModel
    {
        #region Fields

        private readonly IRegionManager regionManager;
        private readonly IScannerService scannerService;
        private string title;
        private string description;
        private DelegateCommand<object> selectionChangedCommand;

        #endregion

        #region Properties

        public string Title
        {
            get => title;
            set
            {
                // The comparison is ordinal, so a value that differs only in case still counts as
                // a change and raises notification.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;

                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public DelegateCommand<object> SelectionChangedCommand
        {

            get => selectionChangedCommand;
            set
            {
                // Assigning the same command instance again raises no notification.
                if (Equals(selectionChangedCommand, value)) return;
                selectionChangedCommand = value;
                OnPropertyChanged(nameof(SelectionChangedCommand));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// MEF supplies these arguments; the view and the logging and API services go to the base
        /// class.
        /// </summary>
        [ImportingConstructor]
        public FirefoxScanResultsViewModel(IFirefoxScanResultsView view, IRegionManager regionManager,
            IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;
            Title = "Mozilla Firefox Results";
            // Starts empty; ViewLoaded and SelectionChanged later replace it.
            Description = "";
            SelectionChangedCommand = new DelegateCommand<object>(SelectionChanged);

            // Every publish reruns ViewLoaded, which is harmless because the Contains check stops
            // a second Add.
            eventAggregator.GetEvent<ScanResultsViewLoadedEvent>().Subscribe(ViewLoaded);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Makes the file-system view the region's initial content. It resolves the view, adds it
        /// only if the region lacks it, navigates to it by a relative Uri built from the view's
        /// ToString, then sets the file Description.
        /// </summary>
        private void ViewLoaded()
        {
            var fileView = ServiceLocator.Current.GetInstance<IFirefoxFileSystemResultsViewModel>().View;
            if (!regionManager.Regions["ToolbarScannerFirefoxResultsRegion"].Views.Contains(fileView))
            {
                regionManager.Regions["ToolbarScannerFirefoxResultsRegion"].Add(fileView);
            }
            regionManager.RequestNavigate("ToolbarScannerFirefoxResultsRegion", new Uri(fileView.ToString(), UriKind.Relative));

            SetFileSystemFound();
        }

        private void SetFileSystemFound()
        {
            Description = $"0 files found";
        }

        private void SetRegistryFound()
        {
            Description = $"0 registry entries found";
        }

        /// <summary>
        /// The item is cast to ListBoxItem and searched for its first PackIcon, whose Kind picks
        /// the view. Any other Kind, or no icon at all (null Kind), matches no case and leaves the
        /// region and Description unchanged.
        /// </summary>
        private void SelectionChanged(object item)
        {
            if (item == null) return;
            var currentIcon = FindVisualChildren<PackIcon>(item as ListBoxItem).FirstOrDefault();
            switch (currentIcon?.Kind)
            {
                case PackIconKind.Registry:
                    var registryView = ServiceLocator.Current.GetInstance<IFirefoxRegistryResultsViewModel>().View;
                    if (!regionManager.Regions["ToolbarScannerFirefoxResultsRegion"].Views.Contains(registryView))
                    {
                        // The registry view is added with no view name and with
                        // createRegionManagerScope set to true, so it gets its own scoped region
                        // manager, unlike the file view.
                        regionManager.Regions["ToolbarScannerFirefoxResultsRegion"].Add(registryView, null, true);
                    }
                    regionManager.RequestNavigate("ToolbarScannerFirefoxResultsRegion", new Uri(registryView.ToString(), UriKind.Relative));
                    SetRegistryFound();
                    break;
                case PackIconKind.File:
                    var fileView = ServiceLocator.Current.GetInstance<IFirefoxFileSystemResultsViewModel>().View;
                    if (!regionManager.Regions["ToolbarScannerFirefoxResultsRegion"].Views.Contains(fileView))
                    {
                        regionManager.Regions["ToolbarScannerFirefoxResultsRegion"].Add(fileView);
                    }
                    regionManager.RequestNavigate("ToolbarScannerFirefoxResultsRegion", new Uri(fileView.ToString(), UriKind.Relative));
                    SetFileSystemFound();
                    break;
            }
        }

        /// <summary>
        /// Lazily walks the tree depth-first in child order and yields each descendant of type T; a
        /// match's own subtree is not searched. Example: for Border &gt; StackPanel &gt; PackIcon,
        /// it descends through Border and StackPanel and yields the PackIcon.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject parent)
            where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T) { yield return (T)child; }
                else
                {
                    var childItems = FindVisualChildren<T>(child);
                    if (childItems == null) continue;
                    foreach (var childItem in childItems) { yield return childItem; }
                }
            }
        }

        #endregion
    }
}

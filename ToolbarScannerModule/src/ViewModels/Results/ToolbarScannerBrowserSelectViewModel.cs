/*
 * Shows how many toolbar scan findings each browser has (Chrome, Firefox, Internet Explorer and
 * Edge), split into file-system and registry findings, and routes the user to matching detail
 * views. When a scan-completed event with this module's key arrives, it recounts the scanner
 * service's shared result list by result type and browser, then adds each pair into a per-browser
 * total. A start-new-scan event sets the four per-browser totals back to zero. The Chrome, Firefox
 * and Internet Explorer detail commands get a results view model from the service locator and show
 * its view in the "ContentRegion" region, and the back command steps that region's navigation
 * journal. Every count and command is a bindable property that raises a change notification only
 * when its value actually changes.
 */
using ObriNo.Business.Models;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using ToolbarScannerModule.ViewModels.Results.FileSystem;
using ToolbarScannerModule.ViewModels.Results.Registry;
using ToolbarScannerModule.Views.Results;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results
{
    /// <summary>
    /// Exported to MEF under the interface type, so importers receive this view model through
    /// IToolbarScannerBrowserSelectViewModel rather than the concrete class.
    /// </summary>
    [Export(typeof(IToolbarScannerBrowserSelectViewModel))]
    public class ToolbarScannerBrowserSelectViewModel : ViewModelBase, IToolbarScannerBrowserSelectViewModel
    {
        /// <summary>
        /// Used for all navigation here: adding views, requesting navigation and going back, always
        /// against the region named "ContentRegion".
        /// </summary>
        private readonly IRegionManager regionManager;
        /// <summary>
        /// Holds ToolbarRemoverScanResults, which ScanCompleted reads and counts on each matching
        /// completion; the view model keeps only the resulting counts, not the items.
        /// </summary>
        private readonly IScannerService scannerService;
        /// <summary>
        /// Backing fields for the bound counts; after a matching ScanCompleted, each browser's
        /// total equals its file-system count plus its registry count.
        /// </summary>
        private int chromeIssuesFound;
        private int chromeFileSystemIssuesFound;
        private int chromeRegistryIssuesFound;
        private int firefoxIssuesFound;
        private int firefoxFileSystemIssuesFound;
        private int firefoxRegistryIssuesFound;
        private int internetExplorerIssuesFound;
        private int internetExplorerFileSystemIssuesFound;
        private int internetExplorerRegistryIssuesFound;
        private int edgeIssuesFound;
        private int edgeFileSystemIssuesFound;
        private int edgeRegistryIssuesFound;
        /// <summary>
        /// Backing fields for the commands; the constructor assigns each of them once.
        /// </summary>
        private DelegateCommand goBackCommand;
        private DelegateCommand showChromeFileDetailsCommand;
        private DelegateCommand showChromeRegistryDetailsCommand;
        private DelegateCommand showFirefoxFileDetailsCommand;
        private DelegateCommand showFirefoxRegistryDetailsCommand;
        private DelegateCommand showInternetExplorerFileDetailsCommand;
        private DelegateCommand showInternetExplorerRegistryDetailsCommand;
        private DelegateCommand showEdgeFileDetailsCommand;
        private DelegateCommand showEdgeRegistryDetailsCommand;

        /// <summary>
        /// Like every property below, the setter returns early when the value is unchanged, so
        /// bindings are notified only on a real change.
        /// </summary>
        public int ChromeIssuesFound
        {
            get => chromeIssuesFound;

            set
            {
                if (chromeIssuesFound == value)
                    return;

                chromeIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int ChromeFileSystemIssuesFound
        {
            get => chromeFileSystemIssuesFound;

            set
            {
                if (chromeFileSystemIssuesFound == value)
                    return;

                chromeFileSystemIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int ChromeRegistryIssuesFound
        {
            get => chromeRegistryIssuesFound;

            set
            {
                if (chromeRegistryIssuesFound == value)
                    return;

                chromeRegistryIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int FirefoxIssuesFound
        {
            get => firefoxIssuesFound;

            set
            {
                if (firefoxIssuesFound == value)
                    return;

                firefoxIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int FirefoxFileSystemIssuesFound
        {
            get => firefoxFileSystemIssuesFound;

            set
            {
                if (firefoxFileSystemIssuesFound == value)
                    return;

                firefoxFileSystemIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int FirefoxRegistryIssuesFound
        {
            get => firefoxRegistryIssuesFound;

            set
            {
                if (firefoxRegistryIssuesFound == value)
                    return;

                firefoxRegistryIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int InternetExplorerIssuesFound
        {
            get => internetExplorerIssuesFound;

            set
            {
                if (internetExplorerIssuesFound == value)
                    return;

                internetExplorerIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int InternetExplorerFileSystemIssuesFound
        {
            get => internetExplorerFileSystemIssuesFound;

            set
            {
                if (internetExplorerFileSystemIssuesFound == value)
                    return;

                internetExplorerFileSystemIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int InternetExplorerRegistryIssuesFound
        {
            get => internetExplorerRegistryIssuesFound;

            set
            {
                if (internetExplorerRegistryIssuesFound == value)
                    return;

                internetExplorerRegistryIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int EdgeIssuesFound
        {
            get => edgeIssuesFound;

            set
            {
                if (edgeIssuesFound == value)
                    return;

                edgeIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int EdgeFileSystemIssuesFound
        {
            get => edgeFileSystemIssuesFound;

            set
            {
                if (edgeFileSystemIssuesFound == value)
                    return;

                edgeFileSystemIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public int EdgeRegistryIssuesFound
        {
            get => edgeRegistryIssuesFound;

            set
            {
                if (edgeRegistryIssuesFound == value)
                    return;

                edgeRegistryIssuesFound = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand GoBackCommand
        {
            get => goBackCommand;

            set
            {
                // The static object.Equals treats two nulls as equal and otherwise uses the
                // instance's Equals, so assigning the same command instance again raises no
                // notification.
                if (Equals(goBackCommand, value))
                    return;

                goBackCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowChromeFileDetailsCommand
        {
            get => showChromeFileDetailsCommand;

            set
            {
                if (Equals(showChromeFileDetailsCommand, value))
                    return;

                showChromeFileDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowChromeRegistryDetailsCommand
        {
            get => showChromeRegistryDetailsCommand;

            set
            {
                if (Equals(showChromeRegistryDetailsCommand, value))
                    return;

                showChromeRegistryDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowFirefoxFileDetailsCommand
        {
            get => showFirefoxFileDetailsCommand;

            set
            {
                if (Equals(showFirefoxFileDetailsCommand, value))
                    return;

                showFirefoxFileDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowFirefoxRegistryDetailsCommand
        {
            get => showFirefoxRegistryDetailsCommand;

            set
            {
                if (Equals(showFirefoxRegistryDetailsCommand, value))
                    return;

                showFirefoxRegistryDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowInternetExplorerFileDetailsCommand
        {
            get => showInternetExplorerFileDetailsCommand;

            set
            {
                if (Equals(showInternetExplorerFileDetailsCommand, value))
                    return;

                showInternetExplorerFileDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowInternetExplorerRegistryDetailsCommand
        {
            get => showInternetExplorerRegistryDetailsCommand;

            set
            {
                if (Equals(showInternetExplorerRegistryDetailsCommand, value))
                    return;

                showInternetExplorerRegistryDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowEdgeFileDetailsCommand
        {
            get => showEdgeFileDetailsCommand;

            set
            {
                if (Equals(showEdgeFileDetailsCommand, value))
                    return;

                showEdgeFileDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand ShowEdgeRegistryDetailsCommand
        {
            get => showEdgeRegistryDetailsCommand;

            set
            {
                if (Equals(showEdgeRegistryDetailsCommand, value))
                    return;

                showEdgeRegistryDetailsCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// MEF builds the instance through this constructor and supplies all six dependencies; the
        /// view, logging and API services go to the base class.
        /// </summary>
        [ImportingConstructor]
        public ToolbarScannerBrowserSelectViewModel(IToolbarScannerBrowserSelectView view, IRegionManager regionManager,
            IEventAggregator eventAggregator, IScannerService scannerService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.scannerService = scannerService;

            // The fields already start at 0, so these assignments hit the equality guard and raise
            // no notification; the file-system and registry counts are left at their default of 0.
            ChromeIssuesFound = 0;
            FirefoxIssuesFound = 0;
            InternetExplorerIssuesFound = 0;
            EdgeIssuesFound = 0;

            // Each command wraps a parameterless handler and has no can-execute predicate, so
            // Prism reports every one of them as always executable.
            GoBackCommand = new DelegateCommand(GoBack);
            ShowChromeFileDetailsCommand = new DelegateCommand(ShowChromeFileDetails);
            ShowChromeRegistryDetailsCommand = new DelegateCommand(ShowChromeRegistryDetails);
            ShowFirefoxFileDetailsCommand = new DelegateCommand(ShowFirefoxFileDetails);
            ShowFirefoxRegistryDetailsCommand = new DelegateCommand(ShowFirefoxRegistryDetails);
            ShowInternetExplorerFileDetailsCommand = new DelegateCommand(ShowInternetExplorerFileDetails);
            ShowInternetExplorerRegistryDetailsCommand = new DelegateCommand(ShowInternetExplorerRegistryDetails);
            ShowEdgeFileDetailsCommand = new DelegateCommand(ShowEdgeFileDetails);
            ShowEdgeRegistryDetailsCommand = new DelegateCommand(ShowEdgeRegistryDetails);

            // No thread option or filter is given, so handlers run on the publisher's thread and
            // receive every publish; ScanCompleted filters on its own by the payload key.
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe(StartNewScan);
        }

        /// <summary>
        /// The payload key names the module whose scan finished; the bool value is not read here.
        /// </summary>
        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            // Completions from other modules are ignored, and the counts keep their previous
            // values.
            if (completedScan.Key == "ToolbarScannerModule")
            {
                // The type pattern matches only file-system results for this browser, so registry
                // results and null items are not counted; each Count call walks the whole list,
                // which makes eight passes per completion.
                ChromeFileSystemIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerFileSystemScanResult fileSystemScanResult &&
                    fileSystemScanResult.BrowserType == BrowserType.Chrome);

                ChromeRegistryIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerRegistryScanResult registryScanResult &&
                    registryScanResult.BrowserType == BrowserType.Chrome);

                // The two subtotal setters run first, so this sum reads the fresh values; for
                // example, 3 file-system and 2 registry Chrome results give a total of 5.
                ChromeIssuesFound = ChromeFileSystemIssuesFound + ChromeRegistryIssuesFound;

                FirefoxFileSystemIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerFileSystemScanResult fileSystemScanResult &&
                    fileSystemScanResult.BrowserType == BrowserType.Firefox);

                FirefoxRegistryIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerRegistryScanResult registryScanResult &&
                    registryScanResult.BrowserType == BrowserType.Firefox);

                FirefoxIssuesFound = FirefoxFileSystemIssuesFound + FirefoxRegistryIssuesFound;

                InternetExplorerFileSystemIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerFileSystemScanResult fileSystemScanResult &&
                    fileSystemScanResult.BrowserType == BrowserType.InternetExplorer);

                InternetExplorerRegistryIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerRegistryScanResult registryScanResult &&
                    registryScanResult.BrowserType == BrowserType.InternetExplorer);

                InternetExplorerIssuesFound = InternetExplorerFileSystemIssuesFound + InternetExplorerRegistryIssuesFound;

                EdgeFileSystemIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerFileSystemScanResult fileSystemScanResult &&
                    fileSystemScanResult.BrowserType == BrowserType.Edge);

                EdgeRegistryIssuesFound = scannerService.ToolbarRemoverScanResults.Count(x => x is ToolbarScannerRegistryScanResult registryScanResult &&
                    registryScanResult.BrowserType == BrowserType.Edge);

                EdgeIssuesFound = EdgeFileSystemIssuesFound + EdgeRegistryIssuesFound;
            }
        }

        /// <summary>
        /// Resets only the four totals and ignores the bool; the file-system and registry counts
        /// keep their last values until the next matching ScanCompleted recounts them.
        /// </summary>
        private void StartNewScan(bool obj)
        {
            ChromeIssuesFound = 0;
            FirefoxIssuesFound = 0;
            InternetExplorerIssuesFound = 0;
            EdgeIssuesFound = 0;
        }

        /// <summary>
        /// Moves "ContentRegion" back one entry in its navigation journal, returning to the view
        /// shown before this one.
        /// </summary>
        private void GoBack()
        {
            regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }

        /// <summary>
        /// The view model is resolved when the command runs, not at construction; its View is then
        /// passed to ShowView. Whether the locator returns the same instance each time depends on
        /// how the container registers it.
        /// </summary>
        private void ShowChromeFileDetails()
        {
            IView view = ServiceLocator.Current.GetInstance<IChromeFileSystemResultsViewModel>().View;
            ShowView(view);
        }

        private void ShowChromeRegistryDetails()
        {
            IView view = ServiceLocator.Current.GetInstance<IChromeRegistryResultsViewModel>().View;
            ShowView(view);
        }

        private void ShowFirefoxFileDetails()
        {
            IView view = ServiceLocator.Current.GetInstance<IFirefoxFileSystemResultsViewModel>().View;
            ShowView(view);
        }

        private void ShowFirefoxRegistryDetails()
        {
            IView view = ServiceLocator.Current.GetInstance<IFirefoxRegistryResultsViewModel>().View;
            ShowView(view);
        }

        private void ShowInternetExplorerFileDetails()
        {
            IView view = ServiceLocator.Current.GetInstance<IInternetExplorerFileSystemResultsViewModel>().View;
            ShowView(view);
        }

        private void ShowInternetExplorerRegistryDetails()
        {
            IView view = ServiceLocator.Current.GetInstance<IInternetExplorerRegistryResultsViewModel>().View;
            ShowView(view);
        }

        private void ShowEdgeRegistryDetails()
        {
        }

        private void ShowEdgeFileDetails()
        {
        }

        /// <summary>
        /// Makes sure the view is in "ContentRegion", then asks Prism to navigate that region to
        /// it.
        /// </summary>
        private void ShowView(IView view)
        {
            // Adding only when the instance is not yet present keeps repeated clicks from putting
            // the same view into the region twice.
            if (!regionManager.Regions["ContentRegion"].Views.Contains(view))
            {
                regionManager.Regions["ContentRegion"].Add(view);
            }

            // The relative URI is the view's string form, so this navigation depends on that
            // string matching a target the region can resolve; the view was added above so the
            // region already holds it when the request runs.
            regionManager.RequestNavigate("ContentRegion", new Uri($"{view}", UriKind.Relative));
        }
    }
}

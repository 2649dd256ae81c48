/*
 * Backs the quarantine settings page: it loads quarantined items from the quarantine service into
 * an observable list and shows how many there are, with a matching "Item"/"Items" label. The
 * delete and restore commands act on the entries whose IsSelected flag is set, but only after the
 * user confirms in a dialog. After acting, they drop the selected entries from the local list and
 * publish an event so other parts can update their quarantine count. A scan-completed event whose
 * key is "ToolbarScannerModule" reloads the whole list from the service, and navigating to the
 * page recomputes the count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using MaterialDesignThemes.Wpf;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ObriNo.Infrastructure.Contracts.Services;
using ToolbarScannerModule.ViewModels.Dialog;
using ToolbarScannerModule.Views.Settings.Quarantine;

namespace ToolbarScannerModule.ViewModels.Settings.Quarantine
{
    /// <summary>
    /// Exported to MEF under the interface, so the container builds it through the constructor
    /// marked ImportingConstructor.
    /// </summary>
    [Export(typeof(IToolbarScannerQuarantineViewModel))]
    public class ToolbarScannerQuarantineViewModel : ViewModelBase, IToolbarScannerQuarantineViewModel
    {
        private readonly IQuarantineService quarantineService;
        private readonly IMainSnackbarMessageQueue messageQueue;
        private readonly IEventAggregator eventAggregator;

        private string itemsText;
        /// <summary>
        /// The IsSelected flags of these entries drive both commands; the list is replaced as a
        /// whole rather than edited, so the setter's change notification rebinds the view.
        /// </summary>
        private TrulyObservableCollection<ScanResult> scanResults;
        private int objectsFoundCount;
        private DelegateCommand deleteSelectedCommand;
        private DelegateCommand restoreSelectedCommand;
        private DelegateCommand goBackCommand;

        /// <summary>
        /// Label next to the count: exactly one gives "Item", and any other count, including zero,
        /// gives "Items" (0 gives "Items", 1 gives "Item", 4 gives "Items").
        /// </summary>
        public string ItemsText
        {
            get
            {
                return itemsText;
            }
            set
            {
                // Ordinal comparison means an identical string raises no PropertyChanged.
                if (string.Equals(itemsText, value, StringComparison.Ordinal))
                {
                    return;
                }
                itemsText = value;
                OnPropertyChanged(nameof(ItemsText));
            }
        }

        public TrulyObservableCollection<ScanResult> ScanResults
        {
            get
            {
                return scanResults;
            }
            set
            {
                if (Equals(scanResults, value))
                {
                    return;
                }
                scanResults = value;
                OnPropertyChanged(nameof(ScanResults));
            }
        }

        public int ObjectsFoundCount
        {
            get
            {
                return objectsFoundCount;
            }
            set
            {
                if (objectsFoundCount == value)
                {
                    return;
                }
                objectsFoundCount = value;
                OnPropertyChanged(nameof(ObjectsFoundCount));
            }
        }

        public DelegateCommand DeleteSelectedCommand
        {
            get
            {
                return deleteSelectedCommand;
            }
            set
            {
                if (Equals(deleteSelectedCommand, value))
                {
                    return;
                }
                deleteSelectedCommand = value;
                OnPropertyChanged(nameof(DeleteSelectedCommand));
            }
        }

        public DelegateCommand RestoreSelectedCommand
        {
            get
            {
                return restoreSelectedCommand;
            }
            set
            {
                if (Equals(restoreSelectedCommand, value))
                {
                    return;
                }
                restoreSelectedCommand = value;
                OnPropertyChanged(nameof(RestoreSelectedCommand));
            }
        }

        public DelegateCommand GoBackCommand
        {
            get
            {
                return goBackCommand;
            }
            set
            {
                if (Equals(goBackCommand, value))
                {
                    return;
                }
                goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }

        [ImportingConstructor]
        public ToolbarScannerQuarantineViewModel(IToolbarScannerQuarantineView view, IQuarantineService quarantineService, IMainSnackbarMessageQueue messageQueue, IEventAggregator eventAggregator, IRegionManager regionManager, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.quarantineService = quarantineService;
            this.messageQueue = messageQueue;
            this.eventAggregator = eventAggregator;

            // Must run before the next line, because ScanResults stays null until this call
            // assigns it and reading its Count would throw.
            GetScanResults();

            ObjectsFoundCount = ScanResults.Count;
            ItemsText = ObjectsFoundCount == 1 ? "Item" : "Items";

            DeleteSelectedCommand = new DelegateCommand(DeleteSelectedItems);
            RestoreSelectedCommand = new DelegateCommand(RestoreSelectedItems);

            // From here on, every published scan completion reaches ScanCompleted, which ignores
            // any key other than this module's.
            eventAggregator.GetEvent<ScanCompletedEvent>().Subscribe(ScanCompleted);
        }

        /// <summary>
        /// Empty selection only shows a snackbar hint; otherwise the confirmation dialog decides
        /// whether each selected item is passed to the service.
        /// </summary>
        private async void RestoreSelectedItems()
        {
            if (!ScanResults.Any(x => x.IsSelected))
            {
                messageQueue.MessageQueue.Enqueue("You must select an item to restore", "OK", () => { });
                return;
            }

            IRestoreDialogViewModel restoreDialog = ServiceLocator.Current.GetInstance<IRestoreDialogViewModel>();
            // Published before the dialog is shown, so subscribers get the Restore type before the
            // dialog appears.
            eventAggregator.GetEvent<DeleteRestoreDialogEvent>().Publish(DeleteRestoreDialogType.Restore);

            // Only a true dialog result goes on; any other result leaves both the service and the
            // list untouched.
            if ((bool)await DialogHost.Show(restoreDialog.View, "RootDialog"))
            {
                foreach (ScanResult item in ScanResults)
                {
                    if (item.IsSelected)
                    {
                        quarantineService.RestoreItem(item);
                    }
                }

                // Filters the local list instead of asking the service again; this relies on the
                // selection flags still being set after the service calls.
                RefreshScanResults();

                ObjectsFoundCount = ScanResults.Count;
                ItemsText = ObjectsFoundCount == 1 ? "Item" : "Items";

                messageQueue.MessageQueue.Enqueue("Items were restored.", "OK", () => { });

                // Lets listeners elsewhere know the number of quarantined items has changed.
                eventAggregator.GetEvent<UpdateQuarantineCountEvent>().Publish();
            }
        }

        private async void DeleteSelectedItems()
        {
            if (!ScanResults.Any(x => x.IsSelected))
            {
                messageQueue.MessageQueue.Enqueue("You must select an item to remove", "OK", () => { });
                return;
            }

            IDeleteDialogViewModel removeDialog = ServiceLocator.Current.GetInstance<IDeleteDialogViewModel>();
            eventAggregator.GetEvent<DeleteRestoreDialogEvent>().Publish(DeleteRestoreDialogType.Delete);

            if ((bool)await DialogHost.Show(removeDialog.View, "RootDialog"))
            {
                // Walks the list by index from the last entry to the first; the list itself is not
                // changed here, because the entries are removed afterwards in RefreshScanResults.
                for (int i = ScanResults.Count - 1; i >= 0; i--)
                {
                    if (ScanResults[i].IsSelected)
                    {
                        quarantineService.DeleteItem(ScanResults[i]);
                    }
                }

                RefreshScanResults();

                ObjectsFoundCount = ScanResults.Count;
                ItemsText = ObjectsFoundCount == 1 ? "Item" : "Items";

                messageQueue.MessageQueue.Enqueue("Items were deleted.", "OK", () => { });

                eventAggregator.GetEvent<UpdateQuarantineCountEvent>().Publish();
            }
        }

        /// <summary>
        /// The pair's key names the module whose scan finished; its bool value is not read here.
        /// </summary>
        private void ScanCompleted(KeyValuePair<string, bool> completedScan)
        {
            if (completedScan.Key == "ToolbarScannerModule")
            {
                GetScanResults();

                ObjectsFoundCount = ScanResults.Count;
                ItemsText = ObjectsFoundCount == 1 ? "Item" : "Items";
            }
        }

        private void GetScanResults()
        {
            // ConvertAll is a List<T> method, so GetAllItems yields a list; any element that is
            // not a ScanResult makes the cast throw InvalidCastException.
            ScanResults = new TrulyObservableCollection<ScanResult>(quarantineService.GetAllItems().ConvertAll(x => (ScanResult)x));
        }

        private void RefreshScanResults()
        {
            // Keeps only the unselected entries: with 5 entries of which 2 are selected, 3 remain,
            // and then ObjectsFoundCount is 3 and ItemsText is "Items".
            ScanResults = new TrulyObservableCollection<ScanResult>(ScanResults.Where(x => !x.IsSelected));

            ObjectsFoundCount = ScanResults.Count;
            ItemsText = ObjectsFoundCount == 1 ? "Item" : "Items";
        }

        /// <summary>
        /// Recomputes the count and label from the current list each time the page is shown; it
        /// does not reload the list from the service.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            ObjectsFoundCount = ScanResults.Count;
            ItemsText = ObjectsFoundCount == 1 ? "Item" : "Items";
        }
    }
}

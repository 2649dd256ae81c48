/*
 * Backs a browser history results view. It holds the list of history items, an icon kind string
 * for the browser, a select-all toggle and a back command. Subclasses replace HistoryResults with
 * their own browser's items and may set BrowserIconKind. CheckAllCommand sets every item's
 * IsSelected to the opposite of the current AllChecked value and then flips AllChecked.
 * GoBackCommand steps back through the navigation journal of the region named "ContentRegion".
 */
using System;
using System.Collections.Generic;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using PrivacyProtectorModule.Views.Results.History;
using Prism.Commands;
using Prism.Regions;

namespace PrivacyProtectorModule.ViewModels.Results.History
{
    public class HistoryResultsViewModelBase : ViewModelBase
    {
        private readonly IRegionManager regionManager;
        /// <summary>
        /// Set to true in the constructor and, within this class, changed only by CheckAll.
        /// Selecting or clearing single items does not update it.
        /// </summary>
        private bool _allChecked;
        private List<BrowserHistoryItem> _historyResults;
        private string _browserIconKind;
        private DelegateCommand _checkAllCommand;
        private DelegateCommand _goBackCommand;

        public bool AllChecked
        {
            get => _allChecked;
            set
            {
                if (_allChecked == value)
                    return;
                _allChecked = value;
                OnPropertyChanged(nameof(AllChecked));
            }
        }

        public string BrowserIconKind
        {
            get => _browserIconKind;
            set
            {
                // Ordinal comparison, so a value that differs only in letter case counts as a
                // change.
                if (string.Equals(_browserIconKind, value, StringComparison.Ordinal))
                    return;
                _browserIconKind = value;
                OnPropertyChanged(nameof(BrowserIconKind));
            }
        }
        
        public List<BrowserHistoryItem> HistoryResults
        {
            get => _historyResults;
            set
            {
                if (Equals(_historyResults, value))
                    return;
                _historyResults = value;
                OnPropertyChanged(nameof(HistoryResults));
            }
        }

        public DelegateCommand CheckAllCommand
        {
            get => _checkAllCommand;
            set
            {
                if (Equals(_checkAllCommand, value))
                    return;
                _checkAllCommand = value;
                OnPropertyChanged(nameof(CheckAllCommand));
            }
        }

        public DelegateCommand GoBackCommand
        {
            get => _goBackCommand;
            set
            {
                if (Equals(_goBackCommand, value))
                    return;
                _goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }
        
        public HistoryResultsViewModelBase(IBrowserHistoryResultsView view, IRegionManager regionManager, 
            ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            // HistoryResults starts as an empty list, so CheckAll can run over it before a
            // subclass fills it.
            AllChecked = true;
            HistoryResults = new List<BrowserHistoryItem>();
            BrowserIconKind = "InternetExplorer";
            CheckAllCommand = new DelegateCommand(CheckAll);
            GoBackCommand = new DelegateCommand(GoBack);
        }

        private void GoBack()
        {
            // Returns to the previous entry recorded in the navigation journal of the region named
            // ContentRegion.
            regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }
        
        /// <summary>
        /// Example with AllChecked true and three items: each item's IsSelected becomes false and
        /// AllChecked becomes false, and the next call sets all three back to true. Items are
        /// changed in place, so HistoryResults itself raises no change notification.
        /// </summary>
        private void CheckAll()
        {
            if (AllChecked)
            {
                HistoryResults.ForEach(x =>
                {
                    x.IsSelected = false;
                });
                AllChecked = false;
            }
            else
            {
                HistoryResults.ForEach(x =>
                {
                    x.IsSelected = true;
                });
                AllChecked = true;
            }
        }
    }
}

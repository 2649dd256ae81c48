/*
 * Drives a settings screen made of a list box of sections beside the Prism region
 * "SettingsContentRegion", which shows the chosen section's view. List selections arrive through
 * SelectionChangedCommand; SelectionChanged reads the first TextBlock inside the item via
 * FindVisualChildren and uses its text to pick a registered view whose ToString contains a module
 * name, then navigates to that same string as a relative Uri. ShowSettingsEvent lets other code
 * open a section by module name, and ToolbarScannerQuarantineEvent flips the back button's text
 * between "Back to Results" and "Back to Settings". That text decides whether the back item leaves
 * the settings screen or steps back inside it. OnNavigatedTo refreshes licensing state and shows
 * the auto-save snackbar until the user dismisses it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models.Settings;
using ObriNo.Business.Models.Settings.Browsers;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SettingsModule.Views;

namespace SettingsModule.ViewModels
{
    /// <summary>
    /// Exported to MEF under its interface, so the ImportingConstructor below receives every
    /// dependency from the container.
    /// </summary>
    [Export(typeof(ISettingsContentViewModel))]
    public class SettingsContentViewModel : ViewModelBase, ISettingsContentViewModel
    {
        #region Fields
        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private readonly ILicensingService licensingService;
        private readonly ISettingsService settingsService;
        private readonly IMainSnackbarMessageQueue mainSnackbarMessageQueue;
        /// <summary>
        /// Mirrors licensingService.IsLicensed; it is read once in the constructor and read again
        /// on every navigation to this view.
        /// </summary>
        private bool isActivated;
        /// <summary>
        /// Padding height for the empty list item; an unlicensed user always gets 20 more than a
        /// licensed one (320 vs 300 at construction, 170 vs 150 after navigation).
        /// </summary>
        private int emptyListBoxItemHeight;
        private string backButtonText;
        private int selectedIndex;            
        private ListBoxItem selectedItem;
        private DelegateCommand goBackCommand;
        private DelegateCommand<object> selectionChangedCommand;
        /// <summary>
        /// Keyed by the label text; only the first ListBoxItem seen for a given label is stored,
        /// and later items with the same text do not replace it.
        /// </summary>
        private Dictionary<string, ListBoxItem> listBoxItems = new Dictionary<string, ListBoxItem>();
        #endregion

        #region  Properties
        public bool IsActivated
        {
            get
            {
                return isActivated;
            }

            set
            {
                // Every setter in this region returns early on an equal value, so PropertyChanged
                // is raised only on a real change.
                if (isActivated == value)
                {
                    return;
                }

                isActivated = value;
                OnPropertyChanged();
            }
        }

        public int EmptyListBoxItemHeight
        {
            get
            {
                return emptyListBoxItemHeight;
            }

            set
            {
                if (emptyListBoxItemHeight == value)
                {
                    return;
                }

                emptyListBoxItemHeight = value;
                OnPropertyChanged();
            }
        }

        public string BackButtonText
        {
            get
            {
                return backButtonText;
            }

            set
            {
                // Ordinal comparison is case-sensitive, so ShowToolbarScannerQuarantine and
                // SelectionChanged must use the exact same casing as these literals.
                if (String.Equals(backButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                backButtonText = value;
                OnPropertyChanged();
            }
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                if (selectedIndex == value)
                {
                    return;
                }

                selectedIndex = value;
                // SelectionChanged writes 2 here after stepping back from the quarantine view, and
                // the change notification lets the binding see the new index.
                OnPropertyChanged();
            }
        }              

        public ListBoxItem SelectedItem
        {
            get { return selectedItem; }

            set
            {
                // The static object.Equals handles a null on either side, so clearing the
                // selection to null works.
                if (Equals(selectedItem, value))
                {
                    return;
                }

                selectedItem = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand GoBackCommand
        {
            get { return goBackCommand; }
            set
            {
                if (Equals(goBackCommand, value))
                {
                    return;
                }

                goBackCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<object> SelectionChangedCommand
        {
            get { return selectionChangedCommand; }
            set
            {
                if (Equals(selectionChangedCommand, value))
                {
                    return;
                }

                selectionChangedCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructors
        [ImportingConstructor]
        public SettingsContentViewModel(ISettingsContentView view, IEventAggregator eventAggregator, IRegionManager regionManager, ILicensingService licensingService,
            ISettingsService settingsService, IMainSnackbarMessageQueue mainSnackbarMessageQueue, ILoggingService loggingService, IApiService apiService)
            : base(view, loggingService, apiService)
        {
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.licensingService = licensingService;
            this.settingsService = settingsService;
            this.mainSnackbarMessageQueue = mainSnackbarMessageQueue;

            // These heights last only until the first OnNavigatedTo, which replaces them with 150
            // or 170.
            IsActivated = licensingService.IsLicensed;
            EmptyListBoxItemHeight = this.IsActivated ? 300 : 320;

            BackButtonText = "Back to Results";
            GoBackCommand = new DelegateCommand(this.GoBack);
            SelectionChangedCommand = new DelegateCommand<object>(this.SelectionChanged);

            // ShowSettings uses Prism's default weak subscription, whereas the quarantine handler
            // below passes true to keep this instance alive as long as the event holds it.
            eventAggregator.GetEvent<ShowSettingsEvent>().Subscribe(this.ShowSettings);
            eventAggregator.GetEvent<ToolbarScannerQuarantineEvent>().Subscribe(this.ShowToolbarScannerQuarantine, true);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Toggles between the two back texts; any other value is left unchanged. Trace: "Back to
        /// Results" becomes "Back to Settings" when the event fires, and selecting that item
        /// publishes the same event, which this handler turns back into "Back to Results".
        /// </summary>
        void ShowToolbarScannerQuarantine()
        {
            if (BackButtonText == "Back to Results")
            {
                BackButtonText = "Back to Settings";
            }
            else if (BackButtonText == "Back to Settings")
            {
                BackButtonText = "Back to Results";
            }            
        }

        /// <summary>
        /// Names other than the three cases do nothing; for a matched name, First throws
        /// InvalidOperationException if no view in the region has that name in its ToString.
        /// </summary>
        void ShowSettings(string moduleName)
        {
            switch (moduleName)
            {
                case "PrivacyProtectorModule":
                    // The matched view's ToString result serves both as the search key and as the
                    // relative Uri passed to RequestNavigate.
                    var privacyView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v => v.ToString().Contains("PrivacyProtectorModule"));
                    this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(privacyView.ToString(), UriKind.Relative));
                    break;

                case "SpeedBoosterModule":
                    var optimizerView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v=> v.ToString().Contains("SpeedBoosterModule"));
                    this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(optimizerView.ToString(), UriKind.Relative));
                    break;

                case "ToolbarScannerModule":
                    var toolbarScanner = this.regionManager.Regions["SettingsContentRegion"].Views.First(v => v.ToString().Contains("ToolbarScannerModule"));
                    this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(toolbarScanner.ToString(), UriKind.Relative));
                    break;
                    
            }
        }

        /// <summary>
        /// Prism calls this on every navigation to the view, so the licensing state and the
        /// snackbar check run each time, not just once.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Used for refreshing the Activate Desktop Guardian button.
            this.IsActivated = this.licensingService.IsLicensed;

            // Used for adjusting the empty space in the list box.
            this.EmptyListBoxItemHeight = this.IsActivated ? 150 : 170;

            // Used for saving the Snackbar message.
            var snackbarSettings = this.settingsService.GetSettingsForType<SnackbarMessageSettings>();
            // The message is queued again on every navigation until the user presses the action
            // button, whose callback sets the flag on the same captured settings instance and
            // saves it.
            if (!snackbarSettings.SaveSettingsMessageDismissed)
            {
                this.mainSnackbarMessageQueue.MessageQueue.Enqueue("Settings Are Saved Automatically.", "DO NOT SHOW AGAIN",
                    () =>
                    {
                        snackbarSettings.SaveSettingsMessageDismissed = true;
                        this.settingsService.SaveSettingsForType(snackbarSettings);
                    });
            }
        }

        private void GoBack()
        {
            // Uses the journal of the outer ContentRegion, so this leaves the settings screen
            // instead of moving between settings sections.
            this.regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }

        private void SelectionChanged(object item)
        {
            // The first TextBlock found depth-first is treated as the item's label; if there is
            // none, the selection is ignored.
            var itemContent = this.FindVisualChildren<TextBlock>(item as ListBoxItem).FirstOrDefault();
            if (itemContent != null)
            {
                // The check keeps Add from throwing ArgumentException when an item with the same
                // label is selected again.
                if (!this.listBoxItems.ContainsKey(itemContent.Text))
                {
                    this.listBoxItems.Add(itemContent.Text, item as ListBoxItem);
                }

                // Labels must match these literals exactly; any other text falls through and
                // nothing happens.
                switch (itemContent.Text)
                {
                    case "General Settings":
                        var settingsView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v => v.ToString().Contains("GeneralSettings"));
                        this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(settingsView.ToString(), UriKind.Relative));
                        break;

                    // SaveSettingsEvent is published before leaving, so subscribers can store
                    // their settings while their views still exist; the snackbar's action does
                    // nothing.
                    case "Back to Results":
                        this.eventAggregator.GetEvent<SaveSettingsEvent>().Publish();
                        this.regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
                        this.mainSnackbarMessageQueue.MessageQueue.Enqueue("Your Settings Have Been Saved and Will Take Effect on the Next Scan.", "OK", () => { return; });
                        break;

                    // Publishing here also runs this instance's own ShowToolbarScannerQuarantine,
                    // flipping the text back to "Back to Results" before the settings region steps
                    // back one entry.
                    case "Back to Settings":
                        this.eventAggregator.GetEvent<ToolbarScannerQuarantineEvent>().Publish();
                        this.regionManager.Regions["SettingsContentRegion"].NavigationService.Journal.GoBack();
                        this.SelectedIndex = 2;
                        break;

                    case "Scheduler":
                        var mainView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v => v.ToString().Contains("MainModule"));
                        this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(mainView.ToString(), UriKind.Relative));
                        break;
                        
                    case "Adware Cleanup":
                        var toolbarView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v => v.ToString().Contains("ToolbarScannerModule"));
                        this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(toolbarView.ToString(), UriKind.Relative));
                        break;

                    case "System Cleanup":
                        var optimizerView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v=> v.ToString().Contains("SpeedBoosterModule"));
                        this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(optimizerView.ToString(), UriKind.Relative));
                        break;

                    case "Browser Cleanup":
                        var privacyView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v => v.ToString().Contains("PrivacyProtectorModule"));
                        this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(privacyView.ToString(), UriKind.Relative));
                        break;
                        
                    // Requires both substrings, so only a MainModule view whose name also contains
                    // "Restore" is chosen.
                    case "Restore Center":
                        var restoreCenterView = this.regionManager.Regions["SettingsContentRegion"].Views.First(v =>
                                                                                                        v.ToString().Contains("MainModule")
                                                                                                     && v.ToString().Contains("Restore"));
                        this.regionManager.RequestNavigate("SettingsContentRegion", new Uri(restoreCenterView.ToString(), UriKind.Relative));
                        break;

                }
            }
        }

        /// <summary>
        /// PrivacyProtectorSettings is saved with its current values, not its defaults; the
        /// browser, registry, optimizer and toolbar settings after it are overwritten with
        /// defaults, and the snackbar confirms.
        /// </summary>
        private void RestoreDefaultSettings()
        {
            // the settings are lazy loaded (what is currently visible), so we need to save them to XML
            this.settingsService.SaveSettingsForType(this.settingsService.GetSettingsForType<PrivacyProtectorSettings>());

            this.settingsService.SaveSettingsForType(this.settingsService.GetDefaultSettingsForType<PrivacyProtectorChromeSettings>());
            this.settingsService.SaveSettingsForType(this.settingsService.GetDefaultSettingsForType<PrivacyProtectorEdgeSettings>());
            this.settingsService.SaveSettingsForType(this.settingsService.GetDefaultSettingsForType<PrivacyProtectorFirefoxSettings>());
            this.settingsService.SaveSettingsForType(this.settingsService.GetDefaultSettingsForType<PrivacyProtectorInternetExplorerSettings>());
            this.settingsService.SaveSettingsForType(this.settingsService.GetDefaultSettingsForType<RegistryScannerSettings>());
            this.settingsService.SaveSettingsForType(this.settingsService.GetDefaultSettingsForType<SystemOptimizerSettings>());            
            this.settingsService.SaveSettingsForType(this.settingsService.GetDefaultSettingsForType<ToolbarScannerSettings>());

            this.mainSnackbarMessageQueue.MessageQueue.Enqueue("Default settings have been restored", "OK", () => { return; });
        }

        //Creates a List of all the Visual Children of the ListBoxItems in the view (This allows for the extraction of any search result)
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth-first and lazy: a child of type T is yielded without searching below it, and
            // any other child is searched recursively. For example, a Grid holding two TextBlocks
            // yields both in order, and FirstOrDefault in SelectionChanged stops after the first
            // one.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child != null && child is T)
                    yield return (T)child;
                else
                {
                    var childOfChild = this.FindVisualChildren<T>(child);
                    if (childOfChild != null)
                        foreach (var subchild in childOfChild)
                            yield return subchild;
                }
            }
        }
        #endregion
    }
}

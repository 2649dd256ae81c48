/*
 * Stores each scan's results and the settings that scan reads, and shares them with the rest of
 * the app through MEF. The constructor fills everything once. After that, each StartNewScanEvent
 * runs Reset again, so every scan starts with empty result lists and settings read fresh from
 * ISettingsService. The result and settings setters raise PropertyChanged only when the new value
 * differs from the old one. TotalIssuesFound instead publishes its value through the event
 * aggregator on every set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using ObriNo.Business.Models.Settings;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using ObriNo.Business.Models.Settings.Browsers;

namespace ScannerService
{
    [Export(typeof(IScannerService))]
    public class ScannerService : IScannerService, INotifyPropertyChanged
    {
        #region fields

        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Source of every settings object. Reset reads all eight settings from it, so it must be
        /// assigned before the constructor's first Reset call.
        /// </summary>
        private readonly ISettingsService settingsService;

        /// <summary>
        /// Backing value for TotalIssuesFound. Reset writes it directly, so zeroing it publishes no
        /// ObjectFoundCountIncrementEvent.
        /// </summary>
        private int totalIssuesFound;

        private List<IRegistryScanResult> registryCleanerScanResults;
        private List<IScanResult> privacyProtectorScanResults;
        private List<IScanResult> speedBoosterScanResults;
        private List<IScanResult> toolbarRemoverScanResults;
        /// <summary>
        /// Reset never touches this field, unlike the four result lists. It keeps whatever was last
        /// assigned across scans and is null until something sets it.
        /// </summary>
        private TempFilesSearchResult tempFilesSearchResult;
        /// <summary>
        /// Settings are held as object, so readers must cast them back to the type Reset requested,
        /// e.g. RegistryScannerSettings for this field.
        /// </summary>
        private object registryScannerSettings;
        private object privacyProtectorSettings;
        private object systemOptimizerSettings;
        private object toolbarScannerSettings;
        private object privacyProtectorChromeSettings;
        private object privacyProtectorEdgeSettings;
        private object privacyProtectorFirefoxSettings;
        private object privacyProtectorInternetExplorerSettings;

        #endregion

        #region properties

        public int TotalIssuesFound
        {
            get { return totalIssuesFound; }
            // Every assignment publishes, even when the value is unchanged, and the payload is the
            // new total rather than the step. For example, going from 4 to 5 sends 5. No
            // PropertyChanged is raised for this property.
            set
            {
                totalIssuesFound = value;

                //! send message to update total found files count in UI real time
                eventAggregator.GetEvent<ObjectFoundCountIncrementEvent>().Publish(value);
            }
        }

        public List<IRegistryScanResult> RegistryCleanerScanResults
        {
            get { return registryCleanerScanResults; }
            set
            {
                // List<T> does not override Equals, so this compares references. Assigning the
                // same list does nothing, while any other list, even an empty one replacing an
                // empty one, is stored and raises PropertyChanged.
                if (Equals(registryCleanerScanResults, value)) return;
                registryCleanerScanResults = value;
                OnPropertyChanged("RegistryCleanerScanResults");
            }
        }

        public List<IScanResult> PrivacyProtectorScanResults
        {
            get { return privacyProtectorScanResults; }
            set
            {
                if (Equals(privacyProtectorScanResults, value)) return;
                privacyProtectorScanResults = value;
                OnPropertyChanged("PrivacyProtectorScanResults");
            }
        }

        public List<IScanResult> SpeedBoosterScanResults
        {
            get { return speedBoosterScanResults; }
            set
            {
                if (Equals(speedBoosterScanResults, value)) return;
                speedBoosterScanResults = value;
                OnPropertyChanged("SpeedBoosterScanResults");
            }
        }

        public List<IScanResult> ToolbarRemoverScanResults
        {
            get { return toolbarRemoverScanResults; }
            set
            {
                if (Equals(toolbarRemoverScanResults, value)) return;
                toolbarRemoverScanResults = value;
                OnPropertyChanged("ToolbarRemoverScanResults");
            }
        }

        public TempFilesSearchResult TempFilesSearchResult
        {
            get { return tempFilesSearchResult; }
            set
            {
                // Uses the result type's own Equals if it overrides one. Assigning null when the
                // field is already null counts as equal and raises nothing.
                if (Equals(tempFilesSearchResult, value)) return;
                tempFilesSearchResult = value;
                OnPropertyChanged("TempFilesSearchResult");
            }
        }

        public object RegistryScannerSettings
        {
            get { return registryScannerSettings; }
            set
            {
                // object.Equals checks references first, then nulls, then the stored object's
                // Equals. A settings object that compares equal to the current one leaves the
                // field and its listeners untouched.
                if (Equals(registryScannerSettings, value)) return;
                registryScannerSettings = value;
                OnPropertyChanged("RegistryScannerSettings");
            }
        }

        public object PrivacyProtectorSettings
        {
            get { return privacyProtectorSettings; }
            set
            {
                if (Equals(privacyProtectorSettings, value)) return;
                privacyProtectorSettings = value;
                OnPropertyChanged("PrivacyProtectorSettings");
            }
        }

        public object SystemOptimizerSettings
        {
            get { return systemOptimizerSettings; }
            set
            {
                if (Equals(systemOptimizerSettings, value)) return;
                systemOptimizerSettings = value;
                OnPropertyChanged("SystemOptimizerSettings");
            }
        }

        public object ToolbarScannerSettings
        {
            get { return toolbarScannerSettings; }
            set
            {
                if (Equals(toolbarScannerSettings, value)) return;
                toolbarScannerSettings = value;
                OnPropertyChanged("ToolbarScannerSettings");
            }
        }

        public object PrivacyProtectorChromeSettings
        {
            get { return privacyProtectorChromeSettings; }
            set
            {
                if (Equals(privacyProtectorChromeSettings, value)) return;
                privacyProtectorChromeSettings = value;
                OnPropertyChanged("PrivacyProtectorChromeSettings");
            }
        }

        public object PrivacyProtectorEdgeSettings
        {
            get { return privacyProtectorEdgeSettings; }
            set
            {
                if (Equals(privacyProtectorEdgeSettings, value)) return;
                privacyProtectorEdgeSettings = value;
                OnPropertyChanged("PrivacyProtectorEdgeSettings");
            }
        }

        public object PrivacyProtectorFirefoxSettings
        {
            get { return privacyProtectorFirefoxSettings; }
            set
            {
                if (Equals(privacyProtectorFirefoxSettings, value)) return;
                privacyProtectorFirefoxSettings = value;
                OnPropertyChanged("PrivacyProtectorFirefoxSettings");
            }
        }

        public object PrivacyProtectorInternetExplorerSettings
        {
            get { return privacyProtectorInternetExplorerSettings; }
            set
            {
                if (Equals(privacyProtectorInternetExplorerSettings, value)) return;
                privacyProtectorInternetExplorerSettings = value;
                OnPropertyChanged("PrivacyProtectorInternetExplorerSettings");
            }
        }

        #endregion

        #region constructor

        [ImportingConstructor]
        public ScannerService(IEventAggregator eventAggregator, ISettingsService settingsService)
        {
            this.eventAggregator = eventAggregator;
            this.settingsService = settingsService;

            // Runs before subscribing, so results and settings are ready as soon as the service is
            // created, not only after the first scan event.
            Reset();

            //! subscribe for new scan event
            eventAggregator.GetEvent<StartNewScanEvent>().Subscribe((obj) =>
            {
                Reset();
            });
        }

        #endregion

        /// <summary>
        /// Reset scan values before new scan start
        /// </summary>
        public void Reset()
        {
            // Reset is public, so callers may also run it on their own. It replaces the lists
            // instead of clearing them, so anyone still holding an old list keeps the previous
            // scan's items.
            totalIssuesFound = 0;
            // Each new list is a different reference, so all four setters always raise
            // PropertyChanged here.
            RegistryCleanerScanResults = new List<IRegistryScanResult>();
            PrivacyProtectorScanResults = new List<IScanResult>();
            SpeedBoosterScanResults = new List<IScanResult>();
            ToolbarRemoverScanResults = new List<IScanResult>();

            //! reread setttings before scan
            RegistryScannerSettings = settingsService.GetSettingsForType<RegistryScannerSettings>();
            // Each call replaces the stored object with what the settings service returns now, so
            // settings saved since the last scan take effect.
            PrivacyProtectorSettings = settingsService.GetSettingsForType<PrivacyProtectorSettings>();
            SystemOptimizerSettings = settingsService.GetSettingsForType<SystemOptimizerSettings>();
            ToolbarScannerSettings = settingsService.GetSettingsForType<ToolbarScannerSettings>();
            PrivacyProtectorChromeSettings = settingsService.GetSettingsForType<PrivacyProtectorChromeSettings>();
            PrivacyProtectorEdgeSettings = settingsService.GetSettingsForType<PrivacyProtectorEdgeSettings>();
            PrivacyProtectorFirefoxSettings = settingsService.GetSettingsForType<PrivacyProtectorFirefoxSettings>();
            PrivacyProtectorInternetExplorerSettings = settingsService.GetSettingsForType<PrivacyProtectorInternetExplorerSettings>();
        }

        #region NotifyPropertyChanged

        #region impl

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public virtual void OnPropertyChanged(string propertyName) 
        { 
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            
            if (handler != null) 
            { 
                handler(this, new PropertyChangedEventArgs(propertyName));
            } 
        } 
        #endregion
    }
}

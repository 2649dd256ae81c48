/*
 * Holds the Chrome switches for the privacy protector: a master switch plus history, cookie and
 * cache scans, each raising PropertyChanged when it changes. When Json.NET reads these settings, a
 * missing switch is populated with true through its setter, so that also raises PropertyChanged. A
 * new instance built in code starts with all four false.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObriNo.Business.Models.Settings.Browsers
{
    public class PrivacyProtectorChromeSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields start false; only JSON population or an explicit assignment makes them
        /// true.
        /// </summary>
        private bool _isEnabled;
        private bool _historyScanEnabled;
        private bool _cookieScanEnabled;
        private bool _cacheScanEnabled;

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // An unchanged value returns early, so no notification is raised for it.
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HistoryScanEnabled
        {
            get { return _historyScanEnabled; }
            set
            {
                if (_historyScanEnabled == value)
                    return;

                _historyScanEnabled = value;
                OnPropertyChanged(nameof(HistoryScanEnabled));
            }
        }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool CookieScanEnabled
        {
            get { return _cookieScanEnabled; }
            set
            {
                // The field is stored before the event is raised, so handlers that read the
                // property see the new value.
                if (_cookieScanEnabled == value)
                    return;
                _cookieScanEnabled = value;
                OnPropertyChanged(nameof(CookieScanEnabled));
            }
        }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool CacheScanEnabled
        {
            get { return _cacheScanEnabled; }
            set
            {
                if (_cacheScanEnabled == value)
                    return;

                _cacheScanEnabled = value;
                OnPropertyChanged(nameof(CacheScanEnabled));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is read once into a local, so the null check and the invocation use the
            // same delegate even if a subscriber detaches meanwhile.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

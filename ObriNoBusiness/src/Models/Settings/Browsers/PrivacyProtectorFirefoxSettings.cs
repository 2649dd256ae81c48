/*
 * Holds the Firefox switches for the privacy protector: one master switch plus history, cookie and
 * cache scans, with PropertyChanged raised only when a value really changes. During Json.NET
 * deserialization, any switch the JSON leaves out is set to true through its setter and so also
 * fires the event. An instance created in code has all four switches false.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObriNo.Business.Models.Settings.Browsers
{
    public class PrivacyProtectorFirefoxSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// These fields begin false; nothing here links the three scan switches to IsEnabled.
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
                // Equal values exit early, so setting a switch to what it already holds raises
                // nothing.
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
                // The comparison guards the store, and the store precedes the notification so
                // handlers read the updated value.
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
            // Copying the event to a local ensures the null check and the call see the same
            // handler list.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

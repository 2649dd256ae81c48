/*
 * Holds the Edge switches for the privacy protector: a master switch and separate history, cookie
 * and cache scans, each announcing a real change through PropertyChanged. Json.NET fills any
 * switch absent from the JSON with true by calling the setter, which then raises the event because
 * the field started false. Built with new, all four switches are false.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObriNo.Business.Models.Settings.Browsers
{
    public class PrivacyProtectorEdgeSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// All four fields default to false; true comes only from JSON population or assignment.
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
                // Assigning the value already held returns here, so subscribers are not notified
                // of a non-change.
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
                // Same guard as the other setters: compare first, then store, then notify.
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
            // A local copy of the event is checked and invoked, so both steps use one delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

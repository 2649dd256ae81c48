/*
 * Holds the on/off switches for the system optimizer and raises PropertyChanged whenever one of
 * them actually changes. When Json.NET reads the settings, any switch missing from the text is
 * populated through the setter with its DefaultValue of true. A plain new instance starts with
 * every switch false, because DefaultValue does not set the field.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObriNo.Business.Models.Settings
{
    public class SystemOptimizerSettings : INotifyPropertyChanged
    {
        private bool _isEnabled;
        private bool _tempFileScanEnabled;
        private bool _fileSystemScanEnabled;

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Assigning the current value returns here without raising PropertyChanged, so
                // repeated assignments cause no extra notifications.
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool TempFileScanEnabled
        {
            get { return _tempFileScanEnabled; }
            set
            {
                if (_tempFileScanEnabled == value)
                    return;

                _tempFileScanEnabled = value;
                OnPropertyChanged(nameof(TempFileScanEnabled));
            }
        }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool FileSystemScanEnabled
        {
            get { return _fileSystemScanEnabled; }
            set
            {
                if (_fileSystemScanEnabled == value)
                    return;

                _fileSystemScanEnabled = value;
                OnPropertyChanged(nameof(FileSystemScanEnabled));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the event once into a local means the null check and the call see the same
            // handler list.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds the toolbar scanner's switches and the quarantine delete interval, and raises
 * PropertyChanged whenever a value actually changes. Unlike most settings classes here, no
 * JsonProperty attribute asks Json.NET to populate the DefaultValue. With Json.NET's default
 * handling, a value missing from the JSON therefore stays false or 0. The DefaultValue attributes
 * take effect only if the serializer is configured to populate defaults, and a new instance starts
 * with every value false or 0.
 */
using System.ComponentModel;

namespace ObriNo.Business.Models.Settings
{
    public class ToolbarScannerSettings : Optimizer.Infrastructure.Contracts.Settings.IToolbarScannerSettings, INotifyPropertyChanged
    {
        private bool _isEnabled;
        private bool _fileSystemScanEnabled;
        private bool _registryScanEnabled;
        private bool _quickScanMode;
        private bool _fullScanMode;
        private bool _scheduledTaskScanEnabled;
        private bool _autoDeleteQuarantine;
        private int _deleteInterval;

        [DefaultValue(true)]
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Every setter returns early on an unchanged value, so PropertyChanged fires only
                // on a real change.
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        [DefaultValue(true)]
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

        [DefaultValue(true)]
        public bool RegistryScanEnabled
        {
            get { return _registryScanEnabled; }
            set
            {
                if (_registryScanEnabled == value)
                    return;

                _registryScanEnabled = value;
                OnPropertyChanged(nameof(RegistryScanEnabled));
            }
        }

        /// <summary>
        /// Nothing keeps QuickScanMode and FullScanMode exclusive: both can be true or both false
        /// at once, and setting one does not clear the other.
        /// </summary>
        [DefaultValue(true)]
        public bool QuickScanMode
        {
            get { return _quickScanMode; }
            set
            {
                if (_quickScanMode == value)
                    return;

                _quickScanMode = value;
                OnPropertyChanged(nameof(QuickScanMode));
            }
        }

        [DefaultValue(false)]
        public bool FullScanMode
        {
            get { return _fullScanMode; }
            set
            {
                if (_fullScanMode == value)
                    return;

                _fullScanMode = value;
                OnPropertyChanged(nameof(FullScanMode));
            }
        }

        [DefaultValue(true)]
        public bool ScheduledTaskScanEnabled
        {
            get { return _scheduledTaskScanEnabled; }
            set
            {
                if (_scheduledTaskScanEnabled == value)
                    return;

                _scheduledTaskScanEnabled = value;
                OnPropertyChanged(nameof(ScheduledTaskScanEnabled));
            }
        }

        [DefaultValue(true)]
        public bool AutoDeleteQuarantine
        {
            get { return _autoDeleteQuarantine; }
            set
            {
                if (_autoDeleteQuarantine == value)
                    return;

                _autoDeleteQuarantine = value;
                OnPropertyChanged(nameof(AutoDeleteQuarantine));
            }
        }

        /// <summary>
        /// No range check is made, so any int, including a negative one, is stored and announced.
        /// </summary>
        [DefaultValue(0)]
        public int DeleteInterval
        {
            get { return _deleteInterval; }
            set
            {
                if (_deleteInterval == value)
                    return;

                _deleteInterval = value;
                OnPropertyChanged(nameof(DeleteInterval));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can override the notification; the handler is read into a local
        /// once so the null check and the call use the same delegate.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

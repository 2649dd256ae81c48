/*
 * Describes a general scan finding that may stand for a file or a registry entry. It holds the
 * path, threat name, severity text, time stamp, repair action, recursive-repair flag, scan type,
 * registry view, value name and data, file hash and an arbitrary internal object. Each setter
 * drops a write equal to the current value and otherwise raises PropertyChanged, so a bound list
 * updates when, for example, the user selects the item or the scan is cancelled.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;

namespace ObriNo.Business.Models
{
    public class ScanResult : IScanResult, INotifyPropertyChanged
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // An early return on an unchanged value means listeners hear only about real
                // changes.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        private string _path;
        public string Path
        {
            get => _path;
            set
            {
                // The comparison is ordinal and case-sensitive, so C:\Temp and c:\temp count as
                // different paths, and the second write raises a notification.
                if (string.Equals(_path, value, StringComparison.Ordinal))
                    return;
                _path = value;
                OnPropertyChanged(nameof(Path));
            }
        }
        private string _threatName;
        public string ThreatName
        {
            get => _threatName;
            set
            {
                if (string.Equals(_threatName, value, StringComparison.Ordinal))
                    return;
                _threatName = value;
                OnPropertyChanged(nameof(ThreatName));
            }
        }
        private string _severityString;
        public string SeverityString
        {
            get => _severityString;
            set
            {
                if (string.Equals(_severityString, value, StringComparison.Ordinal))
                    return;
                _severityString = value;
                OnPropertyChanged(nameof(SeverityString));
            }
        }
        private DateTime _timeStamp;
        public DateTime TimeStamp
        {
            get => _timeStamp;
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs just in
                // DateTimeKind is treated as unchanged and raises no notification.
                if (Equals(_timeStamp, value))
                    return;
                _timeStamp = value;
                OnPropertyChanged(nameof(TimeStamp));
            }
        }
        private bool _cancelled;
        public bool Cancelled
        {
            get => _cancelled;
            set
            {
                if (_cancelled == value)
                    return;
                _cancelled = value;
                OnPropertyChanged(nameof(Cancelled));
            }
        }
        private bool _recursiveRepair;
        public bool RecursiveRepair
        {
            get => _recursiveRepair;
            set
            {
                if (_recursiveRepair == value)
                    return;
                _recursiveRepair = value;
                OnPropertyChanged(nameof(RecursiveRepair));
            }
        }
        private string _repairAction;
        public string RepairAction
        {
            get => _repairAction;
            set
            {
                if (string.Equals(_repairAction, value, StringComparison.Ordinal))
                    return;
                _repairAction = value;
                OnPropertyChanged(nameof(RepairAction));
            }
        }
        private ScanType _type;
        public ScanType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                    return;
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }
        private RegistryView _registryView;
        public RegistryView RegistryView
        {
            get => _registryView;
            set
            {
                if (_registryView == value)
                    return;
                _registryView = value;
                OnPropertyChanged(nameof(RegistryView));
            }
        }
        private string _valueName;
        public string ValueName
        {
            get => _valueName;
            set
            {
                if (string.Equals(_valueName, value, StringComparison.Ordinal))
                    return;
                _valueName = value;
                OnPropertyChanged(nameof(ValueName));
            }
        }
        private object _valueData;
        public object ValueData
        {
            get => _valueData;
            set
            {
                // object.Equals calls the current value's Equals, so strings and boxed numbers
                // match by value and other objects by reference unless their type overrides
                // Equals; two nulls count as equal.
                if (Equals(_valueData, value))
                    return;
                _valueData = value;
                OnPropertyChanged(nameof(ValueData));
            }
        }
        private string _fileHash;
        public string FileHash
        {
            get => _fileHash;
            set
            {
                if (string.Equals(_fileHash, value, StringComparison.Ordinal))
                    return;
                _fileHash = value;
                OnPropertyChanged(nameof(FileHash));
            }
        }
        private object _internalObject;
        public object InternalObject
        {
            get => _internalObject;
            set
            {
                // Uses the same equality rule as ValueData, so assigning the same instance again
                // raises no notification.
                if (Equals(_internalObject, value))
                    return;
                _internalObject = value;
                OnPropertyChanged(nameof(InternalObject));
            }
        }
        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of serialized copies of the
        /// result.
        /// </summary>
        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The local copy guards against the last handler being removed between the null check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

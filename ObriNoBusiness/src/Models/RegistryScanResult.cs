/*
 * Describes a registry scan finding without parsing anything itself. Callers set the hive, view,
 * hive-relative key, parent, leaf name, value name, data, value kind and scan type, plus selection
 * and cancellation flags. Every setter ignores an unchanged value and otherwise raises
 * PropertyChanged so bound views refresh, for example when the user ticks IsSelected.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace ObriNo.Business.Models
{
    public class RegistryScanResult : IRegistryScanResult, INotifyPropertyChanged
    {
        private bool _cancelled;
        public bool Cancelled
        {
            get => _cancelled;
            set
            {
                // Returning on an equal value avoids notifying listeners, and any refresh they do,
                // when nothing changed; all setters here do this.
                if (_cancelled == value)
                    return;
                _cancelled = value;
                OnPropertyChanged(nameof(Cancelled));
            }
        }
        private RegistryScanType _scanType;
        public RegistryScanType ScanType
        {
            get => _scanType;
            set
            {
                if (_scanType == value)
                    return;
                _scanType = value;
                OnPropertyChanged(nameof(ScanType));
            }
        }
        private RegistryHive _hive;
        public RegistryHive Hive
        {
            get => _hive;
            set
            {
                if (_hive == value)
                    return;
                _hive = value;
                OnPropertyChanged(nameof(Hive));
            }
        }
        private RegistryView _view;
        public RegistryView View
        {
            get => _view;
            set
            {
                if (_view == value)
                    return;
                _view = value;
                OnPropertyChanged(nameof(View));
            }
        }
        private string _key;
        public string Key
        {
            get => _key;
            set
            {
                // Strings compare ordinally, so a change in letter case alone still counts as a
                // change and notifies.
                if (string.Equals(_key, value, StringComparison.Ordinal))
                    return;
                _key = value;
                OnPropertyChanged(nameof(Key));
            }
        }
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        private string _parent;
        public string Parent
        {
            get => _parent;
            set
            {
                if (string.Equals(_parent, value, StringComparison.Ordinal))
                    return;
                _parent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }
        private string _value;
        public string Value
        {
            get => _value;
            set
            {
                if (string.Equals(_value, value, StringComparison.Ordinal))
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        private object _data;
        public object Data
        {
            get => _data;
            set
            {
                // object.Equals defers to the stored object's Equals, so strings and boxed numbers
                // match by value and other objects by reference; two nulls count as equal.
                if (Equals(_data, value))
                    return;
                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }
        private RegistryValueKind _valueKind;
        public RegistryValueKind ValueKind
        {
            get => _valueKind;
            set
            {
                if (_valueKind == value)
                    return;
                _valueKind = value;
                OnPropertyChanged(nameof(ValueKind));
            }
        }
        private bool _isSelected;
        public bool IsSelected {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Marked NonSerialized on its field so event subscribers are left out when the result is
        /// serialized.
        /// </summary>
        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the event into a local means a handler removed concurrently after the null
            // check cannot cause a NullReferenceException; being virtual lets subclasses change
            // how notifications go out.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

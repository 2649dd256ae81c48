/*
 * Describes one registry key or value found by a scan, and tells bound views when any of its
 * fields changes. The constructor splits a RegistryKey's full name into hive, parent path, leaf
 * name and hive-relative key, and it keeps the value name and the value data as text. Each
 * property setter ignores a value equal to the current one and otherwise raises PropertyChanged
 * through OnPropertyChanged. OpenKey later rebuilds a live key from Hive, View and Key.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using Microsoft.Win32;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;

namespace ObriNo.Business.Models
{
    public class RegistryKeyScanResult : IRegistryScanResult, INotifyPropertyChanged
    {
        private bool _cancelled;
        public bool Cancelled
        {
            get => _cancelled;
            set
            {
                // An equal value returns early, so listeners hear only about real changes; every
                // setter below follows the same pattern.
                if (_cancelled == value)
                    return;
                _cancelled = value;
                OnPropertyChanged(nameof(Cancelled));
            }
        }
        private ScannerCategories _scanCategory;
        public ScannerCategories ScanCategory
        {
            get => _scanCategory;
            set
            {
                if (_scanCategory == value)
                    return;
                _scanCategory = value;
                OnPropertyChanged(nameof(ScanCategory));
            }
        }
        private string _key;
        public string Key
        {
            get => _key;
            set
            {
                // The comparison is ordinal, so a key that differs only in letter case still
                // counts as a change and raises a notification.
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
                // object.Equals defers to the stored object's Equals, so the strings the
                // constructor stores compare by content, while other objects compare by reference
                // unless their type overrides Equals.
                if (Equals(_data, value))
                    return;
                _data = value;
                OnPropertyChanged(nameof(Data));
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
        /// <summary>
        /// valueName and valueData are optional; a null key, or a key with a null or empty name,
        /// throws before any parsing.
        /// </summary>
        public RegistryKeyScanResult(RegistryKey key, string valueName = default, object valueData = default)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (string.IsNullOrEmpty(key.Name))
                throw new ArgumentException(nameof(key));
            Key = key.Name;
            // Example: for HKEY_CURRENT_USER\Software\Vendor\App the first backslash is at index
            // 17 and the last at 33. This gives Name App, Parent Software\Vendor, root
            // HKEY_CURRENT_USER and, finally, Key Software\Vendor\App.
            var lastSlashIndex = Key.LastIndexOf("\\", StringComparison.Ordinal);
            var firstSlashIndex = Key.IndexOf("\\", StringComparison.Ordinal);
            Name = Key.Substring(lastSlashIndex + 1);
            // The Parent length is the total length minus the root and its separator, minus the
            // leaf, minus the separator before the leaf: 37 - 18 - 3 - 1 = 15 in that example. A
            // key directly under its hive, or the hive itself, has an empty Parent.
            Parent = lastSlashIndex > firstSlashIndex ? Key.Substring(firstSlashIndex + 1, Key.Length - Key.Substring(0, firstSlashIndex + 1).Length - Key.Substring(lastSlashIndex + 1).Length - 1) : string.Empty;
            var root = firstSlashIndex < 0 ? Key : Key.Substring(0, firstSlashIndex);
            Hive = ParseHiveFolderName(root);
            // Key is overwritten to drop the root and its separator, which leaves a path relative
            // to Hive, as OpenKey needs; for the hive itself that path is empty.
            Key = firstSlashIndex < 0 ? string.Empty : Key.Substring(root.Length + 1);
            View = key.View;
            Value = valueName;

            // Data keeps the value's ToString text rather than the original object, except for
            // binary and multi-string data, which keep their array; a null valueData leaves Data null.
            if (valueData != null)
                Data = valueData is Array ? valueData : valueData.ToString();
        }

        /// <summary>
        /// Matches the root against the seven predefined hive names without regard to case; any
        /// other root throws ArgumentException.
        /// </summary>
        private static RegistryHive ParseHiveFolderName(string root)
        {
            if (root.ToUpper().Equals("HKEY_CLASSES_ROOT"))
                return RegistryHive.ClassesRoot;

            if (root.ToUpper().Equals("HKEY_LOCAL_MACHINE"))
                return RegistryHive.LocalMachine;

            if (root.ToUpper().Equals("HKEY_CURRENT_CONFIG"))
                return RegistryHive.CurrentConfig;

            if (root.ToUpper().Equals("HKEY_USERS"))
                return RegistryHive.Users;

            if (root.ToUpper().Equals("HKEY_CURRENT_USER"))
                return RegistryHive.CurrentUser;

            if (root.ToUpper().Equals("HKEY_DYN_DATA"))
                return RegistryHive.DynData;

            if (root.ToUpper().Equals("HKEY_PERFORMANCE_DATA"))
                return RegistryHive.PerformanceData;

            throw new ArgumentException();
        }

        /// <summary>
        /// Opens the base key for Hive and View, then opens Key beneath it for writing; OpenSubKey
        /// returns null if that key no longer exists.
        /// </summary>
        public RegistryKey OpenKey(RegistryRights accessRights)
        {
            return RegistryKey.OpenBaseKey(Hive, View).OpenSubKey(Key, true);
        }

        public RegistryKey OpenParentKey()
        {
            return null;
        }

        /// <summary>
        /// Shows the hive's enum name and the hive-relative path, for example CurrentUser
        /// Software\Vendor\App.
        /// </summary>
        public override string ToString()
        {
            return $"{Hive} {Key}";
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
        private bool _isSelected;
        public bool IsSelected
        {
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
        /// NonSerialized on the backing field keeps the subscribed handlers out of any serialized
        /// copy of the result.
        /// </summary>
        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Holds the four Internet Explorer privacy-cleaning switches, which Json.NET reads from and writes
 * to the configuration file and which the UI binds to. Every setter compares first. Only on a real
 * change does it store the value and raise PropertyChanged with the property's name, so bound
 * views refresh once per change. When the JSON lacks a property, DefaultValueHandling.Populate
 * makes Json.NET assign the DefaultValue of true. An instance built directly with new keeps the
 * fields at false until they are set.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObriNo.Business.Models.Settings.Browsers
{
    /// <summary>
    /// Упрощенные настройки для обработки конфиденциальных данных в приватности обозревателя Internet Explorer для хранения в файле конфигурации
    /// </summary>
    public class PrivacyProtectorInternetExplorerSettings : INotifyPropertyChanged
    {
        #region Поля

        /// <summary>
        /// Backing fields start false and change only through the property setters, so that every
        /// change is announced.
        /// </summary>
        private bool isEnabled;
        private bool historyScanEnabled;
        private bool cookieScanEnabled;
        private bool cacheScanEnabled;

        #endregion

        #region Свойства

        /// <summary>
        /// Включение обработки данных в Internet Explorer
        /// </summary>
        [DefaultValue(true), JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // Returning early on an equal value stops repeated assignments, such as a two-way
                // binding echoing a value back, from firing PropertyChanged again.
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Включен ли поиск компонента "Журнал" в Internet Explorer
        /// </summary>
        [DefaultValue(true), JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool HistoryScanEnabled
        {
            get { return historyScanEnabled; }
            set
            {
                if (historyScanEnabled == value)
                {
                    return;
                }
                historyScanEnabled = value;
                OnPropertyChanged("HistoryScanEnabled");
            }
        }

        /// <summary>
        /// Включен ли поиск компонента "Куки" в Internet Explorer
        /// </summary>
        [DefaultValue(true), JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool CookieScanEnabled
        {
            get { return cookieScanEnabled; }
            set
            {
                if (cookieScanEnabled == value)
                {
                    return;
                }
                cookieScanEnabled = value;
                OnPropertyChanged("CookieScanEnabled");
            }
        }

        /// <summary>
        /// Включен ли поиск компонента "Кэш" в Internet Explorer
        /// </summary>
        [DefaultValue(true), JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool CacheScanEnabled
        {
            get { return cacheScanEnabled; }
            set
            {
                if (cacheScanEnabled == value)
                {
                    return;
                }
                cacheScanEnabled = value;
                OnPropertyChanged("CacheScanEnabled");
            }
        }

        #endregion

        #region Реализация INotifyPropertyChanged

        /// <summary>
        /// The field target puts the attribute on the compiler-made delegate field, so binary
        /// serialization skips the subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a subscriber that unsubscribes on another
            // thread, between the null check and the call, cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

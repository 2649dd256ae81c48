/*
 * Reads the registry values that govern shutdown speed whenever a scan starts, records each one
 * that exists as a scan result, and sets a flag telling whether every recorded value is at or
 * below 1500. MEF builds the service through its importing constructor, which subscribes
 * GetResults to StartScanEvent through Prism's event aggregator. GetResults reads three values
 * from each of two user-level Desktop keys and one value from each of two machine-level keys, then
 * derives IsOptimized from everything in Results. OptimizeShutdown writes fixed values to those
 * same keys and does not rescan. Results and IsOptimized only change again on the next
 * StartScanEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Win32;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models;
using Prism.Events;
using Prism.Mef.Modularity;
using Prism.Modularity;

namespace ShutdownOptimizationService
{
    [Export(typeof(IShutdownOptimizationService))]
    public class ShutdownOptimizationService : IShutdownOptimizationService, INotifyPropertyChanged
    {
        private bool _isOptimized;
        private List<Optimizer.Infrastructure.Contracts.ScanResults.IRegistryScanResult> _results;

        public bool IsOptimized
        {
            get { return _isOptimized; }
            set
            {
                // Returning early on an unchanged value keeps PropertyChanged from firing when
                // nothing changed.
                if (_isOptimized == value)
                    return;
                _isOptimized = value;
                OnPropertyChanged("IsOptimized");
            }
        }

        public List<Optimizer.Infrastructure.Contracts.ScanResults.IRegistryScanResult> Results
        {
            get { return _results; }
            set
            {
                // List equality here is by reference, so Results.Add in GetResults never raises
                // PropertyChanged. Only replacing the list does.
                if (Equals(_results, value))
                    return;
                _results = value;
                OnPropertyChanged("Results");
            }
        }

        /// <summary>
        /// The field target puts the attribute on the compiler-generated delegate field behind the
        /// event.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [ImportingConstructor]
        public ShutdownOptimizationService(IEventAggregator eventAggregator)
        {
            Results = new List<Optimizer.Infrastructure.Contracts.ScanResults.IRegistryScanResult>();
            // GetResults runs once per published StartScanEvent, on whatever thread Prism
            // dispatches to by default.
            eventAggregator.GetEvent<StartScanEvent>().Subscribe(GetResults);
        }

        /// <summary>
        /// The bool payload is not used. Every value that exists is recorded whatever its data, and
        /// the rating happens only at the end.
        /// </summary>
        private void GetResults(bool obj)
        {
            Results.Clear();
            // AutoEndTasks CURRENT_USER\Control Panel\Desktop
            using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
            {
                if (oKey != null)
                {
                    // The string "default" is passed as the fallback so that a missing value can
                    // be told apart. A value whose real data is the text "default" is skipped the
                    // same way.
                    var autoEndTasks = oKey.GetValue("AutoEndTasks", "default");

                    // Data holds the value's text form, so the REG_SZ "1500" is stored as "1500".
                    if (autoEndTasks != null && autoEndTasks.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "AutoEndTasks",
                            Data = autoEndTasks.ToString()
                        });

                    // WaitToKillAppTimeout CURRENT_USER\Control Panel\Desktop
                    var waitToKillAppTimeout = oKey.GetValue("WaitToKillAppTimeout", "default");

                    if (waitToKillAppTimeout != null && waitToKillAppTimeout.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "WaitToKillAppTimeout",
                            Data = waitToKillAppTimeout.ToString()
                        });

                    // HungAppTimeout CURRENT_USER\Control Panel\Desktop
                    var hungAppTimeout = oKey.GetValue("HungAppTimeout", "default");

                    if (hungAppTimeout != null && hungAppTimeout.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "HungAppTimeout",
                            Data = hungAppTimeout.ToString()
                        });
                }
            }

            // AutoEndTasks .DEFAULT\Control Panel\Desktop
            using (RegistryKey oKey = Registry.Users.OpenSubKey(@".Default\Control Panel\Desktop"))
            {
                if (oKey != null)
                {
                    var autoEndTasks = oKey.GetValue("AutoEndTasks", "default");
                    if (autoEndTasks != null && autoEndTasks.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "AutoEndTasks",
                            Data = autoEndTasks.ToString()
                        });

                    // WaitToKillAppTimeout .DEFAULT\Control Panel\Desktop
                    var waitToKillAppTimeout = oKey.GetValue("WaitToKillAppTimeout", "default");

                    if (waitToKillAppTimeout != null && waitToKillAppTimeout.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "WaitToKillAppTimeout",
                            Data = waitToKillAppTimeout.ToString()
                        });

                    // HungAppTimeout .DEFAULT\Control Panel\Desktop
                    var hungAppTimeout = oKey.GetValue("HungAppTimeout", "default");

                    if (hungAppTimeout != null && hungAppTimeout.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "HungAppTimeout",
                            Data = hungAppTimeout.ToString()
                        });
                }
            }

            //ClearPageFileAtShutdown SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management
            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Session Manager\Memory Management"))
            {
                if (oKey != null)
                {
                    var value = oKey.GetValue("ClearPageFileAtShutdown", "default");

                    if (value != null && value.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "ClearPageFileAtShutdown",
                            Data = Convert.ToInt32(value)
                        });
                }
            }

            //WaitToKillServiceTimeout SYSTEM\CurrentControlSet\Control
            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control"))
            {
                if (oKey != null)
                {
                    var value = oKey.GetValue("WaitToKillServiceTimeout", "default");

                    if (value != null && value.ToString() != "default")
                        Results.Add(new RegistryScanResult
                        {
                            View = oKey.View,
                            Key = oKey.Name,
                            Value = "WaitToKillServiceTimeout",
                            Data = value.ToString()
                        });
                }
            }

            // An empty list counts as not optimized. Otherwise every Data must parse to 1500 or
            // less. For example, AutoEndTasks "1" and WaitToKillAppTimeout "2000" give false,
            // because 2000 > 1500. After OptimizeShutdown the data would be 1, 1500, 1500, 0 and
            // 1500, which gives true. Non-numeric text makes Convert.ToInt32 throw here, outside
            // any catch.
            IsOptimized = Results.Any() && Results.All(r => Convert.ToInt32(r.Data) <= 1500);
        }

        /// <summary>
        /// Writes the string values "1" and "1500" and the int 0. SetValue infers the kind, so
        /// these become REG_SZ and REG_DWORD. A key that cannot be found is skipped and still
        /// counts as success.
        /// </summary>
        public bool OptimizeShutdown()
        {
            try
            {
                // AutoEndTasks CURRENT_USER\Control Panel\Desktop
                using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
                {
                    if (oKey != null)
                    {
                        oKey.SetValue("AutoEndTasks", "1");
                        oKey.SetValue("WaitToKillAppTimeout", "1500");
                        oKey.SetValue("HungAppTimeout", "1500");
                    }
                }

                // AutoEndTasks .DEFAULT\Control Panel\Desktop
                using (RegistryKey oKey = Registry.Users.OpenSubKey(@".Default\Control Panel\Desktop", true))
                {
                    if (oKey != null)
                    {
                        oKey.SetValue("AutoEndTasks", "1");
                        oKey.SetValue("WaitToKillAppTimeout", "1500");
                        oKey.SetValue("HungAppTimeout", "1500");
                    }
                }

                //ClearPageFileAtShutdown SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management
                using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Session Manager\Memory Management", true))
                {
                    if (oKey != null)
                        oKey.SetValue("ClearPageFileAtShutdown", 0);
                }

                //WaitToKillServiceTimeout SYSTEM\CurrentControlSet\Control
                using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control", true))
                {
                    if (oKey != null)
                        oKey.SetValue("WaitToKillServiceTimeout", "1500");
                }

                // true only means that no exception occurred. Call GetResults again, by way of a
                // new scan, to refresh IsOptimized.
                return true;
            }
            catch (Exception e)
            {
                // Only the message is reported. The caller learns of the failure solely through
                // the false return.
                Console.WriteLine("Optimize Shutdown Exception: {0}", e.Message);
                return false;
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first stops a handler that unsubscribes between the null check
            // and the call from causing a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// WhenAvailable makes Prism initialize the module as soon as its catalog is loaded. Importing
    /// the service creates it then, so its StartScanEvent subscription is in place before any scan.
    /// </summary>
    [ModuleExport(typeof(ShutdownOptimizationServiceModule), InitializationMode = InitializationMode.WhenAvailable)]
    public class ShutdownOptimizationServiceModule : IModule
    {
        [ImportingConstructor]
        public ShutdownOptimizationServiceModule(IShutdownOptimizationService shutdownOptimizationService)
        {
        }

        public void Initialize()
        {
        }
    }
}

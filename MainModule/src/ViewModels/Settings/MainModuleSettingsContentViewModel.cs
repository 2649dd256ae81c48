/*
 * Backs the main settings page: it edits the weekly scheduled scan (day and time), toggles that
 * scan on or off, and resets stored module settings to their defaults. The constructor first fills
 * Days and defaults the day to today and the time to noon. It then calls GetScheduledTask, which
 * needs those defaults to create a task when none exists and otherwise overwrites them with the
 * existing task's schedule. Edited day and time reach the operating environment service only when
 * SaveSettingsEvent is published, because Save is subscribed to it. Day names travel to the
 * service without the "Every " prefix used in the list.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

using Prism.Commands;
using Prism.Events;
using Prism.Regions;

using MainModule.Views.Settings;
using System.Windows.Controls;

using ObriNo.Business.Models.Settings;
using ObriNo.Business.Models.Settings.Browsers;

#endregion using

namespace MainModule.ViewModels.Settings
{
    [Export(typeof(IMainModuleSettingsContentViewModel))]
    public class MainModuleSettingsContentViewModel : ViewModelBase, IMainModuleSettingsContentViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly IMainSnackbarMessageQueue mainSnackbarMessageQueue;
        private readonly ISettingsService settingsService;
        private readonly IOperatingEnvironmentService operatingEnvironmentService;
        private readonly IEventAggregator eventAggregator;
        private List<string> days;
        private string selectedDay;
        /// <summary>
        /// Opacity for the schedule text, kept in step with ScheduledTaskEnabled: 0.86 when enabled
        /// and 0.56 when disabled.
        /// </summary>
        private double textOpacity;
        private bool scheduledTaskEnabled;
        /// <summary>
        /// Only the time of day is meaningful to the service calls, but the value is a full
        /// DateTime that GetScheduledTask may replace with the task's own date.
        /// </summary>
        private DateTime selectedTime;
        private DelegateCommand toggleScheduledTaskScanEnabledCommand;
        private DelegateCommand restoreDefaultSettingsCommand;

        #region Public Properties

        public List<string> Days
        {
            get => days;
            set
            {
                if (Equals(days, value))
                {
                    return;
                }

                days = value;
                OnPropertyChanged(nameof(Days));
            }
        }

        public string SelectedDay
        {
            get => selectedDay;
            set
            {
                if (string.Equals(selectedDay, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedDay = value;
                OnPropertyChanged(nameof(SelectedDay));
            }
        }

        public double TextOpacity
        {
            get => textOpacity;
            set
            {
                if (textOpacity == value)
                {
                    return;
                }

                textOpacity = value;
                OnPropertyChanged(nameof(TextOpacity));
            }
        }

        public bool ScheduledTaskEnabled
        {
            get => scheduledTaskEnabled;
            set
            {
                if (scheduledTaskEnabled == value)
                {
                    return;
                }

                scheduledTaskEnabled = value;
                OnPropertyChanged(nameof(ScheduledTaskEnabled));
            }
        }

        public DateTime SelectedTime
        {
            get => selectedTime;
            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(selectedTime, value))
                {
                    return;
                }

                selectedTime = value;
                OnPropertyChanged(nameof(SelectedTime));
            }
        }

        public DelegateCommand ToggleScheduledTaskScanEnabledCommand
        {
            get => toggleScheduledTaskScanEnabledCommand;
            set
            {
                if (Equals(toggleScheduledTaskScanEnabledCommand, value))
                {
                    return;
                }

                toggleScheduledTaskScanEnabledCommand = value;
                OnPropertyChanged(nameof(ToggleScheduledTaskScanEnabledCommand));
            }
        }

        public DelegateCommand RestoreDefaultSettingsCommand
        {
            get => restoreDefaultSettingsCommand;
            set
            {
                if (Equals(restoreDefaultSettingsCommand, value))
                {
                    return;
                }

                restoreDefaultSettingsCommand = value;
                OnPropertyChanged(nameof(RestoreDefaultSettingsCommand));
            }
        }

        #endregion Public Properties

        #region Public Constructors

        [ImportingConstructor]
        public MainModuleSettingsContentViewModel(
            IMainModuleSettingsContentView view,
            IRegionManager regionManager,
            IMainSnackbarMessageQueue mainSnackbarMessageQueue,
            ISettingsService settingsService,
            IEventAggregator eventAggregator,
            IOperatingEnvironmentService operatingEnvironmentService,
            ILoggingService loggingService,
            IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.mainSnackbarMessageQueue = mainSnackbarMessageQueue;
            this.settingsService = settingsService;
            this.operatingEnvironmentService = operatingEnvironmentService;
            this.eventAggregator = eventAggregator;

            ToggleScheduledTaskScanEnabledCommand = new DelegateCommand(ToggleScheduledTaskScanEnabled);
            RestoreDefaultSettingsCommand = new DelegateCommand(RestoreDefaultSettings);
            // The enabled state is read from the operating environment at construction rather than
            // from stored settings.
            ScheduledTaskEnabled = operatingEnvironmentService.IsScheduledTaskEnabled();

            TextOpacity = ScheduledTaskEnabled
                ? 0.86
                : 0.56;

            // Each entry is "Every " plus an English DayOfWeek name, which is what the lookups
            // that strip the prefix and compare with DayOfWeek.ToString() depend on.
            Days = new List<string>
            {
                "Every Monday",
                "Every Tuesday",
                "Every Wednesday",
                "Every Thursday",
                "Every Friday",
                "Every Saturday",
                "Every Sunday"
            };

            // DayOfWeek.ToString() gives English names, so on a Wednesday this selects "Every
            // Wednesday".
            SelectedDay = Days.FirstOrDefault(d => d.Contains(DateTime.Now.DayOfWeek.ToString()));
            // Defaults the scan time to 12:00:00 on today's date.
            SelectedTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 0, 0);
            // Edits are written back only when another part of the application publishes
            // SaveSettingsEvent.
            eventAggregator.GetEvent<SaveSettingsEvent>().Subscribe(Save);
            GetScheduledTask();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Writes defaults for nine settings types and then publishes RestoreDefaultSettingsEvent.
        /// Because the event comes after all the saves, any subscriber that reloads settings on it
        /// sees the defaults. The scheduled task itself is not touched.
        /// </summary>
        private void RestoreDefaultSettings()
        {
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorSettings>());

            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorChromeSettings>());
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorEdgeSettings>());
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorFirefoxSettings>());
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorInternetExplorerSettings>());
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<RegistryScannerSettings>());
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<SystemOptimizerSettings>());
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<ToolbarScannerSettings>());
            settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<ObriNoSettings>());
            eventAggregator.GetEvent<RestoreDefaultSettingsEvent>().Publish();

            mainSnackbarMessageQueue.MessageQueue.Enqueue("Default settings have been restored", "OK", () => { });
        }

        /// <summary>
        /// The service returns the new enabled state after toggling, and the UI state and opacity
        /// follow that returned value rather than simply flipping locally.
        /// </summary>
        private void ToggleScheduledTaskScanEnabled()
        {
            ScheduledTaskEnabled = operatingEnvironmentService.ToggleScheduledTaskEnabled();
            TextOpacity = ScheduledTaskEnabled
                ? 0.86
                : 0.56;
        }

        /// <summary>
        /// Loads the existing scheduled task into SelectedDay and SelectedTime. If no task exists,
        /// it first tries to create one from the current defaults and reads it back. If that
        /// creation fails, the defaults stay as they are. If creation succeeds but the read-back
        /// still finds nothing, a message box is shown instead.
        /// </summary>
        private void GetScheduledTask()
        {
            var scheduledTask = operatingEnvironmentService.GetScheduledTask();

            if (!scheduledTask.HasValue)
            {
                // Strips the prefix so the service receives a bare day name, for example "Every
                // Friday" becomes "Friday".
                var created = operatingEnvironmentService.CreateScheduledTask(SelectedDay.Replace("Every ", string.Empty), SelectedTime);

                if (created)
                {
                    scheduledTask = operatingEnvironmentService.GetScheduledTask();

                    if (!scheduledTask.HasValue)
                    {
                        MessageBox.Show("Scheduled task error.");
                        return;
                    }

                    // First cannot miss here, because Days holds all seven weekday names; a task
                    // on a Friday maps back to "Every Friday".
                    SelectedDay = Days.First(d => d.Replace("Every ", string.Empty) == scheduledTask.Value.DayOfWeek.ToString());
                    SelectedTime = scheduledTask.Value;
                }
            }

            if (!scheduledTask.HasValue)
            {
                return;
            }

            SelectedDay = Days.First(d => d.Replace("Every ", string.Empty) == scheduledTask.Value.DayOfWeek.ToString());
            SelectedTime = scheduledTask.Value;
        }

        private void Save()
        {
            // Pushes the current day and time to the existing task, using the same prefix-stripped
            // day name as creation.
            operatingEnvironmentService.UpdateScheduledTask(SelectedDay.Replace("Every ", string.Empty), SelectedTime);
        }

        #endregion Private Methods
    }
}

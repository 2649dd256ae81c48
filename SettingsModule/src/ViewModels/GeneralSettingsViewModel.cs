/*
 * Holds and persists the general settings and keeps a weekly scheduled scan task in step with the
 * day and time chosen on screen. The constructor loads the current settings, subscribes to the
 * save and restore events, and sets defaults of today at 12:00. It then reads the existing task's
 * schedule, or creates a task from those defaults, and shows that schedule. A single
 * SaveSettingsEvent triggers two handlers: one writes the settings object, the other updates the
 * scheduled task. RestoreDefaultSettings writes defaults for each settings type and then
 * broadcasts RestoreDefaultSettingsEvent, which this instance also handles by reloading its
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models.Settings;
using ObriNo.Business.Models.Settings.Browsers;
using Prism.Commands;
using Prism.Events;
using SettingsModule.Views;

namespace SettingsModule.ViewModels
{
	[Export(typeof(IGeneralSettingsViewModel))]
	public class GeneralSettingsViewModel : ViewModelBase, IGeneralSettingsViewModel
	{
		private readonly IOperatingEnvironmentService operatingEnvironmentService;
		private readonly IMainSnackbarMessageQueue mainSnackbarMessageQueue;
		private readonly IEventAggregator eventAggregator;
		private readonly ISettingsService settingsService;

		public List<string> Days
		{
			get => days;
			set
			{
				if (Equals(days, value)) return;
				days = value;
				OnPropertyChanged();
			}
		}

		private List<string> days;

		public string SelectedDay
		{
			get => selectedDay;
			set
			{
				if (string.Equals(selectedDay, value, StringComparison.Ordinal)) return;
				selectedDay = value;
				OnPropertyChanged();
			}
		}

		private string selectedDay;

		public double TextOpacity
		{
			get => textOpacity;
			set
			{
				// Exact equality is enough because only the two literal opacities below are ever
				// assigned here.
				if (textOpacity == value) return;
				textOpacity = value;
				OnPropertyChanged();
			}
		}

		private double textOpacity;

		public bool ScheduledTaskEnabled
		{
			get => scheduledEnabled;
			set
			{
				if (scheduledEnabled == value) return;
				scheduledEnabled = value;
				OnPropertyChanged();
			}
		}

		private bool scheduledEnabled;

		public DateTime SelectedTime
		{
			get => selectedTime;
			set
			{
				if (Equals(selectedTime, value)) return;
				selectedTime = value;
				OnPropertyChanged();
			}
		}

		private DateTime selectedTime;

		public DelegateCommand ToggleScheduledTaskScanEnabledCommand
		{
			get => toggleScheduledTaskScanEnabledCommand;
			set
			{
				if (Equals(toggleScheduledTaskScanEnabledCommand, value)) return;
				toggleScheduledTaskScanEnabledCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand toggleScheduledTaskScanEnabledCommand;

		public DelegateCommand RestoreDefaultSettingsCommand
		{
			get => restoreDefaultSettingsCommand;
			set
			{
				if (Equals(restoreDefaultSettingsCommand, value)) return;
				restoreDefaultSettingsCommand = value;
				OnPropertyChanged();
			}
		}

		private DelegateCommand restoreDefaultSettingsCommand;

		public ObriNoSettings Settings
		{
			get => settings;
			set
			{
				if (Equals(settings, value)) return;
				settings = value;
				OnPropertyChanged();
			}
		}

		private ObriNoSettings settings;

		[ImportingConstructor]
		public GeneralSettingsViewModel(IGeneralSettingsView view, IOperatingEnvironmentService operatingEnvironmentService, IMainSnackbarMessageQueue mainSnackbarMessageQueue,
			IEventAggregator eventAggregator, ISettingsService settingsService, ILoggingService loggingService, IApiService apiService) : base(view, loggingService, apiService)
		{
			this.operatingEnvironmentService = operatingEnvironmentService;
			this.mainSnackbarMessageQueue = mainSnackbarMessageQueue;
			this.eventAggregator = eventAggregator;
			this.settingsService = settingsService;
			Settings = settingsService.GetSettingsForType<ObriNoSettings>();
			// Passing true keeps a strong reference to this subscriber, so the handler stays
			// registered for as long as the event aggregator lives.
			eventAggregator.GetEvent<SaveSettingsEvent>().Subscribe(SaveSettings, true);
			// Any publisher of the restore event, this class included, causes the settings to be
			// re-read from the service.
			eventAggregator.GetEvent<RestoreDefaultSettingsEvent>().Subscribe(() => Settings = this.settingsService.GetSettingsForType<ObriNoSettings>());
			RestoreDefaultSettingsCommand = new DelegateCommand(RestoreDefaultSettings);
			ToggleScheduledTaskScanEnabledCommand = new DelegateCommand(ToggleScheduledTaskScanEnabled);
			ScheduledTaskEnabled = operatingEnvironmentService.IsScheduledTaskEnabled();
			// Enabled text is drawn at 0.86 opacity and disabled text at 0.56.
			TextOpacity = ScheduledTaskEnabled ? 0.86 : 0.56;
			Days = new List<string> {"Every Monday", "Every Tuesday", "Every Wednesday", "Every Thursday", "Every Friday", "Every Saturday", "Every Sunday"};
			// DayOfWeek names are English enum names, so on a Tuesday "Tuesday" matches "Every
			// Tuesday"; all seven days are listed, so a match is found.
			SelectedDay = Days.FirstOrDefault(d => d.Contains(DateTime.Now.DayOfWeek.ToString()));
			SelectedTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 12, 0, 0);
			// Uses Prism's default weak reference, unlike the subscription above; both run on the
			// same event.
			eventAggregator.GetEvent<SaveSettingsEvent>().Subscribe(Save);
			// Must run last, because creating a missing task reads the SelectedDay and
			// SelectedTime values set above.
			GetScheduledTask();
		}

		private void RestoreDefaultSettings()
		{
			// First save the user's privacy settings (protector enabled/disabled)
			settingsService.SaveSettingsForType(settingsService.GetSettingsForType<PrivacyProtectorSettings>());
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorChromeSettings>());
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorEdgeSettings>());
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorFirefoxSettings>());
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<PrivacyProtectorInternetExplorerSettings>());
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<RegistryScannerSettings>());
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<SystemOptimizerSettings>());
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<ToolbarScannerSettings>());
			// And last save the PC Cleaner settings
			settingsService.SaveSettingsForType(settingsService.GetDefaultSettingsForType<ObriNoSettings>());
			// Reloads from the service so the bound object reflects the defaults just written.
			Settings = settingsService.GetSettingsForType<ObriNoSettings>();
			eventAggregator.GetEvent<RestoreDefaultSettingsEvent>().Publish();
			// The "OK" action only dismisses the message.
			mainSnackbarMessageQueue.MessageQueue.Enqueue("Default settings have been restored", "OK", () => { return; });
		}

		private void SaveSettings()
		{
			settingsService.SaveSettingsForType(Settings);
		}

		private void ToggleScheduledTaskScanEnabled()
		{
			// The service returns the task's new state, which becomes the displayed state.
			ScheduledTaskEnabled = operatingEnvironmentService.ToggleScheduledTaskEnabled();
			TextOpacity = ScheduledTaskEnabled ? 0.86 : 0.56;
		}

		private void GetScheduledTask()
		{
			var scheduledTaskDateTime = operatingEnvironmentService.GetScheduledTask();
			if (scheduledTaskDateTime == null)
			{
				// Strips the prefix to get a bare day name, e.g. "Every Friday" becomes "Friday".
				var created = operatingEnvironmentService.CreateScheduledTask(SelectedDay.Replace("Every ", string.Empty), SelectedTime);
				if (created)
				{
					scheduledTaskDateTime = operatingEnvironmentService.GetScheduledTask();
					if (scheduledTaskDateTime == null)
					{
						MessageBox.Show("Scheduled task error.");
						return;
					}
					// Maps the task's weekday back to its list entry, e.g. Wednesday selects
					// "Every Wednesday".
					SelectedDay = Days.First(d => d.Replace("Every ", string.Empty) == scheduledTaskDateTime.Value.DayOfWeek.ToString());
					SelectedTime = scheduledTaskDateTime.Value;
				}
			}

			// When the task could not be created, nothing is assigned here and the constructor's
			// defaults stay on screen.
			if (scheduledTaskDateTime == null) return;
			SelectedDay = Days.First(d => d.Replace("Every ", string.Empty) == scheduledTaskDateTime.Value.DayOfWeek.ToString());
			SelectedTime = scheduledTaskDateTime.Value;
		}

		private void Save()
		{
			// Writes the currently chosen day and time into the existing scheduled task whenever
			// settings are saved.
			operatingEnvironmentService.UpdateScheduledTask(SelectedDay.Replace("Every ", string.Empty), SelectedTime);
		}
	}
}

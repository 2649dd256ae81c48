/*
 * Lists, creates, deletes and rolls back Windows System Restore points for a settings page. On
 * navigation it reads a registry value to decide whether System Restore is on. If it is off, only
 * the title changes. If it is on, points are loaded through the WMI SystemRestore class, sorted
 * newest first, and the first is selected. The create command brackets a begin/end pair of
 * SRSetRestorePointW calls on a worker thread, then reloads the list. Delete and restore act on
 * SelectedItem's sequence number and report through the shared snackbar queue, logging any
 * exception they catch.
 */
#region using

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

using MainModule.Models;
using MainModule.ViewModels.Dialog;
using MainModule.Views.Settings;

using MaterialDesignThemes.Wpf;

using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;

using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;

using Prism.Commands;
using Prism.Regions;

#endregion using

namespace MainModule.ViewModels.Settings
{
    [Export(typeof(IMainModuleRestoreSettingsViewModel))]
    public class MainModuleRestoreSettingsViewModel : ViewModelBase, IMainModuleRestoreSettingsViewModel
    {
        private readonly IRegionManager regionManager;
        private readonly ILogger logger;
        /// <summary>
        /// Replaced wholesale by GetRestorePoints rather than edited in place; it stays null until
        /// a load happens, because navigation with System Restore off never loads it.
        /// </summary>
        private ObservableCollection<RestorePoint> restorePoints;
        private string title;
        private bool systemRestoreEnabled;
        /// <summary>
        /// Bound to the create button's visibility; CreateRestorePoint clears it for the duration
        /// of the operation so the command cannot be started twice from the UI.
        /// </summary>
        private bool createButtonVisible;
        /// <summary>
        /// The restore point that the delete and restore commands act on; both commands refuse to
        /// run when it is null.
        /// </summary>
        private RestorePoint selectedRestorePointItem;
        private DelegateCommand goBackCommand;
        private DelegateCommand restoreCommand;
        private DelegateCommand deleteCommand;
        private DelegateCommand createCommand;
        private readonly IMainSnackbarMessageQueue mainSnackbarMessageQueue;

        #region Public Properties

        public ObservableCollection<RestorePoint> RestorePoints
        {
            get => restorePoints;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning a new collection with the same items still raises PropertyChanged.
                if (Equals(restorePoints, value))
                {
                    return;
                }

                restorePoints = value;
                OnPropertyChanged(nameof(RestorePoints));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool SystemRestoreEnabled
        {
            get => systemRestoreEnabled;
            set
            {
                if (systemRestoreEnabled == value)
                    return;

                systemRestoreEnabled = value;
                OnPropertyChanged(nameof(SystemRestoreEnabled));
            }
        }

        public bool CreateButtonVisible
        {
            get => createButtonVisible;
            set
            {
                if (createButtonVisible == value)
                    return;

                createButtonVisible = value;
                OnPropertyChanged(nameof(CreateButtonVisible));
            }
        }

        public RestorePoint SelectedItem
        {
            get => selectedRestorePointItem;
            set
            {
                if (Equals(selectedRestorePointItem, value))
                {
                    return;
                }

                selectedRestorePointItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public DelegateCommand GoBackCommand
        {
            get => goBackCommand;
            set
            {
                if (Equals(goBackCommand, value))
                {
                    return;
                }

                goBackCommand = value;
                OnPropertyChanged(nameof(GoBackCommand));
            }
        }

        public DelegateCommand RestoreCommand
        {
            get => restoreCommand;
            set
            {
                if (Equals(restoreCommand, value))
                {
                    return;
                }

                restoreCommand = value;
                OnPropertyChanged(nameof(RestoreCommand));
            }
        }

        public DelegateCommand DeleteCommand
        {
            get => deleteCommand;
            set
            {
                if (Equals(deleteCommand, value))
                {
                    return;
                }

                deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        public DelegateCommand CreateCommand
        {
            get => createCommand;
            set
            {
                if (Equals(createCommand, value))
                {
                    return;
                }

                createCommand = value;
                OnPropertyChanged(nameof(CreateCommand));
            }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Runs when the container builds the view model, so the page starts with System Restore
        /// shown as disabled until OnNavigatedTo checks the registry.
        /// </summary>
        [ImportingConstructor]
        public MainModuleRestoreSettingsViewModel(

            IMainModuleRestoreSettingsView view,
            IRegionManager regionManager,
            ILoggingService loggingService,
            IMainSnackbarMessageQueue mainSnackbarMessageQueue,
            IApiService apiService) : base(view, loggingService, apiService)
        {
            this.regionManager = regionManager;
            this.mainSnackbarMessageQueue = mainSnackbarMessageQueue;
            logger = loggingService.CreateLogger<MainModuleRestoreSettingsViewModel>();
            Title = "Restore Center";
            CreateButtonVisible = true;
            SystemRestoreEnabled = false;
            CreateCommand = new DelegateCommand(CreateRestorePoint);
            GoBackCommand = new DelegateCommand(GoBack);
            DeleteCommand = new DelegateCommand(RemoveRestorePoint);
            RestoreCommand = new DelegateCommand(Restore);
        }

        #endregion Public Constructors

        #region DllImport

        /// <summary>
        /// For information on the functionality of this function, see the SrLib.h file in the Platform SDK installation.
        /// </summary>
        [DllImport("Srclient.dll")]
        public static extern int SRRemoveRestorePoint(int index);

        #endregion DllImport

        #region Private Methods

        private async void CreateRestorePoint()
        {
            // The button is hidden before any awaited work starts; the continuation after the
            // awaits resumes on the UI context, so the later reload and re-show also run on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(() => CreateButtonVisible = false);

            await Task.Run(() =>
            {
                try
                {
                    const string description = "SeltaTra - SeltaTra Restore Point";
                    // Starts a begin-system-change request with sequence number 0; the system
                    // assigns the real sequence number in returnState.
                    var restorePointInfo = new Native.RestorePointInfo
                    {
                        dwEventType = Native.BeginSystemChange,
                        dwRestorePtType = Convert.ToInt32(Native.RestoreType.ModifySettings),
                        llSequenceNumber = 0,
                        szDescription = description
                    };

                    // Windows API call
                    var ret = Native.SRSetRestorePointW(ref restorePointInfo, out var returnState);
                    // The second call closes the change by echoing the sequence number returned by
                    // the first; if the begin call fails, the end call is skipped and the failure
                    // message is shown.
                    if (ret)
                    {
                        restorePointInfo.dwEventType = Native.EndSystemChange;
                        restorePointInfo.llSequenceNumber = returnState.llSequenceNumber;
                        ret = Native.SRSetRestorePointW(ref restorePointInfo, out returnState);
                    }

                    // If failed
                    if (!ret)
                    {
                        // One message covers a failure of either the begin call or the end call.
                        mainSnackbarMessageQueue.MessageQueue.Enqueue("Error Creating Restore Point", "OK", () => { });
                        return;
                    }

                    // success
                    mainSnackbarMessageQueue.MessageQueue.Enqueue("Restore Point Created Successfully", "OK", () => { });
                }
                catch (Exception ex)
                {
                    mainSnackbarMessageQueue.MessageQueue.Enqueue("Error Creating Restore Point", "OK", () => { });
                    logger.Error("Error creating restore point.", ex);
                }
            });

            // The list is reloaded only after a fixed 3000 ms pause. It is reloaded whether
            // creation succeeded, failed or threw, and the button is shown again afterwards.
            await Task.Delay(3000);
            GetRestorePoints();
            CreateButtonVisible = true;
        }

        /// <summary>
        /// Deletes the selected point through the native Srclient export and then reloads the list,
        /// so the deleted item disappears from the view.
        /// </summary>
        private void RemoveRestorePoint()
        {
            if (SelectedItem == null)
            {
                mainSnackbarMessageQueue.MessageQueue.Enqueue("No Restore Point Selected", "OK", () => { });
                return;
            }

            try
            {
                // The WMI sequence number stored on the item is passed directly as the index
                // argument of the native call.
                var ret = SRRemoveRestorePoint(SelectedItem.SequenceNumber);

                // Any non-zero return counts as failure, and this path returns without reloading
                // the list.
                if (ret != 0)
                {
                    mainSnackbarMessageQueue.MessageQueue.Enqueue("Error Deleting Restore Point", "OK", () => { });
                    return;
                }

                mainSnackbarMessageQueue.MessageQueue.Enqueue("Restore Point Deleted Successfully", "OK", () => { });
            }
            catch (Exception ex)
            {
                mainSnackbarMessageQueue.MessageQueue.Enqueue("Error Deleting Restore Point", "OK", () => { });
                logger.Error("Error deleteing restore point.", ex);
            }

            // Reached after success or after a caught exception, but not after a non-zero return
            // code.
            GetRestorePoints();
        }

        /// <summary>
        /// Asks WMI to roll back to the selected point, then offers an immediate reboot through a
        /// dialog. The rollback itself is left to the system to apply.
        /// </summary>
        private async void Restore()
        {
            if (SelectedItem == null)
            {
                mainSnackbarMessageQueue.MessageQueue.Enqueue("No Restore Point Selected", "OK", () => { });
                return;
            }

            try
            {
                var scope = new ManagementScope("\\\\localhost\\root\\default");
                var path = new ManagementPath("SystemRestore");
                var options = new ObjectGetOptions();
                var mc = new ManagementClass(scope, path, options);

                // Fetches the Restore method's input parameters from the class, then fills in only
                // SequenceNumber.
                var pin = mc.GetMethodParameters("Restore");
                pin["SequenceNumber"] = SelectedItem.SequenceNumber;

                var result = mc.InvokeMethod("Restore", pin, null);

                // A null output object is treated as failure, as is any returnValue other than 0.
                if (result == null || Convert.ToInt32(result["returnValue"]) != 0)
                {
                    mainSnackbarMessageQueue.MessageQueue.Enqueue("Restore Operation Failed", "OK", () => { });
                    return;
                }

                // The reboot dialog's view is resolved from the global service locator rather than
                // injected, and is shown in the dialog host named "RootDialog".
                var view = ServiceLocator.Current.GetInstance<IRebootRequiredDialogViewModel>().View;
                // The dialog result is unboxed to bool, so a result that is not a bool throws and
                // is reported by the catch block as a failed restore.
                var rebootConfirmation = (bool)await DialogHost.Show(view, "RootDialog");

                if (!rebootConfirmation)
                {
                    return;
                }

                // "-r -t 0" asks Windows for an immediate restart; the application then shuts
                // itself down without waiting.
                System.Diagnostics.Process.Start("Shutdown.exe", "-r -t 0");
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                mainSnackbarMessageQueue.MessageQueue.Enqueue("Restore Operation Failed", "OK", () => { });
                logger.Error("Restore operation failed", ex);
            }
        }

        /// <summary>
        /// Reports whether System Restore looks enabled, judged from the RPSessionInterval value
        /// under HKLM. A missing key gives false. A missing value makes ToString throw, which the
        /// catch block turns into a snackbar message and false.
        /// </summary>
        private bool IsSystemRestoreEnabled()
        {
            const string key = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";
            bool result;

            try
            {
                using (var sr = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (sr == null)
                    {
                        return false;
                    }

                    // The value is compared as text: a stored 1 becomes "1" and yields true, while
                    // 0 becomes "0" and yields false.
                    result = sr.GetValue("RPSessionInterval").ToString().Contains("1");
                }
            }
            catch (Exception ex)
            {
                mainSnackbarMessageQueue.MessageQueue.Enqueue("Failed to Get System Restore Status", "OK", () => { });
                logger.Error("Failed to get SystemRestore status", ex);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Turns System Restore on for the system drive through WMI Enable, asking the call to
        /// block until the protection is active. A caught exception is shown in the snackbar and
        /// logged.
        /// </summary>
        private void EnableSystemRestore()
        {
            try
            {
                // Takes the drive root from the system directory, for example
                // "C:\Windows\system32" gives "C:\".
                var drive = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                var scope = new ManagementScope(@"\\localhost\root\default");
                var path = new ManagementPath("SystemRestore");
                var options = new ObjectGetOptions();
                var mc = new ManagementClass(scope, path, options);

                var pin = mc.GetMethodParameters("Enable");
                pin["WaitTillEnabled"] = true;
                pin["Drive"] = drive;

                mc.InvokeMethod("Enable", pin, null);
            }
            catch (Exception ex)
            {
                mainSnackbarMessageQueue.MessageQueue.Enqueue("Failed to Enalbe System Restore", "OK", () => { });
                logger.Error("Failed to enable system restore", ex);
            }
        }

        private void GoBack()
        {
            // Steps the ContentRegion navigation journal back one entry, returning to whichever
            // page opened this one.
            regionManager.Regions["ContentRegion"].NavigationService.Journal.GoBack();
        }

        /// <summary>
        /// Rebuilds RestorePoints from every SystemRestore instance WMI reports. On an exception
        /// the error is logged without a snackbar message. Points added before the failure stay in
        /// the list, unsorted.
        /// </summary>
        private void GetRestorePoints()
        {
            // A fresh collection is assigned first, so a failed query leaves an empty list rather
            // than the previous one.
            RestorePoints = new ObservableCollection<RestorePoint>();

            try
            {
                var scope = new ManagementScope("\\\\localhost\\root\\default");
                var path = new ManagementPath("SystemRestore");
                var options = new ObjectGetOptions();
                var mc = new ManagementClass(scope, path, options);

                var collection = mc.GetInstances();
                foreach (var o in collection)
                {
                    // CreationTime arrives as a WMI DMTF date string and is converted to DateTime.
                    // SequenceNumber is the key later passed to the delete and restore operations.
                    RestorePoints.Add(new RestorePoint
                    {
                        Description = o["Description"].ToString(),
                        TimeStamp = ManagementDateTimeConverter.ToDateTime(o["CreationTime"].ToString()),
                        SequenceNumber = Convert.ToInt32(o["SequenceNumber"])
                    });
                }

                // Sorting produces a new collection, which raises PropertyChanged a second time,
                // so newest points appear first.
                RestorePoints = new ObservableCollection<RestorePoint>(RestorePoints.OrderByDescending(x => x.TimeStamp));
            }
            catch (Exception ex)
            {
                logger.Error("Failed to get restore points", ex);
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Re-checks System Restore status on every navigation to the page. When it is enabled, the
        /// list is reloaded and its first, newest entry is selected, so the delete and restore
        /// commands have a target.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            SystemRestoreEnabled = IsSystemRestoreEnabled();

            if (!SystemRestoreEnabled)
            {
                // With System Restore off, the list is not loaded and SelectedItem keeps whatever
                // value it had before.
                Title = "Restore Center (System Restore Disabled)";
                return;
            }

            GetRestorePoints();

            if (RestorePoints.Count > 0)
            {
                SelectedItem = RestorePoints.First();
            }
        }

        #endregion Public Methods
    }
}

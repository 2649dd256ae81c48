/*
 * Implements IOperatingEnvironmentService for the host through MEF, answering questions about the
 * local Windows machine and managing one weekly scheduled task. The machine identity comes from
 * DeviceId and is only passed out after hashing. Browser and CPU details are read from the
 * registry and WMI. The five task methods all find the task by the same literal name, so renaming
 * it means changing every one of them. Update, toggle and the status queries only find the task
 * after CreateScheduledTask has registered it. Most failures are logged and turned into an empty
 * result, false or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace OperatingSystemInformationService
{
    [System.ComponentModel.Composition.Export(typeof (IOperatingEnvironmentService))]
    public class OperatingEnvironmentService : IOperatingEnvironmentService
    {
        private readonly ILogger logger;

        /// <summary>
        /// MEF supplies the logging service; the logger created here is used by every method that
        /// catches an error.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        public OperatingEnvironmentService(ILoggingService loggingService)
        {
            logger = loggingService.CreateLogger<OperatingEnvironmentService>();
        }

        /// <summary>
        /// Checks the current process token, so in a non-elevated UAC session this can be false
        /// even for a member of the Administrators group.
        /// </summary>
        public bool IsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public string GetMachineId()
        {
            /* Hash the GUID so the raw value is never exposed. */
            var deviceId = DeviceId.GetAssignedGuidForMachine();
            // Hasher.Sha256 receives the 16 GUID bytes. BitConverter.ToString renders the result
            // as uppercase hex pairs joined by dashes, such as 0A-1B, and removing the dashes
            // gives 0A1B. The returned ID stays stable as long as DeviceId returns its stored
            // GUID.
            var hashedValue = Hasher.Sha256(deviceId.ToByteArray());

            return BitConverter.ToString(hashedValue)
                .Replace("-", string.Empty);
        }

        public IList<InstalledBrowser> GetInstalledBrowsers()
        {
            var installedBrowsers = new List<InstalledBrowser>();

            try
            {
                // Each subkey stands for one registered browser; a missing key or subkey list
                // yields an empty list.
                using (var browsersKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                {
                    var subKeys = browsersKey?.GetSubKeyNames();
                    
                    if (subKeys == null)
                    {
                        return installedBrowsers;
                    }

                    foreach (var subKey in subKeys)
                    {
                        using (var browserKeys = browsersKey.OpenSubKey(subKey))
                        {
                            if (browserKeys == null)
                            {
                                continue;
                            }

                            var installedBrowser = new InstalledBrowser();
                            
                            // Name, description and icon come from the Capabilities subkey when it
                            // exists; otherwise the subkey's default value becomes the name and
                            // the other fields keep their defaults.
                            using (var capabilitiesKey = browserKeys.OpenSubKey(@"Capabilities"))
                            {
                                if (capabilitiesKey != null)
                                {
                                    installedBrowser.Description = capabilitiesKey.GetValue("ApplicationDescription", string.Empty).ToString();
                                    installedBrowser.Name = capabilitiesKey.GetValue("ApplicationName", string.Empty).ToString();
                                    installedBrowser.IconPath = capabilitiesKey.GetValue("ApplicationIcon", string.Empty).ToString();
                                }
                                else
                                {
                                    installedBrowser.Name = browserKeys.GetValue(null, string.Empty).ToString();
                                }
                            }
                            
                            using (var commandKey = browserKeys.OpenSubKey(@"shell\open\command"))
                            {
                                if (commandKey != null)
                                {
                                    installedBrowser.Path = commandKey.GetValue(null, string.Empty).ToString();
                                }
                            }

                            // Strips quote characters from both ends, so a quoted C:\b\x.exe
                            // becomes C:\b\x.exe; entries without a command keep their default
                            // Path and are still added.
                            if (!string.IsNullOrWhiteSpace(installedBrowser.Path))
                            {
                                installedBrowser.Path = installedBrowser.Path.Trim('"');
                            }
                            
                            installedBrowsers.Add(installedBrowser);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Browsers gathered before the failure stay in the returned list.
                logger.Error("Failed to enumerate all installed browsers.", e);
            }

            return installedBrowsers;
        }

        public CpuInformation GetCpuInformation()
        {
            var cpuInformation = new CpuInformation();
            
            try
            {
                // If WMI returns several instances, the count from the last one is kept.
                foreach (var computerSystem in new ManagementObjectSearcher("Select * from Win32_ComputerSystem").Get())
                {
                    cpuInformation.NumberOfPhysicalProcessors = Convert.ToInt32(computerSystem["NumberOfProcessors"].ToString());
                }
                
                foreach (var processor in new ManagementObjectSearcher("Select * from Win32_Processor").Get())
                {
                        // One Cpu entry is added per Win32_Processor instance; entries added
                        // before a ManagementException stay in the result, and only that exception
                        // type is caught.
                        var cpu = new Cpu
                        {
                            CpuName = processor["Name"].ToString(),
                            NumberOfCores = int.Parse(processor["NumberOfCores"].ToString()),
                            NumberOfLogicalProcessors = int.Parse(processor["NumberOfLogicalProcessors"].ToString())
                        };

                    cpuInformation.InstalledCpus.Add(cpu);
                }
            }
            catch (ManagementException e)
            {
                logger.Error("Failed to get cpu information.", e);
            }

            return cpuInformation;
        }

        public bool CreateScheduledTask(string dayOfTheWeek, DateTime timeOfDay)
        {
            try
            {
                DaysOfTheWeek daysOfTheWeek;

                // TryParse accepts a single name such as Friday, a comma list such as "Monday,
                // Friday" that combines days, or a numeric string, matching names
                // case-sensitively; a failed parse returns false before the task service is
                // opened.
                if (!Enum.TryParse(dayOfTheWeek, out daysOfTheWeek))
                {
                    return false;
                }
                
                using (var taskService = new TaskService())
                {
                    var taskDefinition = taskService.NewTask();
                    taskDefinition.RegistrationInfo.Author = "SeltaTra";
                    taskDefinition.RegistrationInfo.Description = "Automatic scan for SeltaTra.";
                    taskDefinition.RegistrationInfo.Date = DateTime.Today;
                    // The task runs only while the user is logged on, in that user's session, with
                    // the highest privileges that account has.
                    taskDefinition.Principal.LogonType = TaskLogonType.InteractiveToken;
                    taskDefinition.Principal.RunLevel = TaskRunLevel.Highest;

                    var triggers = taskDefinition.Triggers;
                    // The Sunday passed to the constructor is replaced two lines below by the
                    // parsed days; the interval 1 means every week, and StartBoundary sets both
                    // the first run date and the time of day.
                    var weeklyTrigger = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);
                    weeklyTrigger.StartBoundary = timeOfDay;
                    weeklyTrigger.DaysOfWeek = daysOfTheWeek;
                    
                    triggers.Add(weeklyTrigger);
                    
                    // Starts the entry executable with the /scheduledscan argument, using the
                    // executable's own folder as the working directory.
                    taskDefinition.Actions.Add(new ExecAction(Assembly.GetEntryAssembly().Location,
                        "/scheduledscan", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)));

                    taskService.RootFolder.RegisterTaskDefinition(@"SeltaTra - Automatic Scan", taskDefinition);
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Error("Failed to create task", e);
                return false;
            }
        }

        public bool UpdateScheduledTask(string dayOfTheWeek, DateTime timeOfDay)
        {
            try
            {
                DaysOfTheWeek daysOfTheWeek;

                if (!Enum.TryParse(dayOfTheWeek, out daysOfTheWeek))
                {
                    return false;
                }
                
                using (var taskService = new TaskService())
                {
                    var task = taskService.GetTask(@"SeltaTra - Automatic Scan");

                    // Returns false when the task is missing or its first trigger is not weekly;
                    // only that first trigger is changed.
                    if (!(task?.Definition.Triggers[0] is WeeklyTrigger weeklyTrigger))
                    {
                        return false;
                    }
                    
                    weeklyTrigger.DaysOfWeek = daysOfTheWeek;
                    weeklyTrigger.StartBoundary = timeOfDay;
                    
                    // The edited trigger is saved only by this call.
                    task.RegisterChanges();
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Error("Failed to update task.", e);
                return false;
            }
        }

        public bool IsScheduledTaskEnabled()
        {
            try
            {
                using (var taskService = new TaskService())
                {
                    var task = taskService.GetTask(@"SeltaTra - Automatic Scan");
                    // A missing task counts as disabled.
                    return task != null && task.Enabled;
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed to get task status.", e);
            }

            return false;
        }

        public bool ToggleScheduledTaskEnabled()
        {
            try
            {
                Task task;
                
                using (var taskService = new TaskService())
                {
                    task = taskService.GetTask(@"SeltaTra - Automatic Scan");

                    if (task == null)
                    {
                        return false;
                    }

                    // Flips the state while the service connection is open; the task object is
                    // read again after disposal to report the new state.
                    task.Enabled = !task.Enabled;
                }
                
                return task.Enabled;
            }
            catch (Exception e)
            {
                logger.Error("Failed to toggle task.", e);
            }

            // After an error the current state is queried again, and that query itself returns
            // false if it also fails.
            return IsScheduledTaskEnabled();
        }

        public DateTime? GetScheduledTask()
        {
            try
            {
                DateTime? dateValue = null;
                
                using (var taskService = new TaskService())
                {
                    var task = taskService.GetTask(@"SeltaTra - Automatic Scan");

                    if (task == null)
                    {
                        return dateValue;
                    }
                    
                    // The scheduler's next run time; null means the task is missing or the lookup
                    // failed.
                    dateValue = task.NextRunTime;
                }
                
                return dateValue;
            }
            catch (Exception e)
            {
                logger.Error("Failed to get task date.", e);
            }

            return null;
        }
    }
}

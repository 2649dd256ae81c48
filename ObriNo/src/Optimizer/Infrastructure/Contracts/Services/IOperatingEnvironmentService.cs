using System;
using System.Collections.Generic;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Facts about this machine and the weekly scheduled scan.
    /// </summary>
    public interface IOperatingEnvironmentService
    {
        /// <summary>
        /// Gets an identifier of this machine that stays the same across calls and runs.
        /// </summary>
        string GetMachineId();

        bool CreateScheduledTask(string dayOfTheWeek, DateTime timeOfDay);

        bool UpdateScheduledTask(string dayOfTheWeek, DateTime timeOfDay);

        bool IsScheduledTaskEnabled();

        bool ToggleScheduledTaskEnabled();

        DateTime? GetScheduledTask();
    }

    public class InstalledBrowser
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string IconPath { get; set; }
        public string Path { get; set; }
    }

    public class CpuInformation
    {
        public int NumberOfPhysicalProcessors { get; set; }
        public IList<Cpu> InstalledCpus { get; } = new List<Cpu>();
    }

    public class Cpu
    {
        public string CpuName { get; set; }
        public int NumberOfCores { get; set; }
        public int NumberOfLogicalProcessors { get; set; }
    }
}

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Optimizer.Infrastructure.Contracts.Services;

namespace ProcessService
{
    /// <summary>
    /// This service manages the currently running process.
    /// </summary>
    [Export(typeof(IProcessService))]
    public class ProcessService : IProcessService
    {
        /// <summary>
        /// A reference to my logger.
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessService"/> class.
        /// </summary>
        /// <param name="loggingService">The logging service.</param>
        [ImportingConstructor]
        public ProcessService(ILoggingService loggingService)
        {
            logger = loggingService.CreateLogger<ProcessService>();
        }

        public bool CloseProcess(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                throw new ArgumentNullException("processName");
            }
            if (!ProcessExists(processName))
            {
                return false;
            }
            logger.Info(string.Format("CloseProcess called for {0}", processName));

            try
            {
                Process[] currentProcesses = Process.GetProcessesByName(processName);

                foreach (Process process in currentProcesses)
                {
                    if (!process.HasExited)
                    {
                        // send the close message to the process window.
                        logger.Info(string.Format("Closing process: {0} with PID: {1}", process.ProcessName, process.Id));
                        if (!process.CloseMainWindow() || !process.WaitForExit(5000))
                        {
                            logger.Info("CloseMainWindow did not close the process. Killing.");
                            process.Kill();
                        }
                    }
                }

                Thread.Sleep(500);

                logger.Info(string.Format("Returning {0}", !ProcessExists(processName)));
                return !ProcessExists(processName);
            }
            catch (Exception exc)
            {
                logger.Error("Failed to close process.", exc);
                return false;
            }
        }

        /// <summary>
        /// Determines whether the process is currently running.
        /// </summary>
        /// <param name="processName">Name of the process to check.</param>
        /// <returns>If the processes is currently running.</returns>
        public bool ProcessExists(string processName)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                throw new ArgumentNullException("processName");
            }
            return Process.GetProcessesByName(processName).Any(p => p.HasExited == false);
        }
    }
}

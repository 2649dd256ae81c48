/*
 * Exposes logging to the MEF container, handing out per-type loggers and reporting the log file
 * path.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Optimizer.Infrastructure.Contracts.Services;

namespace LoggingService
{
    [Export(typeof(ILoggingService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoggingService : ILoggingService
    {
        /// <summary>
        /// Runs once before the type is first used, so loggers are created only after appenders
        /// exist.
        /// </summary>
        static LoggingService()
        {
            LoggingConfiguration.Configure();
        }

        public ILogger CreateLogger<T>()
        {
            return new Log4NetLogger(typeof(T));
        }

        public IEnumerable<string> GetOutputSinks()
        {
            // The array always has one entry, which may be an empty string.
            return new string[] { LoggingConfiguration.GetLogFilename() };
        }
    }
}

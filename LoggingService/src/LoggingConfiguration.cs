/*
 * Sets up the process-wide log4net repository in code, once per process. Everything at Info level
 * and above goes to a log file under the local application data folder. Only Error and above are
 * also sent to .NET Trace. GetLogFilename reads the file path back from whatever FileAppender the
 * repository holds, for callers reporting where logs go.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Utilities;

namespace LoggingService
{
    internal static class LoggingConfiguration
    {
        /// <summary>
        /// Guards the configured flag so concurrent first calls cannot add the appenders twice.
        /// </summary>
        private static readonly object MutexLock = new object();
        private static bool configured;
        /// <summary>
        /// Shows the time only, the thread, the last segment of the logger name, the level padded
        /// to five characters, and the message.
        /// </summary>
        private const string LogPattern = "%date{ABSOLUTE} [%thread] %logger{1} %-5p %m%n";
        private const string LogPath = @"{vendor}\{product}\logs";

        internal static void Configure()
        {
            lock (MutexLock)
            {
                if (configured)
                {
                    return;
                }
              
                // Appenders go on the root logger, so every logger from LogManager.GetLogger
                // inherits them.
                var hierarchy = (Hierarchy)LogManager.GetRepository();

                var traceAppender = new TraceAppender();
                var patternLayout = new PatternLayout() { ConversionPattern = LogPattern };
                // log4net needs ActivateOptions after properties are set and before the object is
                // used. The same applies to both appenders below.
                patternLayout.ActivateOptions();

                // Only Error and Fatal reach Trace.
                traceAppender.Threshold = Level.Error;
                traceAppender.Layout = patternLayout;
                traceAppender.ActivateOptions();
                hierarchy.Root.AddAppender(traceAppender);

                // The log file: <LocalApplicationData>\<LogPath>\log.txt; MinimalLock lets the program and the updater share it.
                var logFolder = LogPath.Replace("{vendor}", AssemblyHelpers.GetAssemblyCompanyName())
                    .Replace("{product}", AssemblyHelpers.GetAssemblyProductName()).Replace('\\', Path.DirectorySeparatorChar);
                var fileAppender = new FileAppender
                {
                    File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), logFolder, "log.txt"),
                    AppendToFile = true,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = patternLayout
                };
                fileAppender.ActivateOptions();
                hierarchy.Root.AddAppender(fileAppender);

                // The root level filters before any appender threshold, so Debug calls are dropped
                // from both outputs.
                hierarchy.Root.Level = Level.Info;
                hierarchy.Configured = true;

                configured = true;
            }
        }

        internal static string GetLogFilename()
        {
            // Returns an empty string when no FileAppender exists, for example before Configure
            // has run.
            return ((Hierarchy)LogManager.GetRepository()).GetAppenders().Where(appender => appender is FileAppender).Select(appender => (appender as FileAppender).File).FirstOrDefault() ?? string.Empty;
        }
    }
}

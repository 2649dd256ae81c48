/*
 * Routes logging calls for one type to a log4net logger named after that type. The constructor
 * fetches the logger once, and every method forwards the call to it at the same level. Overloads
 * that take a string and arguments use log4net's format methods. Only the Debug overload checks
 * for missing arguments first.
 */
using System;
using System.ComponentModel.Composition;
using Optimizer.Infrastructure.Contracts.Services;

namespace LoggingService
{
    [Export(typeof(ILogger))]
    public class Log4NetLogger : ILogger
    {
        private readonly log4net.ILog logger;

        public Log4NetLogger(Type type)
        {
            logger = log4net.LogManager.GetLogger(type);
        }

        public void Debug(object message)
        {
            logger.Debug(message);
        }

        public void Debug(string message, params object[] list)
        {
            // When no arguments are given, the message is logged as written instead of being
            // passed to format processing, so braces in it are left alone.
            if (list == null || list.Length <= 0)
            {
                logger.Debug(message);
                return;
            }

            logger.DebugFormat(message, list);
        }

        public void Info(object message)
        {
            logger.Info(message);
        }

        public void Info(string message, params object[] list)
        {
            // Unlike Debug, this calls InfoFormat even when the argument list is empty.
            logger.InfoFormat(message, list);
        }

        public void Warn(object message)
        {
            logger.Warn(message);
        }

        public void Warn(string message, params object[] arguments)
        {
            logger.WarnFormat(message, arguments);
        }

        public void Error(object message)
        {
            logger.Error(message);
        }

        public void Error(string message, params object[] list)
        {
            logger.ErrorFormat(message, list);
        }

        /// <summary>
        /// For a call such as Error("Save failed", ex), C# picks this overload over the params one.
        /// The exception is therefore passed to log4net as an exception, not as a format argument.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            logger.Error(message, exception);
        }

        public void Fatal(object message)
        {
            logger.Fatal(message);
        }

        public void Fatal(string message, params object[] arguments)
        {
            logger.FatalFormat(message, arguments);
        }
    }
}

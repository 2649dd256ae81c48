using System;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Writes log messages; the (string, params object[]) forms format the message with the arguments.
    /// </summary>
    public interface ILogger
    {
        void Debug(object message);
        void Debug(string message, params object[] list);
        void Info(object message);
        void Info(string message, params object[] list);
        void Warn(object message);
        void Warn(string message, params object[] arguments);
        void Error(object message);
        void Error(string message, params object[] list);
        void Error(string message, Exception exception);
        void Fatal(object message);
        void Fatal(string message, params object[] arguments);
    }
}

using System.Collections.Generic;

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface ILoggingService
    {
        /// <summary>
        /// Creates a logger named after the given type.
        /// </summary>
        ILogger CreateLogger<T>();

        /// <summary>
        /// Gets the files the log is written to.
        /// </summary>
        IEnumerable<string> GetOutputSinks();
    }
}

using System;
using Microsoft.Win32.SafeHandles;

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface IRegistryOperationsService
    {
        /// <summary>
        /// Gets the time the registry key was last written.
        /// </summary>
        DateTime GetLastWriteTime(SafeRegistryHandle key);
    }
}

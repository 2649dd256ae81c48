using Optimizer.Infrastructure.Contracts.ScanResults;
using System.Collections.Generic;

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface IShutdownOptimizationService
    {
        /// <summary>
        /// Indicates if the service has been optimized
        /// </summary>
        bool IsOptimized { get; set; }

        /// <summary>
        /// Optimization results
        /// </summary>
        List<IRegistryScanResult> Results { get; set; }

        /// <summary>
        /// Optimizes the shutdown by disabling services and tasks and certain registry keys
        /// </summary>
        /// <returns>true if the optimization was successful otherwise false</returns>
        bool OptimizeShutdown();
    }
}

using Optimizer.Infrastructure.Contracts.ScanResults;
using System.Collections.Generic;

namespace ObriNo.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Quarantine Service
    /// </summary>
    public interface IQuarantineService
    {
        /// <summary>
        /// Gets a list of all the quarantined items.
        /// </summary>
        /// <returns></returns>
        List<IScanResult> GetAllItems();

        /// <summary>
        /// Deletes a quarantined item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        bool DeleteItem(IScanResult item);

        /// <summary>
        /// Restores the quarantined item.
        /// </summary>
        /// <returns></returns>
        bool RestoreItem(IScanResult item);
    }
}

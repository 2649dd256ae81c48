using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Infrastructure.Models.Api;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObriNo.Infrastructure.Contracts.Services
{
    public interface ITrackingCookieService
    {
        /// <summary>
        /// Deterimns if the browser cookie given is a tracking cookie
        /// </summary>
        /// <param name="cookie">The cookie to compare to the tracking cookies list</param>
        /// <returns>A tuple containing a boolean of whether the cookie is a tracking cookie and if so it also contains the tracking cookie.</returns>
        Tuple<bool, TrackingCookie> IsTrackingCookie(BrowserCookieItem cookie);

        /// <summary>
        /// Returns the tracking cookies that are currently in memory.
        /// </summary>
        /// <returns>A list of tracking cookies that are currently in memory.</returns>
        IEnumerable<TrackingCookie> GetTrackingCookiesFromDb();

        /// <summary>
        /// Reads the tracking cookie database.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>Database version number that was read</returns>
        Task<long> ReadDatabase(CancellationToken token);

        /// <summary>
        /// Updates the tracking cookie database to latest version using the update service.
        /// </summary>
        /// <returns>New database version</returns>
        Task<long> UpdateToLatestDb(CancellationToken token);

        /// <summary>
        /// Gets the database version.
        /// </summary>
        /// <returns>Database version</returns>
        long GetDatabaseVersion();

        /// <summary>
        /// Gets the database path.
        /// </summary>
        /// <returns></returns>
        string GetDatabasePath();
    }
}

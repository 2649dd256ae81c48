using System.Threading;
using System.Threading.Tasks;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// This class provides the basic functionality for downloading update packages and notifying the system if updates are availible.
    /// </summary>
    public interface IUpdaterService
    {
        /// <summary>
        /// Checks for updates asynchronous.
        /// </summary>
        /// <returns></returns>
        Task<bool> ProgramUpdatesAreAvailibleAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Downloads the update package.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Path to file.
        /// </returns>
        Task<string> DownloadUpdatePackage(CancellationToken cancellationToken);

        /// <summary>
        /// Updates the program files located in the Update folder.
        /// </summary>
        /// <param name="updateFilename">The update filename (zipped update files).</param>
        /// <returns></returns>
        bool ApplyDownloadedPackageUpdate(string updateFilename);
    }
}

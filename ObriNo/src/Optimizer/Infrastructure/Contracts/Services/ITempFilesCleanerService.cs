using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface ITempFilesCleanerService
    {
        /// <summary>
        /// The list of paths that are scanned while searching for temporary files
        /// </summary>
        IList<string> DirectorySearchPaths { get; }

        /// <summary>
        /// Scans the system for temporary files
        /// </summary>
        /// <param name="foundFileCallback">The returning function to invoke as files are found, return true to indicate a file is being deleted or false to indicate a file should not be deleted (report only). TempFileFound = bool foundFileCallback(string filename, long size)</param>
        /// <param name="token">The cancellation token object</param>
        /// <param name="getSizeOnDisk">Indicates if the size on disk of the selected file(s) should calculated</param>
        /// <returns>
        /// Returns a TempFilesSearchResult object containing an array of temp file names.
        /// Also returns the size of the temp files that were targeted for removal if getSizeOnDisk is set, otherwise zero
        /// </returns>
        Task<TempFilesSearchResult> FindTempFiles(TempFileFound foundFileCallback, CancellationToken token, bool getSizeOnDisk);

        /// <summary>
        /// Cleans the given TempFilesSearchResult, removing the files from disk.
        /// </summary>
        /// <param name="findResult">The TempFilesSearchResult object to process on disk removal.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="token">The cancellation token object</param>
        /// <returns>Returns a TempFilesRemoveResult object containing the number and size of the temp files removed</returns>
        Task<TempFilesRemoveResult> CleanTempFiles(TempFilesSearchResult findResult, TempFileFound callback,
            CancellationToken token);
    }

    /// <summary>
    /// Invoked for each temporary file found; returns true if the file should be deleted.
    /// </summary>
    public delegate bool TempFileFound(string filename, long size);
}

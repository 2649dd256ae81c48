/*
 * Finds and then deletes temporary files in two phases. The constructor loads or creates cleaner
 * settings and fixes the root folders. FindTempFiles walks each root recursively through
 * ScanDirectory, filtering with FileIsValid and an optional callback, and returns path-to-size
 * entries. CleanTempFiles takes that result, asks a callback per file whether to delete it, and
 * totals the freed bytes. Both phases run on pool tasks and return partial results when cancelled.
 */
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DiskOptimizerService
{
    [Export(typeof(ITempFilesCleanerService))]
    public class TempFilesCleanerService : ITempFilesCleanerService
    {
        private readonly IFileSystemService fileSystemService;
        private readonly ILogger logger;
        private readonly TempCleanerSettings settings;
        /// <summary>
        /// File name of the entry assembly, or null when there is none; a temp file with exactly
        /// this name is never selected.
        /// </summary>
        private string assemblyFileName;

        /// <summary>
        /// Filled once by InitSearchPaths during construction; the setter is private, but callers
        /// can still change the list itself before a search.
        /// </summary>
        public IList<string> DirectorySearchPaths { get; private set; }

        /// <summary>
        /// Initializes an instance of the <see cref="TempFilesCleanerService"/> class.
        /// </summary>
        /// <param name="fsService">File system service.</param>
        [ImportingConstructor]
        public TempFilesCleanerService(ILoggingService loggingService, IFileSystemService fsService, ISettingsService settingsService, IOperatingEnvironmentService environmentService)
        {
            DirectorySearchPaths = new List<string>();
            this.fileSystemService = fsService;
            this.logger = loggingService.CreateLogger<TempFilesCleanerService>();
            settings = settingsService.GetSettingsForType<TempCleanerSettings>();
            // When nothing is stored yet, defaults are created and saved so later reads agree:
            // user temp only, skipping read-only and system files.
            if(settings == null)
            {
                settings = new TempCleanerSettings() { ScanSystemFolders = false, SkipReadOnlyFiles = true, SkipSystemFiles = true };
                settingsService.SaveSettingsForType(settings);
            }
            assemblyFileName = Path.GetFileName(Assembly.GetEntryAssembly()?.Location);
            InitSearchPaths();
        }

        public Task<TempFilesSearchResult> FindTempFiles(TempFileFound foundFileCallback, CancellationToken token, bool getSizeOnDisk)
        {
            return Task.Run(() =>
            {
                var results = new TempFilesSearchResult();
                // Roots are scanned in list order. An exception from one root, including one
                // raised while adding its entries, is logged and the next root is still scanned.
                foreach (var path in DirectorySearchPaths)
                {
                    if (token.IsCancellationRequested) return results;
                    try
                    {
                        var dirEntries = ScanDirectory(path, foundFileCallback, getSizeOnDisk, token);
                        foreach (var entry in dirEntries)
                        {
                            results.Files.Add(entry.Key, entry.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Failed to scan directory for temp files.", ex);
                    }
                }
                return results;
            });
        }

        /// <summary>
        /// Only entries for which the callback returns true are deleted, so callback must be
        /// non-null. A failed delete is listed in FilesNotRemoved. BytesFreed adds the stored size,
        /// so a 4096-byte file found with getSizeOnDisk true adds 4096, and with false adds 0.
        /// </summary>
        public Task<TempFilesRemoveResult> CleanTempFiles(TempFilesSearchResult findResult, TempFileFound callback, CancellationToken token)
        {
            return Task.Run(() =>
            {
                var results = new TempFilesRemoveResult();
                foreach (var foundFile in findResult.Files)
                {
                    if (token.IsCancellationRequested) return results;
                    if (callback(foundFile.Key, foundFile.Value))
                    {
                        if (!fileSystemService.DeleteFile(foundFile.Key))
                        {
                            logger.Error("Failed to remove file: {0}", foundFile.Key);
                            results.FilesNotRemoved.Add(foundFile.Key);
                        }
                        else
                        {
                            results.BytesFreed += foundFile.Value;
                        }
                    }
                }
                return results;
            });
        }


        /// <summary>
        /// Depth-first: this directory's files are checked before its subdirectories are recursed
        /// into. An exception from listing these files is not caught here and reaches the caller,
        /// which logs it for the whole directory.
        /// </summary>
        private IDictionary<string, long> ScanDirectory(string directory, TempFileFound callbackFound, bool getSizeOnDisk, CancellationToken token)
        {
            Dictionary<string, long> results = new Dictionary<string, long>();
            foreach (var file in Directory.EnumerateFiles(directory))
            {
                if (token.IsCancellationRequested) return results;
                try
                {
                    var info = new FileInfo(file);
                    if (FileIsValid(file, info))
                    {
                        if (callbackFound != null)
                        {
                            try
                            {
                                // The callback can veto a file by returning false or by throwing,
                                // and either way the file is left out. It receives the same size
                                // value, length or 0, that is stored.
                                if (!callbackFound(Path.Combine(directory, file), getSizeOnDisk ? info.Length : 0))
                                    continue;
                            }
                            catch (Exception) 
                            {
                                continue;
                            }
                        }
                        results.Add(file, getSizeOnDisk ? info.Length : 0);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    logger.Warn("Failed to access temp file {0} - {1}", file, ex.Message);
                }
                catch (Exception ex)
                {
                    logger.Error("Error scanning temp file", ex);
                }
            }

            try
            {
                // Each subdirectory is scanned under its own try, so a failing subtree is logged
                // and skipped. A failure while enumerating the subdirectories stops this level but
                // keeps what was already found.
                foreach (var dirEntry in Directory.EnumerateDirectories(directory))
                {
                    try
                    {
                        if (token.IsCancellationRequested) return results;
                        foreach (var subFile in ScanDirectory(dirEntry, callbackFound, getSizeOnDisk, token))
                        {
                            results.Add(subFile.Key, subFile.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Failed to scan directory for temp files.", ex);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.Error("Failed to access directory. Permission denied.", ex);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to access directory.", ex);
            }

            return results;
        }

        /// <summary>
        /// A file is selected only if its name differs from the entry assembly's name and it passes
        /// the read-only and system checks that settings enable. It must also have been last
        /// accessed at least five minutes ago, in local time. Any exception rejects it.
        /// </summary>
        private bool FileIsValid(string filename, FileInfo info)
        {
            bool results = false;
            try
            {
                if (Path.GetFileName(filename) == assemblyFileName)
                    return false;
                if ((settings.SkipReadOnlyFiles && info.IsReadOnly) || (settings.SkipSystemFiles && info.Attributes.HasFlag(FileAttributes.System)))
                    return false;

                var lastAccess = info.LastAccessTime;
                // Example: at 10:03 the threshold is 09:58, so a file last accessed at 10:00 is
                // rejected and one last accessed at 09:50 is kept.
                var accessThreshold = DateTime.Now.AddMinutes(-5);

                results = lastAccess <= accessThreshold;
            }
            catch (Exception ex)
            {
                logger.Error("Error in FileIsValid", ex);
                return false;
            }
            return results;
        }

        private void InitSearchPaths()
        {
            // The Windows Temp folder is added first, and only when ScanSystemFolders is set. Each
            // folder is added only if it exists at construction time.
            if(settings.ScanSystemFolders)
            {
                var windowsTempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp");
                if (Directory.Exists(windowsTempDir))
                {
                    DirectorySearchPaths.Add(windowsTempDir);
                }
            }
            var tempDir = Path.GetTempPath();
            if(Directory.Exists(tempDir))
            {
                DirectorySearchPaths.Add(tempDir);
            }
        }
    }
}

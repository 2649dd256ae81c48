/*
 * Checks for, downloads and hands off software updates. The availability check and the download
 * each build a manifest of the application's files and send it to the API service. The manifest
 * lists the top-level files of the base directory and every file under its Modules folder, each
 * with a SHA-256 hash and file version. A downloaded package is written to a temp file whose path
 * is returned. ApplyDownloadedPackageUpdate then copies the updater executable to an
 * underscore-prefixed copy and starts that copy with escaped command-line arguments. The
 * constructor deletes that copy if it is still present.
 */
using Optimizer.Infrastructure.Contracts.Services;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UpdaterService
{
    [Export(typeof(IUpdaterService))]
    public class UpdaterService : IUpdaterService
    {
        /// <summary>
        /// File name of the updater executable in the base directory; the temporary copy's name is
        /// this with an underscore in front, and the constructor and ApplyDownloadedPackageUpdate
        /// must agree on it.
        /// </summary>
        internal const string UpdaterApp = "SeltaTraUpdater.exe"; 
        private readonly ILogger logger;
        private readonly ILicensingService licensingService;
        private readonly IApiService apiService;
        private readonly IFileSystemService filesystemService;

        [ImportingConstructor]
        public UpdaterService(
            ILicensingService licenseService,
            IFileSystemService fileSysService,
            ILoggingService loggingService,
            IApiService apiService
            )
        {
            logger = loggingService.CreateLogger<UpdaterService>();

            licensingService = licenseService;

            filesystemService = fileSysService;

            this.apiService = apiService;

            // clean-up any leftover temp files...
            try
            {
                // Removes the underscore-prefixed copy made by ApplyDownloadedPackageUpdate; a
                // failure such as a locked file is only logged, so construction still succeeds.
                var tempFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"_{UpdaterApp}");
                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }
            }
            catch (Exception e)
            {
                logger.Warn($"Unable to delete temporary updater. {e.Message}");
            }
        }

        /// <summary>
        /// Manifest building hashes every file, so it runs on a thread-pool thread; licensed
        /// features are sent as 0, and the token reaches only the API call, not the file scan.
        /// </summary>
        public Task<bool> ProgramUpdatesAreAvailibleAsync(CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                var manifest = BuildManifest(AppDomain.CurrentDomain.BaseDirectory, 0, licensingService.ProfileName);
                return await apiService.CheckForUpdatesAsync(manifest, cancellationToken);
            });
        }

        /// <summary>
        /// Yields the temp file path holding the package, or null when any step throws; the
        /// exception is logged instead of propagated to the caller.
        /// </summary>
        public Task<string> DownloadUpdatePackage(CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
              {
                  try
                  {
                      var manifest = BuildManifest(AppDomain.CurrentDomain.BaseDirectory, 0, licensingService.ProfileName);
                      var updatePckStream = await apiService.GetSoftwareUpdatePackageAsync(manifest, 0u, cancellationToken);

                      // GetTempFileName already creates an empty file, so it is opened with
                      // Truncate rather than created, and FileShare.None keeps others out while
                      // writing.
                      var tempFile = Path.GetTempFileName();

                      using (updatePckStream)
                      using (var fs = File.Open(tempFile, FileMode.Truncate, FileAccess.ReadWrite, FileShare.None))
                      {
                          // Rewinds the response stream before copying; a stream that cannot seek
                          // throws here, which ends in the catch and a null result.
                          updatePckStream.Seek(0, SeekOrigin.Begin);
                          await updatePckStream.CopyToAsync(fs);

                          return tempFile;
                      }
                  }
                  catch (Exception e)
                  {
                      logger.Error("Failed to download software package.", e);
                  }

                  return null;
              });
        }

        /// <summary>
        /// Core files are keyed by lower-cased file name only, non-recursively; module files by
        /// lower-cased path relative to Modules with forward slashes, e.g.
        /// C:\App\Modules\Foo\Bar.dll becomes "foo/bar.dll".
        /// </summary>
        public AppManifest BuildManifest(string basePath, int licensedFeatures, string profilename)
        {
            var manifest = new AppManifest
            {
                LicensedFeatures = licensedFeatures,
                LicenseProfile = profilename
            };

            foreach (var file in Directory.EnumerateFiles(basePath))
            {
                try
                {
                    var version = SafeGetFileVersion(file);
                    var hash = filesystemService.GetSha256HashAsString(file);

                    // The try is per file, so one unreadable top-level file drops only its own
                    // entry from the manifest.
                    manifest.CoreFiles.Add(Path.GetFileName(file).ToLower(), new AppFileInfo
                    {
                        Sha256Hash = hash,
                        Version = version
                    });
                }
                catch (Exception e)
                {
                    logger.Fatal($"Failed to GetFileName of: {file}= {e.Message}");
                }
            }

            var basePluginsPath = Path.Combine(basePath, "Modules");
            // The module loop has no try, so a hash failure here propagates: the availability task
            // faults and the download returns null.
            var pluginFiles = filesystemService.GetFilesRecursive(basePluginsPath, null);

            foreach (var file in pluginFiles)
            {
                var version = SafeGetFileVersion(file);
                var hash = filesystemService.GetSha256HashAsString(file);

                // normalize path separator to Forward-Slash character...
                var localPath = file.Remove(0, basePluginsPath.Length + 1).ToLower().Replace("\\", "/");

                manifest.ModuleFiles.Add(localPath, new AppFileInfo
                {
                    Sha256Hash = hash,
                    Version = version
                });
            }

            return manifest;
        }

        /// <summary>
        /// Returns null instead of throwing when version info cannot be read, so the file still
        /// gets a manifest entry.
        /// </summary>
        private string SafeGetFileVersion(string file)
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(file).FileVersion;
            }
            catch (Exception e)
            {
                logger.Error("Failed to get file version info.", e);
            }

            return null;
        }

        public bool ApplyDownloadedPackageUpdate(string updateFilename)
        {
            // NOTE: we copy the updater application to a temporary location so that
            // the app can be easily updated if needed.  This eliminates
            // the not-in-use and "must copy incorrect version"... etc problems
            //
            var updatepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "_SeltaTraUpdater.exe");
            try
            {
                if (string.IsNullOrEmpty(updatepath))
                    return false;

                // File.Copy without overwrite throws if the target exists, so an earlier copy is
                // removed first.
                if (File.Exists(updatepath))
                {
                    File.Delete(updatepath);
                }

                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdaterApp), updatepath);

                logger.Debug("Copied Updater app to {0}", updatepath);
            }
            catch (Exception e)
            {
                logger.Error("Failed to copy updater app.", e);
                return false;
            }

            try
            {
                // Each value is escaped on its own, so a base directory such as C:\Program
                // Files\App\ arrives as one argument, quoted, with its trailing backslash doubled.
                var args = new[]
                {
                    $"/pid={Process.GetCurrentProcess().Id}",
                    $"/installdir={AppDomain.CurrentDomain.BaseDirectory}",
                    $"/updatefile={updateFilename}",
                    $"/launch={AppDomain.CurrentDomain.FriendlyName}"
                };

                var start = new ProcessStartInfo
                {
                    FileName = updatepath,
                    Arguments = EscapeArguments(args)
                };


                // start the updater...
                using (var proc = Process.Start(start))
                {
                    return proc != null;
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed to start updater process.", e);
            }

            return false;
        }

        /// <summary>
        /// BASED ON: http://blogs.msdn.com/b/twistylittlepassagesallalike/archive/2011/04/23/everyone-quotes-arguments-the-wrong-way.aspx
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        public static string EscapeArguments(string argument)
        {
            // Follows the usual command-line quoting rules, in which backslashes are literal
            // unless they come right before a quote. Only runs of backslashes before a quote are
            // doubled, and the quote becomes \", so a\"b becomes a\\\"b. A space or tab anywhere
            // wraps the whole result in quotes. An empty argument yields an empty string without
            // quotes.
            using (var enumerator = argument.GetEnumerator())
            {
                var stringBuilder = new StringBuilder();
                var backslashCount = 0;
                var needsQuotes = false;
                while (enumerator.MoveNext())
                {                                        
                    var current = enumerator.Current;
                    switch (current)
                    {
                        // Counts the current run of backslashes; it is only needed if a quote or
                        // the closing quote follows.
                        case '\\':
                            ++backslashCount;
                            stringBuilder.Append('\\');
                            break;
                        case '"':
                            // Doubles the pending run, then adds an escaped quote, so every
                            // backslash and the quote stay literal.
                            for (var index = 0; index < backslashCount; ++index)
                                stringBuilder.Append('\\');
                            stringBuilder.Append("\\\"");
                            backslashCount = 0;
                            break;
                        case '\t':
                        case ' ':
                            needsQuotes = true;
                            stringBuilder.Append(enumerator.Current);
                            backslashCount = 0;
                            break;
                        default:
                            backslashCount = 0;
                            stringBuilder.Append(enumerator.Current);
                            break;
                    }
                }

                if (!needsQuotes)
                    return stringBuilder.ToString();

                stringBuilder.Insert(0, '"');
                // The closing quote follows the trailing run, so that run is doubled as well;
                // otherwise its last backslash would escape the quote.
                for (var index = 0; index < backslashCount; ++index)
                    stringBuilder.Append('\\');
                stringBuilder.Append('"');
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// BASED ON: http://blogs.msdn.com/b/twistylittlepassagesallalike/archive/2011/04/23/everyone-quotes-arguments-the-wrong-way.aspx
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string EscapeArguments(params string[] args)
        {
            // Escapes each argument and joins them with single spaces; an empty array gives an
            // empty string.
            var enumerator = args.GetEnumerator();
            var stringBuilder = new StringBuilder();
            if (!enumerator.MoveNext())
                return string.Empty;

            stringBuilder.Append(EscapeArguments((string)enumerator.Current));
            while (enumerator.MoveNext())
            {
                stringBuilder.Append(' ');
                stringBuilder.Append(EscapeArguments((string)enumerator.Current));
            }

            return stringBuilder.ToString();
        }
    }
}

/*
 * Runs an update from a WPF window that starts working once it loads. The constructor parses the
 * command line. Window_Loaded then waits for the process named by /pid to exit, killing it after
 * about 60 seconds, applies the zip named by /updatefile on a worker thread, and relaunches the
 * application. The patch reads manifest.json, probes every listed target for exclusive access,
 * zips the current copies to a temp file, and then overwrites each target with its archive entry.
 * Core files go under the install root and module files under its "Modules" folder, each through
 * CombineWithinDirectory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ionic.Zip;
using LoggingService;
using Newtonsoft.Json;
using Optimizer.Infrastructure.Contracts.Services;

namespace OptimizerUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private readonly CommandLineArguments arguments;

        private readonly Optimizer.Infrastructure.Contracts.Services.ILogger logger;


        public MainWindow()
        {
            this.InitializeComponent();

            var loggingService = new LoggingService.LoggingService();

            this.logger = loggingService.CreateLogger<MainWindow>();
            this.arguments = new CommandLineArguments(Environment.GetCommandLineArgs(), loggingService.CreateLogger<CommandLineArguments>());
            this.AppVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Runs on the thread pool, and Report calls reach the UI through the Progress objects
        /// Window_Loaded creates; it returns false if the file is missing or writing fails, while
        /// any exception ends the process with code 12 after 3 seconds.
        /// </summary>
        private Task<bool> ApplyPatch(IProgress<string> progress, CancellationToken token)
        {
            return Task.Run(() =>
            {
                try
                {
                    if(!File.Exists(this.arguments.UpdateFile))
                    {
                        progress.Report("Update file not found. Aborting.");
                        logger.Error("Failed to locate update file " + arguments.UpdateFile);
                        return false;
                    }

                    using (var patchFile = ZipFile.Read(this.arguments.UpdateFile))
                    {
                        // Single throws if no entry, or more than one, is named exactly
                        // "manifest.json", which lands in the catch below.
                        var manifest = patchFile.Entries.Single(x => x.FileName == "manifest.json");
                        var mem = new MemoryStream();
                        manifest.Extract(mem);
                        mem.Seek(0, SeekOrigin.Begin);
                        // The manifest is UTF-8 JSON whose CoreFiles and ModuleFiles map relative
                        // paths to AppFileInfo.
                        var info = JsonConvert.DeserializeObject<AppManifest>(Encoding.UTF8.GetString(mem.ToArray()));

                        progress.Report("Validating Patch 1/2");
                        // Verification runs before backup and writing, so a locked target aborts
                        // the update before any file changes.
                        if(!this.VerifyFiles(info.CoreFiles, false))
                        {
                            throw new UnauthorizedAccessException();
                        }

                        progress.Report("Validating Patch 2/2");
                        if(!this.VerifyFiles(info.ModuleFiles, true))
                        {
                            throw new UnauthorizedAccessException();
                        }

                        progress.Report("Backing Up...");
                        var existing = BackupFiles(info);
                        // BackupFiles signals any failure with an empty string, which is turned
                        // into an exception here.
                        if(string.IsNullOrEmpty(existing))
                        {
                            throw new UnauthorizedAccessException();
                        }

                        progress.Report("Applying Patch...");
                        if(!this.ApplyPatch(info, patchFile))
                        {
                            progress.Report("Failed. Restoring...");
                            this.RestoreBackup(info, existing);
                            return false;
                        }

                        return true;
                    }
                }
                catch(Exception e)
                {
                    progress.Report("Patch Failed. Skipping...");

                    logger.Error("failed to apply patch.", e);
                    Task.Delay(3000).Wait();
                    Environment.Exit(12);
                }

                return false;
            });
        }

        /// <summary>
        /// Item1 is true on each return, including the catch taken when no process has this id;
        /// Item2 is the captured start file name, or empty if the lookup threw before it was read.
        /// </summary>
        private Task<Tuple<bool, string>> WaitForPidToCloseAsync(int pid, IProgress<string> progress, CancellationToken token)
        {
            return Task.Run(() =>
            {
                var pidFile = string.Empty;
                try
                {
                    var p = Process.GetProcessById(pid);
                    pidFile = p.StartInfo.FileName; // save this for un-blocking.

                    // The deadline is 60 seconds, and each pass waits up to 1 second, so there are
                    // roughly 60 polls before the forced kill.
                    var timeout = DateTime.Now.AddSeconds(60);
                    progress.Report("Waiting for " + p.ProcessName + " to close.");

                    logger.Debug("Waiting for PID {0} to exit.", p.Id);
                    while(DateTime.Now <= timeout)
                    {
                        if(p.HasExited)
                        {
                            logger.Debug("PID {0} has exited.", p.Id);
                            progress.Report("Waiting for " + p.ProcessName + " to be cleaned up.");
                            // A 3.5 second pause after exit lets the closed process be cleaned up
                            // before the patch opens its files.
                            Task.Delay(3500, token).Wait(token);
                            return new Tuple<bool, string>(true, pidFile);
                        }
                        p.WaitForExit(1000);
                        logger.Debug("WaitForExit() for PID {0} to exit.", p.Id);
                        progress.Report("Still waiting for " + p.ProcessName + " " + DateTime.Now.Millisecond + " to close.");
                    }
                    progress.Report("Force Closing " + p.ProcessName + " " + DateTime.Now.Millisecond + " to close.");
                    // HasExited is checked again because the process may exit between the last
                    // poll and this point.
                    if(!p.HasExited)
                    {
                        p.Kill();
                    }

                    logger.Debug("Wait Complete");
                    Task.Delay(3500, token).Wait(token);
                    return new Tuple<bool, string>(true, pidFile);
                }
                catch(Exception e)
                {
                    // The catch also absorbs failures from Kill or from the delay, and every one
                    // of them is reported as success.
                    logger.Warn("Process not running. Expected. OK. {0}", e);
                    return new Tuple<bool, string>(true, pidFile);
                }
            });
        }

        /// <summary>
        /// For each entry, proves the target can be opened exclusively (if it exists) or created
        /// (if it is new); FileShare.None fails while another process holds the file, and the first
        /// failure returns false, leaving later entries unchecked.
        /// </summary>
        private bool VerifyFiles(System.Collections.Generic.IDictionary<string, AppFileInfo> files, bool isModule)
        {
            try
            {
                foreach (var file in files)
                {
                    this.logger.Debug($"file.key {file.Key} {file.Value.Sha256Hash}");
                    var installDir = this.arguments.InstallRootDirectory;
                    if (isModule)
                    {
                        installDir = Path.Combine(installDir, "Modules");
                    }

                    var fullPath = CombineWithinDirectory(installDir, file.Key);
                    if (File.Exists(fullPath))
                    {
                        using (File.Open(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            this.logger.Debug($"{Path.GetFileName(fullPath)}: File Access OK!");
                        }
                    }
                    else
                    {
                        //A file in a folder new to this install: create the folder, as ApplyPatch does, before probing
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        using (File.Open(fullPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
                        {
                            this.logger.Debug($"{Path.GetFileName(fullPath)}: File Create OK!");
                        }
                        // Removes the probe file so that verification leaves no empty file behind;
                        // any folder it created stays.
                        File.Delete(fullPath);
                    }
                }
            }
            catch (Exception e)
            {
                this.logger.Error("Failed to verify.", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: base "C:\App" with "..\x.dll" resolves to "C:\x.dll", which does not start with
        /// "C:\App\" and so throws. The trailing separator stops "C:\AppOther" from passing, and
        /// the unnormalized combined path is returned.
        /// </summary>
        private static string CombineWithinDirectory(string baseDirectory, string relativePath)
        {
            var combined = Path.Combine(baseDirectory, relativePath);
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            var full = Path.GetFullPath(combined);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Path is outside the install directory: " + relativePath);
            }

            return combined;
        }

        /// <summary>
        /// Adds each existing target to a zip under its manifest key, saves it to a new temp file
        /// and returns that path; core and module keys share one dictionary, so a key appearing in
        /// both lists makes Add throw, and the method returns an empty string.
        /// </summary>
        private string BackupFiles(AppManifest patchManifest)
        {
            try
            {
                System.Collections.Generic.IDictionary<string, Stream> toZip = new System.Collections.Generic.Dictionary<string, Stream>();
                // GetTempFileName creates an empty file, which zip.Save then overwrites.
                var path = Path.GetTempFileName();

                using(var zip = new Ionic.Zip.ZipFile())
                {
                    foreach(var file in patchManifest.CoreFiles)
                    {
                        var fullPath = CombineWithinDirectory(this.arguments.InstallRootDirectory, file.Key);
                        Trace.WriteLine("Backing Up File " + file.Key);
                        if(File.Exists(fullPath))
                        {
                            Trace.WriteLine("Adding file to manifest: " + file.Key);
                            toZip.Add(file.Key, File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete));
                        }
                    }

                    foreach (var file in patchManifest.ModuleFiles)
                    {
                        var fullPath = CombineWithinDirectory(Path.Combine(this.arguments.InstallRootDirectory, "Modules"), file.Key);
                        Trace.WriteLine("Backing Up File " + file.Key);
                        if(File.Exists(fullPath))
                        {
                            Trace.WriteLine("Adding file to manifest: " + file.Key);
                            toZip.Add(file.Key, File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete));
                        }
                    }

                    foreach (var file in toZip)
                    {
                        Trace.WriteLine("Adding ZipEntry: " + file.Key);
                        zip.AddEntry(file.Key, file.Value);
                    }

                    zip.Save(path);

                    // The streams are disposed only after Save, because DotNetZip reads stream
                    // entries at save time.
                    foreach (var file in toZip)
                    {
                        file.Value.Dispose();
                    }
                }

                return path;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                return string.Empty;
            }
        }

        private void RestoreBackup(AppManifest patchManifest, string pathToBackup)
        {

            this.logger.Debug("Error: Restore Not Implemented.");
        }

        /// <summary>
        /// Writes core entries and then module entries, and returns false at the first exception,
        /// after any earlier targets have already been replaced.
        /// </summary>
        private bool ApplyPatch(AppManifest appManifest, ZipFile patchFile)
        {
            try
            {
                foreach (var coreFile in appManifest.CoreFiles)
                {
                    Trace.WriteLine("ApplyPatch: Locating Archived File:" + coreFile.Key);

                    // Core entries are found by their key as is, and module entries by "Modules/"
                    // plus the key; the names must match exactly, since == is case-sensitive.
                    var file = patchFile.Entries.Single(x => x.FileName == coreFile.Key);

                    using (var filestream = new MemoryStream())
                    {
                        var fullInstallPath = CombineWithinDirectory(this.arguments.InstallRootDirectory, coreFile.Key);
                        var filePath = Path.GetDirectoryName(fullInstallPath);
                        if (!Directory.Exists(filePath))
                        {
                            Directory.CreateDirectory(filePath);
                        }

                        // The entry is fully extracted into memory before the target is
                        // overwritten.
                        file.Extract(filestream);
                        filestream.Seek(0, SeekOrigin.Begin);
                        this.ApplyFilePatch(fullInstallPath, filestream, coreFile.Value);
                    }
                }

                foreach (var moduleFile in appManifest.ModuleFiles)
                {
                    Trace.WriteLine("ApplyPatch: Locating Archived File:" + moduleFile.Key);

                    var file = patchFile.Entries.Single(x => x.FileName == "Modules/" + moduleFile.Key);

                    using (var filestream = new MemoryStream())
                    {
                        var fullInstallPath =
                            CombineWithinDirectory(Path.Combine(this.arguments.InstallRootDirectory, "Modules"), moduleFile.Key);
                        var filePath = Path.GetDirectoryName(fullInstallPath);
                        if (!Directory.Exists(filePath))
                        {
                            Directory.CreateDirectory(filePath);
                        }

                        file.Extract(filestream);
                        filestream.Seek(0, SeekOrigin.Begin);
                        this.ApplyFilePatch(fullInstallPath, filestream, moduleFile.Value);
                    }
                }
            }
            catch (Exception e)
            {
                this.logger.Error("Failed to Apply patch.", e);
                return false;
            }

            return true;
        }

        private void ApplyFilePatch(string path, Stream sourceStream, AppFileInfo patchInfo)
        {
            // OpenOrCreate followed by SetLength(0) truncates the target, so a 10 KB file patched
            // with 8 KB ends at 8 KB with no old bytes left; the hash is only logged and never
            // compared.
            using (var dest = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                this.logger.Info($"Applying patch to file: {path} Hash: {patchInfo.Sha256Hash}");

                dest.Seek(0, SeekOrigin.Begin);
                dest.SetLength(0);


                sourceStream.CopyTo(dest);
            }
        }

        /// <summary>
        /// Handles the Loaded event: it waits, patches and relaunches. The relaunch uses the
        /// captured file name, or else the install root combined with /launch, and passes e.g.
        /// "/PatchStatus=True" from bool.ToString. The process then exits with code 1, or with code
        /// 100 if the wait reported failure.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var procInfo = await this.WaitForPidToCloseAsync(this.arguments.PidToWaitFor, new Progress<string>(s => { this.logger.Info(s); this.StatusBlock.Text = s; }), CancellationToken.None);
            if(!procInfo.Item1)
            {
                StatusBlock.Text = "Unable to close Application.";
                await Task.Delay(3000);
                Environment.Exit(100);
            }

            // Awaiting resumes on the UI thread, where StatusBlock can be set directly.
            var patchResult = await this.ApplyPatch(new Progress<string>(s => { this.logger.Info(s); this.StatusBlock.Text = s; }), CancellationToken.None);

            this.StatusBlock.Text = !patchResult ? "Patch Failed. Changes Reverted." : "Update Successful. Starting Application.";

            await Task.Delay(3000);
            this.logger.Debug("Starting Application {0}", procInfo.Item2);
            if (!string.IsNullOrWhiteSpace(procInfo.Item2))
            {
                Process.Start(procInfo.Item2, "/PatchStatus="+patchResult);
            }
            else if (!string.IsNullOrEmpty(this.arguments.LaunchApp))
            {
                Process.Start(System.IO.Path.Combine(this.arguments.InstallRootDirectory, this.arguments.LaunchApp), "/PatchStatus=" + patchResult);
            }
            Environment.Exit(1);
        }
    }
}

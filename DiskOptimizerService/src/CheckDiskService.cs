/*
 * Runs the Windows chkdsk and fsutil tools as background processes on thread-pool tasks, either to
 * scan a drive or to flag it as dirty. Both methods build a command line and stream each output
 * line to an optional progress reporter while collecting it. They check the cancellation token on
 * each output line to terminate the process, then block until it exits. ScanDisk maps chkdsk's
 * exit code to a DiskStatus through ExitCodeToStatus, and the three-argument overload forwards
 * with no progress reporter and no flags.
 */
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Models;
using ProcessService;
using ProcessService.Events;
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DiskOptimizerService
{
    [Export(typeof(IDiskDiagnosticsService))]
    public class CheckDiskService : IDiskDiagnosticsService
    {
        private readonly ILogger logger;

        /// <summary>
        /// Initializes an instance of the <see cref="CheckDiskService"/> class.
        /// </summary>
        /// <param name="settingsService">Settings service.</param>
        [ImportingConstructor]
        public CheckDiskService(ISettingsService settingsService, ILoggingService loggingService)
        {
            this.logger = loggingService.CreateLogger<CheckDiskService>();
        }

        /// <summary>
        /// Returns true when fsutil exits with code 0. The drive string follows "dirty set" exactly
        /// as given, and any environment variables in it are expanded too.
        /// </summary>
        public Task<bool> MarkAsDirtyAsync(string drive, IProgress<string> progress, CancellationToken token)
        {
            return Task.Run(() =>
            {
                var processFilename = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\fsutil.exe");
                var processArgs = Environment.ExpandEnvironmentVariables($"dirty set {drive}");
                var process = new BackgroundProcess(processFilename, processArgs);

                var exitCode = 0;
                var fsutiloutput = new StringBuilder();

                process.ConsoleOutputEvent += (sender, args) =>
                {
                    fsutiloutput.Append(args.Text);
                    progress?.Report(args.Text);
                    // Cancellation is seen only when output arrives, so a process that prints
                    // nothing runs until it exits.
                    if (token.IsCancellationRequested)
                    {
                        process.Terminate();
                    }
                };
                // exitCode stays 0 unless the exit event reports another value, and WaitForExit
                // blocks this pool thread until the process ends.
                process.ProgramExitEvent += (sender, args) => { exitCode = args.ExitCode; };

                process.Start().WaitForExit();
                return exitCode == 0;
            });
        }

        /// <summary>
        /// Each switch is appended with a leading space in a fixed order; for example fix with
        /// RecoverBadSectors and Verbose on drive "E:" gives the arguments " /F /R /V E:".
        /// </summary>
        public Task<IDiskScanResult> ScanDisk(string drive, bool fix, IProgress<string> progress, DiskScanFlags flags, CancellationToken token)
        {
            // Because the token is passed to Task.Run, a token that is already cancelled before
            // the work starts yields a cancelled task rather than a result.
            return Task.Run<IDiskScanResult>(() =>
            {
                var cancelled = false;
                var cmdArgs = string.Empty;
                if (fix)
                {
                    cmdArgs += " /F";
                }

                // The Defrag flag adds /scan only when the reported OS major version is 10 or
                // higher; otherwise the flag has no effect.
                if (flags.HasFlag(DiskScanFlags.Defrag) && Environment.OSVersion.Version.Major >= 10)
                {
                    cmdArgs += " /scan";
                }

                if (flags.HasFlag(DiskScanFlags.RecoverBadSectors))
                {
                    cmdArgs += " /R";
                }

                if (flags.HasFlag(DiskScanFlags.IndexMismatch))
                {
                    cmdArgs += " /I";
                }

                if (flags.HasFlag(DiskScanFlags.CycleCheck))
                {
                    cmdArgs += " /C";
                }

                if (flags.HasFlag(DiskScanFlags.Verbose))
                {
                    cmdArgs += " /V";
                }

                var processFilename = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\chkdsk.exe");
                var processArgs = Environment.ExpandEnvironmentVariables($"{cmdArgs} {drive}");
                var process = new BackgroundProcess(processFilename, processArgs);

                var exitCode = 0;
                var chkdiskOutput = new StringBuilder();

                process.ConsoleOutputEvent += (sender, args) =>
                {
                    chkdiskOutput.AppendLine(args.Text);
                    progress?.Report(args.Text);
                    if (token.IsCancellationRequested)
                    {
                        // The handler sets cancelled and the flag is read after WaitForExit, so a
                        // terminated scan still returns its partial output with Cancelled set to
                        // true.
                        cancelled = true;
                        process.Terminate();
                    }
                };
                process.ProgramExitEvent += (sender, args) => { exitCode = args.ExitCode; };

                process.Start().WaitForExit();
                return new DiskDiagnosticResult
                {
                    Output = chkdiskOutput.ToString(),
                    DiskStatus = ExitCodeToStatus(exitCode, fix),
                    Cancelled = cancelled,
                    Drive = drive
                };
            }, token);
        }

        public Task<IDiskScanResult> ScanDisk(string drive, bool fix, CancellationToken token)
        {
            return ScanDisk(drive, fix, null, DiskScanFlags.None, token);
        }

        /// <summary>
        /// Maps 0 to NoAbnormalities and 1 to Fixed. For 2 the result depends on whether fixing was
        /// requested: fix true gives Fixed and fix false gives NoAbnormalities. Code 3 and any
        /// other code give Error.
        /// </summary>
        private static DiskStatus ExitCodeToStatus(int exitCode, bool fix)
        {
            switch (exitCode)
            {
                case 0:
                    return DiskStatus.NoAbnormalities;
                case 1:
                    return DiskStatus.Fixed;
                case 2:
                    return fix ? DiskStatus.Fixed : DiskStatus.NoAbnormalities;
                case 3:
                default:
                    return DiskStatus.Error;
            }
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Checks disks for errors.
    /// </summary>
    public interface IDiskDiagnosticsService
    {
        /// <summary>
        /// Marks the drive to be checked at the next start.
        /// </summary>
        Task<bool> MarkAsDirtyAsync(string drive, IProgress<string> progress, CancellationToken token);

        Task<IDiskScanResult> ScanDisk(string drive, bool fix, IProgress<string> progress, DiskScanFlags flags, CancellationToken token);

        Task<IDiskScanResult> ScanDisk(string drive, bool fix, CancellationToken token);
    }

    public enum DiskStatus
    {
        NoAbnormalities,
        Fixed,
        Error
    }

    [Flags]
    public enum DiskScanFlags
    {
        None = 0,
        Verbose = 1,
        Defrag = 2,
        RecoverBadSectors = 4,
        IndexMismatch = 8,
        CycleCheck = 16
    }
}

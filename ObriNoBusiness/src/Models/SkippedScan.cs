/*
 * Marks a scan that was skipped, and carries only the selection and cancellation flags.
 */
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace ObriNo.Business.Models
{
    public class SkippedScan : IScanResult
    {
        public bool Cancelled { get; set; }
        public bool IsSelected { get; set; }
    }
}

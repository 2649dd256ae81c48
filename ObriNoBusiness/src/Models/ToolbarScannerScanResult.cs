/*
 * Pairs an inner scan result with the scan type it came from, and adds its own selection and
 * cancellation flags.
 */
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;

namespace ObriNo.Business.Models
{
    public class ToolbarScannerScanResult : IToolbarScannerScanResult
    {
        public bool Cancelled { get; set; }
        public bool IsSelected { get; set; }

        public ScanType ScanType { get; set; }
        public IScanResult ScanResult { get; set; }
    }
}

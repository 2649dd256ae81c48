/*
 * Records one temporary file found by a scan: its path, file name and size, plus selection and
 * cancellation flags.
 */
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace ObriNo.Business.Models
{
    public class TempFileScanResult : ITempFileScanResult
    {
        public string Path { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public bool IsSelected { get; set; }
        public bool Cancelled { get; set; }
    }
}

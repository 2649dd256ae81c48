/*
 * Records one file found by a file-system scan: its path, name and size, plus selection and
 * cancellation flags that both start false.
 */
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace ObriNo.Business.Models
{
    public class FileSystemScanResult : IFileSystemScanResult
    {
        public bool Cancelled { get; set; } = false;
        public string Path { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public bool IsSelected { get; set; } = false;
    }
}

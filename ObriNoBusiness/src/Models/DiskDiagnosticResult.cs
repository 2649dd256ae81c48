using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;

namespace ObriNo.Business.Models
{
    public class DiskDiagnosticResult : IDiskScanResult
    {
        public string Drive { get; set; }
        public DiskStatus DiskStatus { get; set; }
        public string Output { get; set; }
        public bool Cancelled { get; set; }
        public bool IsSelected { get; set; }
    }
}

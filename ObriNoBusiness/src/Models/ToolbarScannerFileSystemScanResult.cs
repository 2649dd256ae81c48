/*
 * Records a file-system detection from the toolbar scan: the browser it belongs to, its path,
 * detection name and severity, and flags for whether it is selected or cancelled.
 */
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Business.Enums;

namespace ObriNo.Business.Models
{
    public class ToolbarScannerFileSystemScanResult : IScanResult
    {
        public BrowserType BrowserType { get; set; }
        public string Path { get; set; }
        public string DetectionName { get; set; }
        public ToolbarDetectionSeverity Severity { get; set; }
        public bool IsSelected { get; set; }
        public bool Cancelled { get; set; }
    }
}

/*
 * Records a registry detection from the toolbar scan: the browser, the key, the value name, the
 * data as text, the detection name and the severity, plus selection and cancellation flags. The
 * registry view is kept private to the class.
 */
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using Microsoft.Win32;
using ObriNo.Business.Enums;

namespace ObriNo.Business.Models
{
    public class ToolbarScannerRegistryScanResult : IScanResult
    {
        public BrowserType BrowserType { get; set; }
        private RegistryView RegistryView { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Data { get; set; }
        public string DetectionName { get; set; }
        public ToolbarDetectionSeverity Severity { get; set; } 
        public bool IsSelected { get; set; }
        public bool Cancelled { get; set; }
    }
}

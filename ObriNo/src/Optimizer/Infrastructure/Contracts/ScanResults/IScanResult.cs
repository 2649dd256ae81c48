namespace Optimizer.Infrastructure.Contracts.ScanResults
{
    /// <summary>
    /// One item found by a scan.
    /// </summary>
    public interface IScanResult
    {
        bool IsSelected { get; set; }
        bool Cancelled { get; set; }
    }

    public interface IRegistryScanResult : IScanResult
    {
        object Data { get; set; }
    }

    public interface IFileSystemScanResult : IScanResult
    {
    }

    public interface ITempFileScanResult : IScanResult
    {
    }

    public interface IDiskScanResult : IScanResult
    {
    }

    public interface IToolbarScannerScanResult : IScanResult
    {
    }

    /// <summary>
    /// The kind of a registry finding.
    /// </summary>
    public enum RegistryScanType
    {
    }
}

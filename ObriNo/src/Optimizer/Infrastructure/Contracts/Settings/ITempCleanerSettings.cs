namespace Optimizer.Infrastructure.Contracts.Settings
{
    public interface ITempCleanerSettings
    {
        bool SkipSystemFiles { get; set; }
        bool SkipReadOnlyFiles { get; set; }
        bool ScanSystemFolders { get; set; }
    }
}

namespace Optimizer.Infrastructure.Contracts
{
    public enum ScanStatus
    {
        Running,
        Completed,
        Skipped,
        Disabled
    }
}

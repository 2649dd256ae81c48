namespace Optimizer.Infrastructure.Contracts.Settings
{
    public interface IToolbarScannerSettings
    {
        bool IsEnabled { get; set; }
    }
}

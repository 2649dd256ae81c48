namespace Optimizer.Infrastructure.Contracts.Settings
{
    public interface IOptimizerSettings
    {
        bool IsEnabled { get; set; }
    }
}

namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface IBrowserScanSetupService
    {
    }
}

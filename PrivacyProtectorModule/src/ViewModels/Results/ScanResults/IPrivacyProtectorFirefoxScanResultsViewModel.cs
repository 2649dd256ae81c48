using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Results.ScanResults
{
    public interface IPrivacyProtectorFirefoxScanResultsViewModel : IViewModel
    {
    }
}

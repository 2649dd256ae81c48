using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Results.ScanResults
{
    public interface IPrivacyProtectorEdgeScanResultsViewModel : IViewModel
    {
    }
}

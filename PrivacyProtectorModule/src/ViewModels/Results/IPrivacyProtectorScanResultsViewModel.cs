using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Results
{
    public interface IPrivacyProtectorScanResultsViewModel : IViewModel
    {
    }
}

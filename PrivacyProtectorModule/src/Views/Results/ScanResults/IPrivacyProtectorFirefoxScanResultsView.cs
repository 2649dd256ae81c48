using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views.Results.ScanResults
{
    public interface IPrivacyProtectorFirefoxScanResultsView : IView
    {
    }
}

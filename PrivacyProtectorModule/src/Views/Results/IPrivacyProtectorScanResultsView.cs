using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views.Results
{
    public interface IPrivacyProtectorScanResultsView : IView
    {
    }
}

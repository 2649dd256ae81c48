using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Results.History
{
    public interface IChromeHistoryResultsViewModel : IViewModel
    {
    }
}

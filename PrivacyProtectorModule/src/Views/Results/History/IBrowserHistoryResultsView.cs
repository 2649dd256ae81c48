using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views.Results.History
{
    public interface IBrowserHistoryResultsView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views.Results.Cache
{
    public interface IBrowserCacheResultsView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Results.Cache
{
    public interface IChromeCacheResultsViewModel : IViewModel
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Results.Cookies
{
    public interface IChromeCookieResultsViewModel : IViewModel
    {
    }
}

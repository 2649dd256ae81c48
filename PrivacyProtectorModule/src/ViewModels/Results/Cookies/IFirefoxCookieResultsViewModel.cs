using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Results.Cookies
{
    public interface IFirefoxCookieResultsViewModel : IViewModel
    {
    }
}

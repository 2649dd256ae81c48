using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views.Results.Cookies
{
    public interface IBrowserCookieResultsView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views
{
    public interface IPrivacyProtectorCardView : IView
    {
    }
}

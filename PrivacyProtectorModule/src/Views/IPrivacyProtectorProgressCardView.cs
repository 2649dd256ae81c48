using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views
{
    public interface IPrivacyProtectorProgressCardView : IView
    {
    }
}

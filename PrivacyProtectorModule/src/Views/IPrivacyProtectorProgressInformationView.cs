using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views
{
    public interface IPrivacyProtectorProgressInformationView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels
{
    public interface IPrivacyProtectorProgressInformationViewModel : IViewModel
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Settings
{
    public interface IPrivacyProtectorSettingsContentViewModel : IViewModel
    {
    }
}

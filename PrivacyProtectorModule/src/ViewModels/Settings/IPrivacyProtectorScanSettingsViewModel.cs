using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.ViewModels.Settings
{
    public interface IPrivacyProtectorScanSettingsViewModel : IViewModel
    {
    }
}

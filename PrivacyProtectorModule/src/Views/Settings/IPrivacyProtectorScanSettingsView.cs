using Optimizer.Infrastructure.Contracts;

namespace PrivacyProtectorModule.Views.Settings
{
    public interface IPrivacyProtectorScanSettingsView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Settings
{
    public interface IToolbarScannerScanSettingsViewModel : IViewModel
    {
    }
}

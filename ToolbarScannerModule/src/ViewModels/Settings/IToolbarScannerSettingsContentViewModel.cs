using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Settings
{
    public interface IToolbarScannerSettingsContentViewModel : IViewModel
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Settings
{
    public interface IToolbarScannerSettingsToolbarView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Settings.Quarantine
{
    public interface IToolbarScannerQuarantineView : IView
    {
    }
}

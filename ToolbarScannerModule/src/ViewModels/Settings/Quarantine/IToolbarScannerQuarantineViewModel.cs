using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Settings.Quarantine
{
    public interface IToolbarScannerQuarantineViewModel : IViewModel
    {
    }
}

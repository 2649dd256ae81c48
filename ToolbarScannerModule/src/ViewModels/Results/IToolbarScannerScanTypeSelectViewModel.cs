using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results
{
    public interface IToolbarScannerScanTypeSelectViewModel : IViewModel
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results
{
    public interface IToolbarScannerScanResultsViewModel : IViewModel
    {
    }
}

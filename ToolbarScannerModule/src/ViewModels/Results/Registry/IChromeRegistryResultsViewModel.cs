using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results.Registry
{
    public interface IChromeRegistryResultsViewModel : IViewModel
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results.Registry
{
    public interface IToolbarScannerRegistryResultsViewModelBase : IViewModel
    {
    }
}

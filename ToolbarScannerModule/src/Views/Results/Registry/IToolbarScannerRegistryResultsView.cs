using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results.Registry
{
    public interface IToolbarScannerRegistryResultsView : IView
    {
    }
}

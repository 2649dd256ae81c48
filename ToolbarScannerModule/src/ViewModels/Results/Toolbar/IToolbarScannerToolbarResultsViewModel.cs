using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results.Toolbar
{
    public interface IToolbarScannerToolbarResultsViewModel : IViewModel
    {
    }
}

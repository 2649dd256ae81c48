using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels
{
    public interface IToolbarScannerResultsViewModel : IViewModel
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results.FileSystem
{
    public interface IInternetExplorerFileSystemResultsViewModel : IViewModel
    {
    }
}

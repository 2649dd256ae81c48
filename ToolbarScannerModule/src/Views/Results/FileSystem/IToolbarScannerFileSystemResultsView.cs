using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results.FileSystem
{
    public interface IToolbarScannerFileSystemResultsView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results.Toolbar
{
    public interface IToolbarScannerToolbarResultsView : IView
    {
    }
}

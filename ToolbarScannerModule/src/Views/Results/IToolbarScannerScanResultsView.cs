using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results
{
    public interface IToolbarScannerScanResultsView : IView
    {
    }
}

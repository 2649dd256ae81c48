using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results.ScanResults
{
    public interface IInternetExplorerScanResultsView : IView
    {
    }
}

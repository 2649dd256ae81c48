using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results.ScanResults
{
    public interface IFirefoxScanResultsViewModel : IViewModel
    {
    }
}

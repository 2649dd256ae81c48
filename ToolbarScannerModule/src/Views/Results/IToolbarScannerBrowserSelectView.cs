using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results
{
    public interface IToolbarScannerBrowserSelectView : IView
    {
    }
}

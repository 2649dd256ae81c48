using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views
{
    public interface IToolbarScannerCardView : IView
    {
    }
}

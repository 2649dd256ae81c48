using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views
{
    public interface IToolbarScannerProgressCardView : IView
    {
    }
}

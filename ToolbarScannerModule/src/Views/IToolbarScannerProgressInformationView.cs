using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views
{
    public interface IToolbarScannerProgressInformationView : IView
    {
    }
}

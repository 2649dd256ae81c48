using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Dialog
{
    public interface IDeleteDialogView : IView
    {
    }
}

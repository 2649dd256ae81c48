using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Dialog
{
    public interface IDeleteDialogViewModel : IViewModel
    {
    }
}

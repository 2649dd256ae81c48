using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Dialog
{
    public interface IRestoreDialogViewModel : IViewModel
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace StartupModule.ViewModels.Dialog
{
    public interface IUpdateDialogViewModel : IViewModel
    {
    }
}

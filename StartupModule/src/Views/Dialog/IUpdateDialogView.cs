using Optimizer.Infrastructure.Contracts;

namespace StartupModule.Views.Dialog
{
    public interface IUpdateDialogView : IView
    {
    }
}

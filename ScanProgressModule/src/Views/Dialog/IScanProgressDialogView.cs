using Optimizer.Infrastructure.Contracts;

namespace ScanProgressModule.Views.Dialog
{
    public interface IScanProgressDialogView : IView
    {
    }
}

/*
 * Extends IViewModel with settable description and cancel-button text plus a settable BeforeScan
 * flag.
 */
using Optimizer.Infrastructure.Contracts;

namespace ObriNo.Infrastructure.Contracts
{
    public interface IScanProgressDialogViewModel : IViewModel
    {
        string Description { get; set; }
        string CancelButtonText { get; set; }
        bool BeforeScan { get; set; }
    }
}

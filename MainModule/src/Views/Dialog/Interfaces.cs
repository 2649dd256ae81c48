using Optimizer.Infrastructure.Contracts;

namespace MainModule.Views.Dialog
{
    // MainModule's own activation view contract: StartupModule exports an activation view of its own.
    public interface IActivateDialogView : IView { }

    public interface ICloseDialogView : IView { }

    public interface IPostCleanupDialogView : IView { }

    public interface IRebootRequiredDialogView : IView { }

    public interface IScanAgainConfirmationView : IView { }

    public interface IThirdPartyLicensesView : IView { }
}

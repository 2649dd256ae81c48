using Optimizer.Infrastructure.Contracts;

namespace MainModule.ViewModels.Dialog
{
    public interface IActivateDialogViewModel : IViewModel
    {
        string ProductKey { get; set; }
    }

    public interface IPostCleanupDialogViewModel : IViewModel
    {
        void SetRebootRequired();
    }

    public interface IRebootRequiredDialogViewModel : IViewModel { }

    public interface IScanAgainConfirmationViewModel : IViewModel { }

    public interface IThirdPartyLicenseViewModel : IViewModel { }
}

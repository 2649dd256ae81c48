namespace Optimizer.Infrastructure.Contracts
{
    /// <summary>
    /// The main window's view model.
    /// </summary>
    public interface IShellViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the window's root dialog host ("RootDialog") shows a dialog.
        /// </summary>
        bool RootDialogHostIsOpen { get; }
    }
}

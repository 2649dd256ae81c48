using MaterialDesignThemes.Wpf;

namespace Optimizer.Infrastructure.Contracts
{
    /// <summary>
    /// The message queue of the main window's snackbar.
    /// </summary>
    public interface IMainSnackbarMessageQueue
    {
        SnackbarMessageQueue MessageQueue { get; }
    }
}

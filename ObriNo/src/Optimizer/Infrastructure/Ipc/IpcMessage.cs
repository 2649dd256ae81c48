using Optimizer.Infrastructure.Ipc.Commands;

namespace Optimizer.Infrastructure.Ipc
{
    /// <summary>
    /// A message from another instance of the program.
    /// </summary>
    public class IpcMessage
    {
        public IpcCommands Command { get; set; }
        public object Message { get; set; }
    }
}

namespace Optimizer.Infrastructure.Ipc.Commands
{
    public enum IpcCommands
    {
        /// <summary>
        /// Bring the running program's window to the front.
        /// </summary>
        ActivateChild,

        /// <summary>
        /// The program was started through its URL; Message holds the URL.
        /// </summary>
        CustomUrlActivated
    }
}

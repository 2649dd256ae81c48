namespace Optimizer.Infrastructure.Contracts.Services
{
    public interface IProcessService
    {
        /// <summary>
        /// Closes every running process of that name; true if none is left running.
        /// </summary>
        bool CloseProcess(string processName);

        bool ProcessExists(string processName);
    }
}

namespace Optimizer.Infrastructure.Contracts
{
    /// <summary>
    /// A view model and the view it drives.
    /// </summary>
    public interface IViewModel
    {
        IView View { get; }
    }
}

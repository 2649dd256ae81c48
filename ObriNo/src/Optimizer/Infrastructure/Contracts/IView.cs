namespace Optimizer.Infrastructure.Contracts
{
    /// <summary>
    /// A view; its view model is its data context.
    /// </summary>
    public interface IView
    {
        IViewModel ViewModel { get; set; }
    }
}

namespace Optimizer.Infrastructure.Contracts
{
    public interface IActivateDialogView : IView
    {
    }
}

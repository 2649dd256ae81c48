namespace Optimizer.Infrastructure.Contracts
{
    public interface ICloseDialogViewModel : IViewModel
    {
    }
}

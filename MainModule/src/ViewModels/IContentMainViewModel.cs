using Optimizer.Infrastructure.Contracts;

namespace MainModule.ViewModels
{
    public interface IContentMainViewModel : IViewModel { }
}

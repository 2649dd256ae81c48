using Optimizer.Infrastructure.Contracts;

namespace StartupModule.ViewModels
{
    public interface IStartupAdbarViewModel : IViewModel
    {
    }
}

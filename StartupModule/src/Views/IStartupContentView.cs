using Optimizer.Infrastructure.Contracts;

namespace StartupModule.Views
{
    public interface IStartupContentView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace StartupModule.Views
{
    public interface IStartupToolbarView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace MainModule.Views
{
    public interface IContentMainView : IView { }
}

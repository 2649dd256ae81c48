using Optimizer.Infrastructure.Contracts;

namespace MainModule.Views.About
{
    public interface IAboutView : IView { }
}

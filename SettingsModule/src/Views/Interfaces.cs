using Optimizer.Infrastructure.Contracts;

namespace SettingsModule.Views
{
    public interface ISettingsContentView : IView { }

    public interface IGeneralSettingsView : IView { }
}

using Optimizer.Infrastructure.Contracts;

namespace MainModule.Views.Settings
{
    public interface IMainModuleSettingsContentView : IView { }

    public interface IMainModuleSettingsToolbarView : IView { }

    public interface IMainModuleRestoreSettingsView : IView { }
}

using Optimizer.Infrastructure.Contracts;

namespace MainModule.ViewModels.Settings
{
    public interface IMainModuleSettingsContentViewModel : IViewModel { }

    public interface IMainModuleSettingsToolbarViewModel : IViewModel { }

    public interface IMainModuleRestoreSettingsViewModel : IViewModel { }
}

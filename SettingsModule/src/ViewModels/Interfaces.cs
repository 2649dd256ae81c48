using Optimizer.Infrastructure.Contracts;

namespace SettingsModule.ViewModels
{
    public interface ISettingsContentViewModel : IViewModel { }

    public interface IGeneralSettingsViewModel : IViewModel { }
}

using Optimizer.Infrastructure.Contracts;

namespace SpeedBoosterModule.ViewModels
{
    public interface ISpeedBoosterCardViewModel : IViewModel { }

    public interface ISpeedBoosterProgressCardViewModel : IViewModel { }

    public interface ISpeedBoosterProgressInformationViewModel : IViewModel { }
}

namespace SpeedBoosterModule.ViewModels.Settings
{
    public interface ISpeedBoosterSettingsContentViewModel : IViewModel { }
}

namespace SpeedBoosterModule.ViewModels.Results.TempFiles
{
    public interface ISpeedBoosterTempFilesResultsViewModel : IViewModel { }
}

namespace SpeedBoosterModule.ViewModels.Results.FileSystem
{
    public interface ISpeedBoosterFileSystemResultsViewModel : IViewModel
    {
        bool FileSystemFixSelected { get; }
    }
}

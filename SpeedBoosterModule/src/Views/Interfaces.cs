using Optimizer.Infrastructure.Contracts;

namespace SpeedBoosterModule.Views
{
    public interface ISpeedBoosterCardView : IView { }

    public interface ISpeedBoosterProgressCardView : IView { }

    public interface ISpeedBoosterProgressInformationView : IView { }
}

namespace SpeedBoosterModule.Views.Settings
{
    public interface ISpeedBoosterSettingsContentView : IView { }
}

namespace SpeedBoosterModule.Views.Results.TempFiles
{
    public interface ISpeedBoosterTempFilesResultsView : IView { }
}

namespace SpeedBoosterModule.Views.Results.FileSystem
{
    public interface ISpeedBoosterFileSystemResultsView : IView { }
}

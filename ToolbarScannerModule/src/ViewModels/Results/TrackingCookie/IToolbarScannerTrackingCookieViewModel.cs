using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.ViewModels.Results.TrackingCookie
{
    public interface IToolbarScannerTrackingCookieViewModel : IViewModel
    {
    }
}

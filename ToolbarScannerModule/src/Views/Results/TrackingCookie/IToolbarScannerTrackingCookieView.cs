using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerModule.Views.Results.TrackingCookie
{
    public interface IToolbarScannerTrackingCookieView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ScanProgressModule.Views
{
    public interface IScanProgressContentView : IView
    {
    }
}

using Optimizer.Infrastructure.Contracts;

namespace ScanProgressModule.ViewModels
{
    public interface IScanProgressContentViewModel : IViewModel
    {
    }
}

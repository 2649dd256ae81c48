using Optimizer.Infrastructure.Contracts.Services;
using Prism.Mef.Modularity;
using Prism.Modularity;
using System.ComponentModel.Composition;

namespace BrandingSupportService
{
    [ModuleExport(typeof(BrandingSupportModule), InitializationMode = InitializationMode.OnDemand)]
    public class BrandingSupportModule : IModule
    {
        [ImportingConstructor]
        public BrandingSupportModule()
        {
        }

        public void Initialize() { }
    }
}

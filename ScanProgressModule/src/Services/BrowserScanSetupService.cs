/*
 * Supplies the MEF export for IBrowserScanSetupService. Its importing constructor stores the
 * injected event aggregator in a readonly field, which is all the state it holds; it declares no
 * other members.
 */
using System.ComponentModel.Composition;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using ObriNo.Infrastructure.Contracts;
using Prism.Events;
using Prism.Regions;

namespace ScanProgressModule.Services
{
    [Export(typeof(IBrowserScanSetupService))]
    class BrowserScanSetupService : IBrowserScanSetupService

        {
        #region Fields

        private readonly IEventAggregator eventAggregator;


        #endregion

        #region MefImporting

        [ImportingConstructor]
        public BrowserScanSetupService(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        #endregion
    }
}

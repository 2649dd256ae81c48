using System.Collections.Generic;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;

namespace PrivacyProtectorModule.Views.Results
{
    /// <summary>
    /// Ticking or unticking an item of a browser's cookies, history or cache list moves the count of that list and the
    /// results total together.
    /// </summary>
    internal static class BrowserResultSelection
    {
        public static void Publish(IEventAggregator eventAggregator, bool selected, BrowserType browser, string list)
        {
            var count = new KeyValuePair<BrowserType, string>(browser, list);
            if (selected)
            {
                eventAggregator.GetEvent<PrivacyProtectorIncrementCountEvent>().Publish(count);
                eventAggregator.GetEvent<IncrementScanResultTotalEvent>().Publish();
            }
            else
            {
                eventAggregator.GetEvent<PrivacyProtectorDecrementCountEvent>().Publish(count);
                eventAggregator.GetEvent<DecrementScanResultTotalEvent>().Publish();
            }
        }
    }
}

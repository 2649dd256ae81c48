using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Finds and removes the cache, cookies, history and extensions of a browser.
    /// </summary>
    public interface IBrowserCleanerService
    {
        Task<BrowserItemScanResult> GetCachedContentForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser, CancellationToken cancellationToken);

        Task<BrowserItemScanResult> GetCookiesForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser, CancellationToken cancellationToken);

        Task<BrowserItemScanResult> GetHistoryForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser, CancellationToken cancellationToken);

        Task<BrowserItemScanResult> GetExtensionsForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser, CancellationToken cancellationToken);

        Task<BrowserItemScanResult> DeleteItemsAsync(IList<BrowserItemBase> items, Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken);
    }
}

/*
 * Exposes browser cleaning as async operations: scanning cached content, cookies, history or
 * extensions for one chosen browser, and deleting items across all browsers. The constructor
 * builds four adapters, for Chrome, Internet Explorer, Edge and Mozilla. Each adapter gets the
 * shared file system service and delegates that send its debug and error messages to this class's
 * logger. Each scan method runs on the thread pool, picks one adapter by BrowserType, copies what
 * that adapter returns into a new BrowserItemScanResult, and logs any failure instead of
 * rethrowing it. Deletion hands the same item list to all four adapters in turn and gathers what
 * they report as deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using BrowserService.Adapters;

namespace BrowserService
{
    /// <summary>
    /// Exported under the IBrowserCleanerService contract, so MEF builds the instance through the
    /// importing constructor below.
    /// </summary>
    [Export(typeof (IBrowserCleanerService))]
    public class BrowserCleanerService : IBrowserCleanerService
	{
        private ILogger Logger { get; set; }
        private ISettingsService SettingsService { get; set; }
        private IFileSystemService FileSystemSerice { get; set; }
        /// <summary>
        /// The four adapters are created once in the constructor and reused by every call; nothing
        /// in this class replaces them afterwards.
        /// </summary>
        private BrowserServiceAdapterBase MozBrowserService { get; set; }
        private BrowserServiceAdapterBase InternetExplorerBrowserService { get; set; }
        private BrowserServiceAdapterBase MicrosoftEdge { get; set; }
        private BrowserServiceAdapterBase ChromeBrowserService { get; set; }

        [ImportingConstructor]
        public BrowserCleanerService(ILoggingService loggingService, ISettingsService settingsService, IFileSystemService fileSystemService)
        {
            // Logger is assigned before the adapters are built because their lambdas read Logger
            // each time they run, so it is already set even if an adapter logs while it is being
            // constructed.
            Logger = loggingService.CreateLogger<BrowserCleanerService>();
            SettingsService = settingsService;
            FileSystemSerice = fileSystemService;
            // Each adapter gets three callbacks, for debug text, error text, and error text with
            // an exception, and all three route to Logger.
            MozBrowserService = new MozillaServiceAdapter((message) => Logger.Debug(message), (message) => Logger.Error(message), (message, exception) => Logger.Error(message, exception), fileSystemService);
            InternetExplorerBrowserService = new InternetExplorerServiceAdapter((message) => Logger.Debug(message), (message) => Logger.Error(message), (message, exception) => Logger.Error(message, exception), fileSystemService);
            MicrosoftEdge = new EdgeBrowserServiceAdapter((message) => Logger.Debug(message), (message) => Logger.Error(message), (message, exception) => Logger.Error(message, exception), fileSystemService);
            ChromeBrowserService = new ChromiumBrowserServiceAdapter((message) => Logger.Debug(message), (message) => Logger.Error(message), (message, exception) => Logger.Error(message, exception), fileSystemService);
        }
        
        public Task<BrowserItemScanResult> GetCachedContentForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser, CancellationToken cancellationToken)
        {
            // The token is not passed to Task.Run, only to the adapter, so cancellation can take
            // effect only inside the adapter call.
            return Task.Run(() =>
            {
                BrowserItemScanResult result = new BrowserItemScanResult();

                try
                {

                    // Exactly one adapter is queried. An unknown BrowserType throws
                    // ArgumentOutOfRangeException, which the catch below turns into a log entry,
                    // and the caller gets an empty result.
                    switch (browser)
                    {
                        case BrowserType.Chrome:
                            result.FoundItems.AddRange(ChromeBrowserService.GetCachedContent(callback, cancellationToken));
                            break;
                        case BrowserType.InternetExplorer:
                            result.FoundItems.AddRange(InternetExplorerBrowserService.GetCachedContent(callback, cancellationToken));
                            break;
                        case BrowserType.MicrosoftEdge:
                            result.FoundItems.AddRange(MicrosoftEdge.GetCachedContent(callback, cancellationToken));
                            break;
                        case BrowserType.Mozilla:
                            result.FoundItems.AddRange(MozBrowserService.GetCachedContent(callback, cancellationToken));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                catch (Exception exception)
                {
                    // Every exception, including one thrown by the adapter, is logged and
                    // swallowed. The returned task therefore completes normally, with whatever had
                    // been added to result before the failure.
                    Logger.Error("Failed to get cookies for browser.", exception);
                }

                return result;
            });
        }
        /// <summary>
        /// Uses the same dispatch and error handling as GetCachedContentForBrowser, but calls each
        /// adapter's GetCookies.
        /// </summary>
        public Task<BrowserItemScanResult> GetCookiesForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                BrowserItemScanResult result = new BrowserItemScanResult();

                try
                {

                    switch (browser)
                    {
                        case BrowserType.Chrome:
                            result.FoundItems.AddRange(ChromeBrowserService.GetCookies(callback, cancellationToken));
                            break;
                        case BrowserType.InternetExplorer:
                            result.FoundItems.AddRange(InternetExplorerBrowserService.GetCookies(callback, cancellationToken));
                            break;
                        case BrowserType.MicrosoftEdge:
                            result.FoundItems.AddRange(MicrosoftEdge.GetCookies(callback, cancellationToken));
                            break;
                        case BrowserType.Mozilla:
                            result.FoundItems.AddRange(MozBrowserService.GetCookies(callback, cancellationToken));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                catch (Exception exception)
                {
                    Logger.Error("Failed to get cookies for browser.", exception);
                }

                return result;
            });
        }

	    /// <summary>
	    /// Uses the same dispatch and error handling as the cookie scan, but calls each adapter's
	    /// GetHistory.
	    /// </summary>
	    public Task<BrowserItemScanResult> GetHistoryForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser,
	        CancellationToken cancellationToken)
	    {
	        return Task.Run(() =>
	        {
	            BrowserItemScanResult result = new BrowserItemScanResult();

	            try
	            {

	                switch (browser)
                    {
                        case BrowserType.Chrome:
                            result.FoundItems.AddRange(ChromeBrowserService.GetHistory(callback, cancellationToken));
                            break;
                        case BrowserType.InternetExplorer:
                            result.FoundItems.AddRange(InternetExplorerBrowserService.GetHistory(callback, cancellationToken));
                            break;
                        case BrowserType.MicrosoftEdge:
                            result.FoundItems.AddRange(MicrosoftEdge.GetHistory(callback, cancellationToken));
                            break;
                        case BrowserType.Mozilla:
                            result.FoundItems.AddRange(MozBrowserService.GetHistory(callback, cancellationToken));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
	            }
	            catch (Exception exception)
	            {
					Logger.Error("Failed to get history for browser.", exception);
	            }
	            
                return result;

	        });
	    }

        /// <summary>
        /// Unlike the other scans, this method adds items one at a time as each adapter yields
        /// them. If enumeration fails partway, the extensions already added stay in the result.
        /// </summary>
        public Task<BrowserItemScanResult> GetExtensionsForBrowser(Func<BrowserItemBase, bool> callback, BrowserType browser, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                BrowserItemScanResult result = new BrowserItemScanResult();

                try
                {
                    switch (browser)
                    {
                        case BrowserType.Chrome:
                            // For Chrome the callback is only handed to the adapter; this loop
                            // does not invoke it again.
                            foreach (var extension in ChromeBrowserService.GetExtensions(callback, cancellationToken))
                            {
                                result.FoundItems.Add(extension);
                            }
                            break;
                        case BrowserType.InternetExplorer:
                            foreach (var extension in InternetExplorerBrowserService.GetExtensions(callback, cancellationToken))
                            {
                                // For IE the callback runs here on each extension as well as being
                                // passed to the adapter. Its bool result is ignored, and the item
                                // is added either way.
                                callback(extension);
                                result.FoundItems.Add(extension);
                            }
                            break;
                        case BrowserType.MicrosoftEdge:
                            // Edge has no extension lookup: this case leaves the result empty and
                            // throws nothing.
                            break;
                        case BrowserType.Mozilla:
                            // Mozilla is handled like the IE case: the callback runs per
                            // extension, and every extension is added.
                            foreach (var extension in MozBrowserService.GetExtensions(callback, cancellationToken))
                            {
                                callback(extension);
                                result.FoundItems.Add(extension);
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("Failed to get Extensions for browser.", exception);
                }

                return result;

            });
        }

	    /// <summary>
	    /// Every adapter receives the same full items list and callback, not a subset for its own
	    /// browser, in this fixed order: Chrome, Mozilla, Edge, then Internet Explorer.
	    /// </summary>
	    public Task<BrowserItemScanResult> DeleteItemsAsync(IList<BrowserItemBase> items, Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
	    {
	        return Task.Run(() =>
	        {
	            BrowserItemScanResult result = new BrowserItemScanResult();

	            List<BrowserItemBase> deletedItems = new List<BrowserItemBase>();

                // Each adapter call has its own try/catch, so a failure in one browser is logged
                // and the remaining browsers are still processed. deletedItems keeps whatever
                // earlier adapters returned.
                try
                {
                    deletedItems.AddRange(ChromeBrowserService.DeleteBrowserItems(items, callback, cancellationToken));
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to delete chrome browser items.", ex);
                }

                try
                {
                    deletedItems.AddRange(MozBrowserService.DeleteBrowserItems(items, callback, cancellationToken));
                }
                catch (Exception ex)
                {
					Logger.Error("Failed to delete mozilla browser items.", ex);

                }

                try
                {
                    deletedItems.AddRange(
                        MicrosoftEdge.DeleteBrowserItems(items, callback, cancellationToken));
                }
                catch (Exception ex)
                {
					Logger.Error("Failed to delete edge browser items.", ex);

                }

                try
                {
                    deletedItems.AddRange(InternetExplorerBrowserService.DeleteBrowserItems(items, callback, cancellationToken));
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to delete IE Browser items.", ex);
                }
                // Copied into the result only after all four adapter calls have run.
                result.FoundItems.AddRange(deletedItems);
	            return result;
	        });
	    }
    }
}

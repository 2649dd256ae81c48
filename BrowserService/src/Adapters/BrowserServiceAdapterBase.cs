/*
 * Defines the abstract base that browser-specific adapters derive from: it fixes the listing and
 * deletion operations each adapter must supply and hands the three logging delegates to
 * LogAdapter. The listing methods take a per-item callback and a cancellation token. The two
 * helpers catch file-system exceptions, log them and return a fallback value, so callers never see
 * the exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Optimizer.Infrastructure.Contracts.Services;

namespace BrowserService.Adapters
{
    abstract class BrowserServiceAdapterBase : LogAdapter
    {
        #region Constructor

        protected BrowserServiceAdapterBase(
            LogDebugMessage debugMessageHandler,
            LogErrorMessage errorMessageHandler,
            LogExceptionMessage exceptionMessageHandler)
            : base(debugMessageHandler, errorMessageHandler, exceptionMessageHandler)
        {
        }

        #endregion
        #region IBrowserServiceAdapter implementation

        public abstract IList<BrowserHistoryItem> GetHistory(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken);
        public abstract IList<BrowserCookieItem> GetCookies(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken);
        public abstract IList<BrowserCacheItem> GetCachedContent(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken);
        public abstract IList<BrowserExtensionItem> GetExtensions(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken);
        public abstract bool DeleteBrowserItem(BrowserItemBase itemToPurge);
        public abstract List<BrowserItemBase> DeleteBrowserItems(IEnumerable<BrowserItemBase> items, Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken);

        #endregion
        #region Protected methods

        protected DateTime SafeGetFileCreationTime(string filename)
        {
            try
            {
                // A path that does not exist does not throw here; File.GetCreationTime returns its
                // fixed 1601 placeholder time instead.
                return File.GetCreationTime(filename);
            }
            catch (System.Exception exception)
            {
                LogException("Failed to get file Creation Time.", exception);
            }

            // Only reached after a caught exception, such as an invalid path or denied access.
            return DateTime.MinValue;
        }
        protected long SafeGetFileSize(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    // A missing file returns 0 without logging, so 0 can mean missing, empty or
                    // failed.
                    return 0;
                }

                var file = new FileInfo(filename);

                // If the file vanishes after the Exists check, Length throws and the catch below
                // returns 0.
                return file.Length;
            }
            catch (System.Exception exception)
            {
                LogException("Failed to get item file size.", exception);
            }

            return 0;
        }

        #endregion
    }
}

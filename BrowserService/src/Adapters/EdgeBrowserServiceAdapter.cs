using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrowserService.EdgeInternals;
using Optimizer.Infrastructure.Contracts.Services;

namespace BrowserService.Adapters
{
    internal class EdgeBrowserServiceAdapter : BrowserServiceAdapterBase
    {
        private readonly IFileSystemService fileSystemService;
        /// <summary>
        /// Relative to the local application data folder; GetCookies scans each subdirectory of
        /// this folder whose name starts with "#!" for a MicrosoftEdge\Cookies folder.
        /// </summary>
        private const string EdgeApplicationCacheDirectory = "Packages\\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\\AC";

        public EdgeBrowserServiceAdapter(LogDebugMessage debugMessageHandler, LogErrorMessage errorMessageHandler, LogExceptionMessage exceptionMessageHandler, IFileSystemService fileSystemService) 
            : base(debugMessageHandler, errorMessageHandler, exceptionMessageHandler)
        {
            this.fileSystemService = fileSystemService;
        }

        /// <summary>
        /// Always returns a new empty list; the callback and cancellation token are not consulted.
        /// </summary>
        public override IList<BrowserHistoryItem> GetHistory(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            return new List<BrowserHistoryItem>();
        }

        public override IList<BrowserCookieItem> GetCookies(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            var results = new List<BrowserCookieItem>();
            // If the joined path does not exist, an empty list is returned rather than throwing.
            var packagesDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), EdgeApplicationCacheDirectory);
            if (!Directory.Exists(packagesDirectory))
            {
                return results;
            }

            // ToList collects the matching directory names once, before any cookie file is read.
            var directories = Directory.EnumerateDirectories(packagesDirectory, "#!*").ToList();

            foreach (var dir in directories)
            {
                var profilePath = Path.Combine(dir, "MicrosoftEdge", "Cookies");
                if (!Directory.Exists(profilePath))
                {
                    continue;
                }
                
                // Only files with a .txt extension are parsed, and each file's cookies are
                // appended to the results in enumeration order.
                foreach (var file in Directory.EnumerateFiles(profilePath, "*.txt"))
                {
                    results.AddRange(EdgeCookieParser.ParseCookieFile(file));
                }
            }

            return results;
        }

        public override IList<BrowserCacheItem> GetCachedContent(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            return new List<BrowserCacheItem>();            
        }

        public override IList<BrowserExtensionItem> GetExtensions(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            return new List<BrowserExtensionItem>();
        }

        public override List<BrowserItemBase> DeleteBrowserItems(IEnumerable<BrowserItemBase> items, Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            var leftovers = new List<BrowserItemBase>();

            foreach (var browserItem in items)
            {
                // Items for other browsers are skipped and never added to leftovers, so the
                // returned list holds only Edge items.
                if (browserItem.Browser != BrowserType.Edge)
                {
                    continue;
                }

                // Cancellation is checked before each Edge item, so items not yet reached are
                // neither deleted nor reported as leftovers.
                if (cancellationToken.IsCancellationRequested)
                {
                    return leftovers;
                }

                // A false answer from the callback ends the whole pass, not just this item; a null
                // callback lets every item through.
                if (callback != null && !callback(browserItem))
                {
                    return leftovers;
                }
                
                // For example, with three Edge items where only the second fails to delete, the
                // returned list holds just that second item.
                if (!DeleteBrowserItem(browserItem))
                {
                    leftovers.Add(browserItem);
                }
            }

            return leftovers;
        }

        /// <summary>
        /// Only Edge cookie items can be deleted here; any other item type yields false, which
        /// DeleteBrowserItems records as a leftover.
        /// </summary>
        public override bool DeleteBrowserItem(BrowserItemBase itemToPurge)
        {
            if (itemToPurge.Browser != BrowserType.Edge)
            {
                return false;
            }

            var cookieItem = itemToPurge as BrowserCookieItem;
            if (cookieItem != null)
            {
                return EdgeCookieParser.RemoveItemFromCookieFile(cookieItem.ProfileName, cookieItem);
            }

            return false;
        }
    }
}

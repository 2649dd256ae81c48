/*
 * Internet Explorer's cookies, history and cache are entries of the WinINet URL cache: cookies are
 * the "Cookie:" entries, history the "Visited:" entries, the cache every other entry. They are listed
 * with FindFirst/NextUrlCacheEntry and deleted with DeleteUrlCacheEntry. Its extensions are the
 * browser helper objects and toolbars registered under HKLM and HKCU. Where WinINet is missing (off
 * Windows) the lists are empty and deletes fail, with the error logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Optimizer.Infrastructure.Contracts.Services;

namespace BrowserService.Adapters
{
    internal class InternetExplorerServiceAdapter : BrowserServiceAdapterBase
    {
        private const string CookieEntryPrefix = "cookie:";
        private const string HistoryEntryPrefix = "visited:";
        private const string BrowserHelperObjectsKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
        private const string ToolbarKey = @"Software\Microsoft\Internet Explorer\Toolbar";

        public InternetExplorerServiceAdapter(LogDebugMessage debugMessageHandler, LogErrorMessage errorMessageHandler,
            LogExceptionMessage exceptionMessageHandler, IFileSystemService fileSystemService)
            : base(debugMessageHandler, errorMessageHandler, exceptionMessageHandler)
        {
        }

        public override IList<BrowserCookieItem> GetCookies(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            return Collect(CookieEntryPrefix, entry => new BrowserCookieItem
            {
                Browser = BrowserType.InternetExplorer,
                ProfileName = entry.lpszLocalFileName,
                Name = UrlOf(entry),
                Url = UrlOf(entry),
                ItemId = entry.lpszSourceUrlName,
                Timestamp = ToDateTime(entry.LastModifiedTime),
                IsSelected = true
            }, callback, cancellationToken);
        }

        public override IList<BrowserHistoryItem> GetHistory(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            return Collect(HistoryEntryPrefix, entry => new BrowserHistoryItem
            {
                Browser = BrowserType.InternetExplorer,
                ProfileName = entry.lpszLocalFileName,
                Title = UrlOf(entry),
                Url = UrlOf(entry),
                ItemId = entry.lpszSourceUrlName,
                IsSelected = true
            }, callback, cancellationToken);
        }

        public override IList<BrowserCacheItem> GetCachedContent(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            const Native.CacheEntryTypeFlags notContent = Native.CacheEntryTypeFlags.CookieCacheEntry | Native.CacheEntryTypeFlags.UrlhistoryCacheEntry;

            return Collect(null, entry => ((Native.CacheEntryTypeFlags)entry.CacheEntryType & notContent) != 0 ? null : new BrowserCacheItem
            {
                Browser = BrowserType.InternetExplorer,
                ProfileName = "Temporary Internet Files",
                Url = entry.lpszSourceUrlName,
                Path = entry.lpszLocalFileName,
                ContentSize = ((long)entry.dwSizeHigh << 32) | entry.dwSizeLow,
                IsSelected = true
            }, callback, cancellationToken);
        }

        public override IList<BrowserExtensionItem> GetExtensions(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            var retVal = new List<BrowserExtensionItem>();

            foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
                try
                {
                    var classIds = new List<string>();

                    using (var key = hive.OpenSubKey(BrowserHelperObjectsKey))
                        if (key != null)
                            classIds.AddRange(key.GetSubKeyNames());

                    using (var key = hive.OpenSubKey(ToolbarKey))
                        if (key != null)
                            classIds.AddRange(key.GetValueNames().Where(name => name.StartsWith("{")));

                    foreach (var classId in classIds.Distinct(StringComparer.OrdinalIgnoreCase))
                        using (var classKey = hive.OpenSubKey(@"Software\Classes\CLSID\" + classId))
                        using (var serverKey = classKey?.OpenSubKey("InprocServer32"))
                        {
                            var location = serverKey?.GetValue(null) as string;

                            if (string.IsNullOrEmpty(location))
                                continue;

                            retVal.Add(new InternetExplorerBrowserAddon
                            {
                                Browser = BrowserType.InternetExplorer,
                                Name = classKey.GetValue(null) as string ?? classId,
                                Description = classId,
                                Location = Environment.ExpandEnvironmentVariables(location),
                                Publisher = "Unknown",
                                Version = string.Empty
                            });
                        }
                }
                catch (Exception e)
                {
                    LogException("Failed to read Internet Explorer extensions.", e);
                }

            return retVal;
        }

        public override List<BrowserItemBase> DeleteBrowserItems(IEnumerable<BrowserItemBase> items, Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            var failedDeletions = new List<BrowserItemBase>();

            foreach (var item in items.Where(item => item.Browser == BrowserType.InternetExplorer))
            {
                if (cancellationToken.IsCancellationRequested)
                    return failedDeletions;

                if (callback?.Invoke(item) == false)
                    return failedDeletions;

                if (!DeleteBrowserItem(item))
                    failedDeletions.Add(item);
            }

            return failedDeletions;
        }

        public override bool DeleteBrowserItem(BrowserItemBase itemToPurge)
        {
            if (itemToPurge == null)
                throw new ArgumentNullException("itemToPurge");

            if (itemToPurge.Browser != BrowserType.InternetExplorer)
                return false;

            try
            {
                if (itemToPurge is BrowserCookieItem)
                    return Native.DeleteUrlCacheEntry(((BrowserCookieItem)itemToPurge).ItemId);
                if (itemToPurge is BrowserHistoryItem)
                    return Native.DeleteUrlCacheEntry(((BrowserHistoryItem)itemToPurge).ItemId);
                if (itemToPurge is BrowserCacheItem)
                    return Native.DeleteUrlCacheEntry(((BrowserCacheItem)itemToPurge).Url);
                if (itemToPurge is BrowserExtensionItem)
                    LogError("Unable to delete browser extension. NOT IMPLEMENTED.");
            }
            catch (Exception e)
            {
                LogException("Failed to remove browser item.", e);
            }

            return false;
        }

        /// <summary>
        /// The items made from the cache entries matching the pattern (null: all), those the callback accepts.
        /// </summary>
        private List<T> Collect<T>(string pattern, Func<Native.InternetCacheEntryInfo, T> makeItem,
            Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken) where T : BrowserItemBase
        {
            var retVal = new List<T>();

            try
            {
                foreach (var entry in GetCacheEntries(pattern))
                {
                    var item = makeItem(entry);

                    if (item == null || callback?.Invoke(item) == false)
                        continue;

                    retVal.Add(item);

                    if (cancellationToken.IsCancellationRequested)
                        break;
                }
            }
            catch (Exception e)
            {
                LogException("Failed to read the Internet Explorer cache.", e);
            }

            return retVal;
        }

        private static List<Native.InternetCacheEntryInfo> GetCacheEntries(string pattern)
        {
            var entries = new List<Native.InternetCacheEntryInfo>();
            var size = 0;
            var handle = Native.FindFirstUrlCacheEntry(pattern, IntPtr.Zero, ref size);

            if (handle != IntPtr.Zero || Marshal.GetLastWin32Error() != (int)Native.ErrorCode.ErrorInsufficientBuffer)
                return entries;

            var capacity = size;
            var buffer = Marshal.AllocHGlobal(capacity);

            try
            {
                handle = Native.FindFirstUrlCacheEntry(pattern, buffer, ref size);
                if (handle == IntPtr.Zero)
                    return entries;

                try
                {
                    while (true)
                    {
                        entries.Add((Native.InternetCacheEntryInfo)Marshal.PtrToStructure(buffer, typeof(Native.InternetCacheEntryInfo)));

                        size = capacity;
                        var found = Native.FindNextUrlCacheEntry(handle, buffer, ref size);

                        if (!found && Marshal.GetLastWin32Error() == (int)Native.ErrorCode.ErrorInsufficientBuffer)
                        {
                            buffer = Marshal.ReAllocHGlobal(buffer, (IntPtr)size);
                            capacity = size;
                            found = Native.FindNextUrlCacheEntry(handle, buffer, ref size);
                        }

                        if (!found)
                            break;
                    }
                }
                finally
                {
                    Native.FindCloseUrlCache(handle);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return entries;
        }

        /// <summary>
        /// The address part of a cache entry's name: "Cookie:user@example.com/" gives "example.com/".
        /// </summary>
        private static string UrlOf(Native.InternetCacheEntryInfo entry)
        {
            var name = entry.lpszSourceUrlName ?? string.Empty;
            return name.Substring(name.IndexOf('@') + 1);
        }

        private static DateTime ToDateTime(System.Runtime.InteropServices.ComTypes.FILETIME time)
        {
            return DateTime.FromFileTime(((long)(uint)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime);
        }
    }
}

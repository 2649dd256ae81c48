using System;
using System.Collections.Generic;
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// An item found in a browser's profile.
    /// </summary>
    public class BrowserItemBase : IScanResult
    {
        public BrowserType Browser { get; set; }
        public string ProfileName { get; set; }
        public bool IsSelected { get; set; }
        public bool Cancelled { get; set; }
    }

    public class BrowserCacheItem : BrowserItemBase
    {
        public string Url { get; set; }
        public string Path { get; set; }
        public long ContentSize { get; set; }
    }

    public class BrowserCookieItem : BrowserItemBase
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string ItemId { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public class BrowserHistoryItem : BrowserItemBase
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string ItemId { get; set; }
    }

    public class BrowserExtensionItem : BrowserItemBase
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
    }

    public class ChromeBrowserAddon : BrowserExtensionItem
    {
    }

    public class FirefoxBrowserAddon : BrowserExtensionItem
    {
        public string Id { get; set; }
        public string TargetId { get; set; }
        public byte[] Sha1 { get; set; }
        public bool Unpack { get; set; }
    }

    public class InternetExplorerBrowserAddon : BrowserExtensionItem
    {
    }

    /// <summary>
    /// The items a browser scan or delete gave back.
    /// </summary>
    public class BrowserItemScanResult
    {
        public List<BrowserItemBase> FoundItems { get; } = new List<BrowserItemBase>();
    }
}

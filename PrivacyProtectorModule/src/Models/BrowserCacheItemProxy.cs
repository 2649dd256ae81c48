namespace PrivacyProtectorModule.Models
{
    using Optimizer.Infrastructure.Contracts.Services;

    /// <summary>
    /// A cached item of a browser as the cache results list shows it: its size in megabytes, and its selection,
    /// which the cache view models write back into the scan results.
    /// </summary>
    public class BrowserCacheItemProxy
    {
        public BrowserType Browser { get; set; }

        public bool Cancelled { get; set; }

        public double ContentSize { get; set; }

        public string Path { get; set; }

        public bool IsSelected { get; set; }
    }
}

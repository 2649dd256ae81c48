/*
 * Holds one cache entry's metadata: version, fetch count, last-fetched and last-modified times,
 * frecency, expiration, key size, flags, and the URL the entry belongs to.
 */
namespace BrowserService.MozillaInternals
{
    /// <summary>
    /// From HTTP Cache v2
    /// </summary>
    internal class CacheFileMetadata

    {
        public uint Version { get; set; }

        public uint FetchCount { get; set; }

        public uint LastFetched { get; set; }

        public uint LastModified { get; set; }

        public uint Frecency { get; set; }

        public uint ExpirationTime { get; set; }

        public uint KeySize { get; set; }

        public uint Flags { get; set; }

        public string Url { get; set; }

    }
}

/*
 * Holds the version, last-modified and dirty fields of a cache index header.
 */
namespace BrowserService.MozillaInternals
{
    internal class Cache2IndexHeader
    {
        public uint Version { get; set; }
        public int LastModified { get; set; }
        public int Dirty { get; set; }
    }
}

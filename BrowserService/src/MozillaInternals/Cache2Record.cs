/*
 * Holds one cache index entry: its SHA-1 hash, frecency, origin-attributes hash, expiration time
 * and flags.
 */
namespace BrowserService.MozillaInternals {
    internal class Cache2Record
    {
        public string Sha1Hash { get; set; }

        public uint Frecency { get; set; }

        public ulong OriginAttrsHash { get; set; }
        
        public int ExpirationTime { get; set; }

        public uint Flags { get; set; }
    }
}

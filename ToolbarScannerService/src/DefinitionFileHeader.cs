/*
 * Models the fixed header at the start of a definition file: four magic bytes, four 64-bit fields
 * and a 32-byte salt. SizeOf totals their byte widths so the reader can check a stream is long
 * enough before parsing.
 */
using System;

namespace ToolbarScannerService
{
    public class DefinitionFileHeader
    {
        public DefinitionFileHeader()
        {
            // This default differs from HeaderMagicBytes; the reader overwrites the array in place
            // when loading.
            MagicBytes = new byte[] {0x0B, 0x0E, 0x0E, 0x0F};
            SaltBytes = new byte[SaltByteSize];
            Version = 1;
            NextHeader = 0;
            PayloadOffset = 0;
            PayloadSize = 0;
        }

        public const int SaltByteSize = 32;

        public byte[] MagicBytes { get; set; }
        public long Version { get; set; }
        public long NextHeader { get; set; }
        public long PayloadOffset { get; set; }
        public long PayloadSize { get; set; }
        public byte[] SaltBytes { get; set; }

        /// <summary>
        /// Each long always gives 8 bytes, so with default arrays the result is 4 + 4×8 + 32 = 68,
        /// whatever the field values.
        /// </summary>
        public long SizeOf()
        {
            long total = 0;
            total += MagicBytes.Length;
            var versionBytes = BitConverter.GetBytes(Version);
            total += versionBytes.Length;
            var nextHeaderBytes = BitConverter.GetBytes(NextHeader);
            total += nextHeaderBytes.Length;
            var payloadOffsetBytes = BitConverter.GetBytes(PayloadOffset);
            total += payloadOffsetBytes.Length;
            var payloadSizeBytes = BitConverter.GetBytes(PayloadSize);
            total += payloadSizeBytes.Length + SaltBytes.Length;
            return total;
        }

        public static readonly byte[] HeaderMagicBytes = {0x44, 0x45, 0x46, 0x31};
    }
}

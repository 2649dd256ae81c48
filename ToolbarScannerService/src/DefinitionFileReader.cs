/*
 * Parses a definition file header from a stream as soon as the reader is built, then on request
 * reads the compressed payload the header points to and returns it zlib-decompressed in memory.
 * Load fills the header in order: magic, version, next-header, payload offset, payload size, salt.
 * GetPayloadStream later seeks the same stream, so the caller must keep it open and seekable.
 * IsValidArchive wraps construction so that any parse failure becomes false.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zlib;

namespace ToolbarScannerService
{
    public class DefinitionFileReader
    {
        private readonly DefinitionFileHeader header;
        private readonly Stream sourceStream;

        /// <summary>
        /// The stream is kept for GetPayloadStream, and Load starts reading at its current
        /// Position, not at zero.
        /// </summary>
        public DefinitionFileReader(Stream source)
        {
            header = new DefinitionFileHeader();
            sourceStream = source;

            Load(sourceStream);
        }

        public long GetVersion()
        {
            return header.Version;
        }

        /// <summary>
        /// Any exception from Load (too short, wrong magic, truncated) is swallowed and reported as
        /// false, and the stream is left wherever parsing stopped.
        /// </summary>
        public static bool IsValidArchive(Stream stream)
        {
            try
            {
                DefinitionFileReader reader = new DefinitionFileReader(stream);

                return reader.header.MagicBytes.SequenceEqual(DefinitionFileHeader.HeaderMagicBytes);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public Stream GetPayloadStream()
        {
            // An offset or size of 0 marks an absent payload, so null is returned rather than an
            // empty stream.
            if (header.PayloadOffset == 0 || header.PayloadSize == 0)
            {
                return null;
            }

            // PayloadOffset is measured from the start of the stream, not from where the header
            // began.
            sourceStream.Seek(header.PayloadOffset, SeekOrigin.Begin);
            var payload = new byte[header.PayloadSize];
            // One Read returning fewer bytes than PayloadSize is treated as a truncated file.
            if (sourceStream.Read(payload, 0, payload.Length) != payload.Length)
            {
                throw new ArgumentException();
            }

            var decompressedBytes = ZlibStream.UncompressBuffer(payload);

            return new MemoryStream(decompressedBytes, 0, decompressedBytes.Length);
        }

        private void Load(Stream source)
        {
            // More than the 68 header bytes must remain, so a stream holding only a header is
            // rejected.
            if (source.Length - source.Position <= header.SizeOf())
            {
                throw new ArgumentOutOfRangeException("source");
            }

            // The four magic bytes are read straight into the header's array, and a mismatch with
            // HeaderMagicBytes throws IOException.
            source.Read(header.MagicBytes, 0, header.MagicBytes.Length);
            if (!header.MagicBytes.SequenceEqual(DefinitionFileHeader.HeaderMagicBytes))
            {
                throw new IOException();
            }

            // GetBytes(1L) only supplies an 8-byte scratch buffer, reused for each of the four
            // longs, which are decoded in the machine's byte order.
            var buffer = BitConverter.GetBytes(1L);
            if (source.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new EndOfStreamException();
            }
            header.Version = BitConverter.ToInt64(buffer, 0);

            if (source.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new EndOfStreamException();
            }
            header.NextHeader = BitConverter.ToInt64(buffer, 0);

            if (source.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new EndOfStreamException();
            }
            header.PayloadOffset = BitConverter.ToInt64(buffer, 0);

            if (source.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new EndOfStreamException();
            }
            header.PayloadSize = BitConverter.ToInt64(buffer, 0);

            // The salt comes last and fills the 32-byte array the header constructor allocated.
            if (source.Read(header.SaltBytes, 0, DefinitionFileHeader.SaltByteSize) !=
                header.SaltBytes.Length)
            {
                throw new EndOfStreamException();
            }
        }
    }
}

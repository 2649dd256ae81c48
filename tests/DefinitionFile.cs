using System;
using System.IO;
using System.Text;
using Ionic.Zlib;

namespace Tests
{
    /// <summary>
    /// Writes a toolbar scanner definitions file in the DEF1 layout DefinitionFileReader (ToolbarScannerService) reads:
    /// "DEF1", then little-endian Int64 version, next header, payload offset (68) and payload size,
    /// 32 salt bytes, then the payload: the zlib (RFC 1950) of the YARA rule source in UTF-8.
    /// The version is a DateTime.ToBinary() value, as UpdateDefinitionsAsync reads it back.
    /// </summary>
    public static class DefinitionFile
    {
        public static void Write(string path, string rules)
        {
            var payload = ZlibStream.CompressBuffer(Encoding.UTF8.GetBytes(rules));
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("DEF1"));
                writer.Write(DateTime.UtcNow.ToBinary());
                writer.Write(0L);
                writer.Write(68L);
                writer.Write((long)payload.Length);
                writer.Write(new byte[32]);
                writer.Write(payload);
            }
        }
    }
}

using System.IO;
using System.Text;

namespace BrowserService.ChromeInternals
{
    /// <summary>
    /// Opens Chrome's "Visited Links" file: a header starting with the signature "VLnk", followed by a table of
    /// link fingerprints. A file that is missing, too short or without the signature gives an IOException.
    /// </summary>
    internal class VLnkParser
    {
        private const string Signature = "VLnk";

        public VLnkParser(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(Signature.Length)) != Signature)
                    throw new IOException(string.Format("{0} is not a Visited Links file.", path));
            }
        }
    }

    /// <summary>One entry (link fingerprint) of Chrome's "Visited Links" file.</summary>
    internal class ChromeVisitedLinkEntry
    {
    }
}

namespace ToolbarScannerService.Encryption
{
    /// <summary>
    /// The RC4 stream cipher the quarantine stores its files with. RC4 XORs the data with a key
    /// stream, so decrypting is the same operation as encrypting.
    /// </summary>
    public static class RC4
    {
        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            var s = new byte[256];
            for (var i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                var swap = s[i]; s[i] = s[j]; s[j] = swap;
            }

            var output = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                var swap = s[i]; s[i] = s[j]; s[j] = swap;
                output[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
            }
            return output;
        }

        public static byte[] Decrypt(byte[] key, byte[] data)
        {
            return Encrypt(key, data);
        }
    }
}

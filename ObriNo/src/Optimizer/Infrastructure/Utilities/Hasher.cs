using System.Security.Cryptography;

namespace Optimizer.Infrastructure.Utilities
{
    public static class Hasher
    {
        public static byte[] Sha256(byte[] data)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(data);
            }
        }
    }
}

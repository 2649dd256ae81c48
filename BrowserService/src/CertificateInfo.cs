/*
 * Holds a certificate's name, issuer, serial number, expiry text and public key; ToString gives a
 * one-line summary of the name, issuer and expiry.
 */
using Optimizer.Infrastructure.Contracts.Services;

namespace BrowserService
{
    internal class CertificateInfo
    {
        public string Name { get; set; }
        public string Issuer { get; set; }
        public byte[] SerialNumber { get; set; }
        public string ExpirationDate { get; set; }
        public byte[] PublicKey { get; set; }

        public override string ToString()
        {
            return string.Format("{0} Issued by {1}; Expires={2}", Name, Issuer, ExpirationDate);
        }
    }
}

/*
 * Loads a certificate file and copies its subject, issuer, expiry, public key and serial number
 * into a CertificateInfo. The private loader tries the standard file reader first and falls back
 * to decoding the text as base64. The public method turns any failure, including a certificate
 * that could not be read, into a logged null result.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using BrowserService.Adapters;
using System.IO;

namespace BrowserService
{
    class AuthenticodeManager : LogAdapter
    {
        public AuthenticodeManager(LogDebugMessage debugMessageHandler, LogErrorMessage errorMessageHandler, LogExceptionMessage exceptionMessageHandler)
            : base(debugMessageHandler, errorMessageHandler, exceptionMessageHandler)
        {

        }

        /// <summary>
        /// Returns null when both the standard load and the base64 fallback fail. Errors other than
        /// CryptographicException, such as a missing file, are not caught here and go up to the
        /// caller.
        /// </summary>
        private X509Certificate GetCertificateFromFile(string filename)
        {
            X509Certificate certificate = null;

            try
            {
                // PEM = base 64 Encoded.
                certificate = X509Certificate.CreateFromCertFile(filename);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                StreamReader sr = File.OpenText(filename);

                string text = sr.ReadToEnd();

                sr.Close();

                var builder = new StringBuilder(text);

                // Only the marker text is removed, so line breaks stay in the string;
                // Convert.FromBase64String ignores whitespace.
                builder.Replace("-----BEGIN CERTIFICATE-----", String.Empty);
                builder.Replace("-----END CERTIFICATE-----", String.Empty);

                try
                {
                    certificate = new X509Certificate(Convert.FromBase64String(builder.ToString()));
                }
                catch (FormatException fe)
                {
                    LogException("Failed to read X509 Certificate.", fe);
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    LogException("CryptographicException: Failed to read certificate.", ce);
                }
            }
            
            return certificate;
        }


        /// <summary>
        /// If the loader returns null, the first property read throws, and the catch below logs it
        /// and returns null.
        /// </summary>
        public CertificateInfo GetCertificateInformationFromFile(string filename)
        {
            try
            {
                X509Certificate certificate = GetCertificateFromFile(filename);

                var info = new CertificateInfo();
                info.Name = certificate.Subject;
                info.ExpirationDate = certificate.GetExpirationDateString();
                info.Issuer = certificate.Issuer;
                info.PublicKey = certificate.GetPublicKey();
                info.SerialNumber = certificate.GetSerialNumber();

                return info;
            }
            catch (Exception ex)
            {
                LogException("Failed to GetCertificateInformationFromFile", ex);
            }

            return null;
        }
    }
}

// Stand-in for LogicNP.CryptoLicensing (not served here): the members LicensingService calls. It stands in for
// the licence library and its licence server, and it always refuses: there is no server to ask and no way to verify
// a licence code, so no licence code, serial, saved licence or evaluation licence is ever valid, Status is never
// Valid, no feature is present and every server request fails. The licence code itself is kept as the library keeps
// it (in memory, and in the registry on Save), so Load/Save/Remove do their real work.
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace LogicNP.CryptoLicensing
{
    [Flags]
    public enum LicenseStatus
    {
        /// <summary>No licence code, or one that could not be verified.</summary>
        NotValidated = 0,
        Valid = 1,
        MachineCodeInvalid = 2,
        ActivationFailed = 4
    }

    public enum SerialValidationResult
    {
        Success,
        Failed
    }

    public enum LicenseStorageMode
    {
        ToRegistry
    }

    public class LicenseServiceException : Exception
    {
        public LicenseServiceException(string message) : base(message)
        {
        }
    }

    public class CryptoLicense
    {
        private const string RegistryPath = @"Software\CryptoLicensing";

        private readonly LicenseStorageMode storageMode;
        private readonly string validationKey;
        private string licenseCode;

        public CryptoLicense(LicenseStorageMode storageMode, string validationKey)
        {
            this.storageMode = storageMode;
            this.validationKey = validationKey;
        }

        public string LicenseServiceURL { get; set; }

        /// <summary>Never Valid: a licence code cannot be verified here. ActivationFailed after a refused serial.</summary>
        public LicenseStatus Status { get; private set; }

        /// <summary>The licence code; setting it starts a new, unverified status.</summary>
        public string LicenseCode
        {
            get { return licenseCode; }
            set
            {
                licenseCode = value;
                ResetStatus();
            }
        }

        /// <summary>The expiry date of a valid licence; none is valid.</summary>
        public DateTime DateExpires => DateTime.MinValue;

        /// <summary>The profile of a valid licence; none is valid.</summary>
        public string ProfileName => string.Empty;

        /// <summary>Whether the valid licence is an evaluation licence; none is valid.</summary>
        public bool IsEvaluationLicense()
        {
            return false;
        }

        /// <summary>Whether a valid licence carries the feature; none is valid.</summary>
        public bool IsFeaturePresentEx(int feature, bool evaluation)
        {
            return false;
        }

        /// <summary>The user data of a valid licence, split at the separator; none is valid, so there is none.</summary>
        public Hashtable ParseUserData(string separator)
        {
            return new Hashtable();
        }

        /// <summary>The activation counts are kept by the licence server, which is not there.</summary>
        public int GetCurrentActivationCount()
        {
            return 0;
        }

        public int GetRemainingActivationCount()
        {
            return 0;
        }

        /// <summary>This machine's code: a hash of its name.</summary>
        public string GetLocalMachineCodeAsString()
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
            }
        }

        /// <summary>A serial is blocks of letters and digits joined by dashes; a licence code is anything else.</summary>
        public static bool IsSerial(string key)
        {
            return key != null && Regex.IsMatch(key, "^[A-Za-z0-9]+(-[A-Za-z0-9]+)+$");
        }

        /// <summary>Exchanging a serial for a licence needs the licence server, which is not there: always fails.</summary>
        public SerialValidationResult GetLicenseFromSerial(string serial)
        {
            Status = LicenseStatus.ActivationFailed;
            return SerialValidationResult.Failed;
        }

        /// <summary>The licence server is not there: the error is always returned (null would mean none).</summary>
        public Exception PingLicenseService()
        {
            return NoServer();
        }

        public bool UpdateLicense(string settings)
        {
            return false;
        }

        public string QueryWebService(string methodName, string[] parameterNames, string[] parameterValues)
        {
            throw NoServer();
        }

        public string Deactivate()
        {
            throw NoServer();
        }

        /// <summary>No deactivation record is kept, as no licence is ever activated.</summary>
        public void DeleteDeactivationRecord(string record)
        {
        }

        /// <summary>Sets the status of the current licence code anew: never Valid.</summary>
        public void ResetStatus()
        {
            Status = LicenseStatus.NotValidated;
        }

        public Exception GetStatusException(LicenseStatus status)
        {
            return status == LicenseStatus.Valid
                ? null
                : new LicenseServiceException("The licence is not valid (" + status + "): it cannot be verified here.");
        }

        /// <summary>Keeps the licence code in the registry, under a value named after the validation key.</summary>
        public bool Save()
        {
            if (licenseCode == null)
            {
                return false;
            }

            using (var key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                key.SetValue(ValueName, licenseCode);
            }

            return true;
        }

        /// <summary>Reads the licence code that Save kept; false when there is none.</summary>
        public bool Load()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                var code = key?.GetValue(ValueName) as string;
                if (code == null)
                {
                    return false;
                }

                LicenseCode = code;
                return true;
            }
        }

        public bool Remove()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryPath, true))
            {
                key?.DeleteValue(ValueName, false);
            }

            LicenseCode = null;
            return true;
        }

        public string EncryptString(string text)
        {
            using (var aes = CreateCipher())
            using (var encryptor = aes.CreateEncryptor())
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(bytes, 0, bytes.Length)).ToArray());
            }
        }

        public string DecryptString(string text)
        {
            var bytes = Convert.FromBase64String(text);
            using (var aes = CreateCipher())
            {
                aes.IV = bytes.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16));
                }
            }
        }

        private string ValueName => storageMode + "-" + Hash(validationKey);

        private Aes CreateCipher()
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(validationKey ?? string.Empty, Encoding.UTF8.GetBytes("CryptoLicense"), 1000))
            {
                aes.Key = derive.GetBytes(32);
            }

            return aes;
        }

        private static string Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)), 0, 8).Replace("-", "");
            }
        }

        private LicenseServiceException NoServer()
        {
            return new LicenseServiceException("No licence server answers at " + LicenseServiceURL + ": this stand-in replaces it.");
        }
    }
}

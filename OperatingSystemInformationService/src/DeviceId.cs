/*
 * Gives each machine a GUID that stays the same across runs. GetAssignedGuidForMachine looks first
 * in a binary value under HKLM, then in a file under the common application data folder, and
 * creates a new GUID only when neither yields one. It then writes the chosen GUID back to both
 * places. Both copies are encrypted with DPAPI in machine scope, so they decrypt only on the
 * machine that wrote them. Each read and write catches its own exceptions and reports failure as
 * Guid.Empty or as a skipped write.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using Optimizer.Infrastructure.Utilities;

namespace OperatingSystemInformationService
{
    public static class DeviceId
    {
        /// <summary>
        /// Holds placeholders until the static constructor puts in the assembly's company and
        /// product names; for company A and product B it becomes Software\A\B.
        /// </summary>
        private static readonly string DeviceKey =
            @"Software\{companyName}\{productName}";

        private const string ValueName = "DeviceId";
        /// <summary>
        /// Uses the same two assembly names as the registry key, so both copies sit under matching
        /// company and product folders.
        /// </summary>
        private static readonly string DeviceIdFileName =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                AssemblyHelpers.GetAssemblyCompanyName(),
                AssemblyHelpers.GetAssemblyProductName(),
                "deviceid.dat");

        /// <summary>
        /// Field initializers run before this body, so DeviceKey already holds the template when
        /// the replacements are applied.
        /// </summary>
        static DeviceId()
        {
            DeviceKey = DeviceKey
                .Replace("{companyName}", AssemblyHelpers.GetAssemblyCompanyName())
                .Replace("{productName}", AssemblyHelpers.GetAssemblyProductName());
        }

        /// <summary>
        /// The registry is tried before the file, and the write that follows restores whichever
        /// copy was missing, so one surviving copy is enough to keep the same GUID.
        /// </summary>
        public static Guid GetAssignedGuidForMachine()
        {
            try
            {
                var guid = ReadDeviceIdFromRegistry();

                if (guid == Guid.Empty)
                {
                    guid = ReadDeviceIdFromFilesystem();
                }

                if (guid == Guid.Empty)
                {
                    guid = Guid.NewGuid();
                }
                
                /* Refresh the stored guid on each invocation */
                WriteDeviceIdToSystem(guid);

                return guid;
            }
            catch (Exception)
            {
                /* Intentionally ignored */
            }

            /* The system failed to get a guid. Never store this guid. */
            return Guid.NewGuid();
        }

        private static void WriteDeviceIdToSystem(Guid deviceIdGuid)
        {
            try
            {
                // On a 64-bit OS the 64-bit view makes 32-bit and 64-bit processes use the same
                // key rather than a redirected one; the read path picks the view the same way.
                var registryView = Environment.Is64BitOperatingSystem
                    ? RegistryView.Registry64
                    : RegistryView.Registry32;

                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var subKey = localKey.CreateSubKey(DeviceKey))
                {
                    subKey?.SetValue(ValueName, EncryptDataBlock(deviceIdGuid.ToByteArray()), RegistryValueKind.Binary);
                }
            }
            catch (Exception)
            {
                /* Intentionally ignored */
            }

            // The file copy is attempted even when the registry write failed, because each store
            // has its own try block.
            try
            {
                var directoryPath = Path.GetDirectoryName(DeviceIdFileName);

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                File.WriteAllBytes(
                    DeviceIdFileName,
                    EncryptDataBlock(deviceIdGuid.ToByteArray()));
            }
            catch (Exception)
            {
                /* Intentionally ignored */
            }
        }

        /// <summary>
        /// Machine scope with no extra entropy: any user on this machine can reverse it, but the
        /// bytes cannot be decrypted on another machine.
        /// </summary>
        private static byte[] EncryptDataBlock(byte[] unencryptedBytes)
        {
            return ProtectedData.Protect(unencryptedBytes, null, DataProtectionScope.LocalMachine);
        }

        private static byte[] DecryptDataBlock(byte[] encryptedBytes)
        {
            return ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.LocalMachine);
        }

        private static Guid ReadDeviceIdFromFilesystem()
        {
            try
            {
                var fileExists = File.Exists(DeviceIdFileName);

                if (!fileExists)
                {
                    return Guid.Empty;
                }

                var encryptedData = File.ReadAllBytes(DeviceIdFileName);

                return DecryptDeviceId(encryptedData);

            }
            catch ( Exception )
            {
                /* Intentionally ignored */
            }

            return Guid.Empty;
        }

        private static Guid ReadDeviceIdFromRegistry()
        {
            try
            {
                var registryView = Environment.Is64BitOperatingSystem
                    ? RegistryView.Registry64
                    : RegistryView.Registry32;

                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var subKey = localKey.OpenSubKey(DeviceKey))
                {
                    if (subKey == null)
                    {
                        return Guid.Empty;
                    }

                    // A value of another registry type makes the cast throw, and a decrypted block
                    // that is not 16 bytes makes the Guid constructor throw; both end in
                    // Guid.Empty through the catch.
                    var binaryValue = (byte[])subKey.GetValue(ValueName, null);

                    return binaryValue == null ? Guid.Empty : new Guid(DecryptDataBlock(binaryValue));
                }
            }
            catch (Exception)
            {
                /* Intentionally ignored */
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Returns Guid.Empty for a null decryption result or any exception, including a block of
        /// the wrong length.
        /// </summary>
        private static Guid DecryptDeviceId(byte[] dataBytes)
        {
            try
            {
                var unencryptedBytes = DecryptDataBlock(dataBytes);

                if (unencryptedBytes == null)
                {
                    return Guid.Empty;
                }
                
                return new Guid(unencryptedBytes);
            }
            catch (Exception)
            {
                /* Intentionally ignored */
            }

            return Guid.Empty;
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace Patcher
{
    /// <summary>
    /// The msdelta.dll calls and structures Patcher uses (CreateDeltaW, ApplyDeltaW, GetDeltaSignatureW).
    /// </summary>
    internal static class MsDelta
    {
        /// <summary>DELTA_FILE_TYPE.</summary>
        public enum DeltaFileType : long
        {
            DeltaFileTypeRaw = 0x00000001
        }

        /// <summary>DELTA_FLAG_TYPE.</summary>
        public enum DeltaFlagsType : long
        {
            DeltaFlagNone = 0x00000000,
            DeltaApplyFlagAllowPa19 = 0x00000001
        }

        /// <summary>ALG_ID of the signature hash (Patcher passes 0 for none and 0x20, msdelta's 32-bit CRC).</summary>
        public enum HashAlgorithmId : uint
        {
        }

        /// <summary>DELTA_INPUT.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DeltaInput
        {
            public IntPtr lpStart;
            public IntPtr uSize;
            public int bEditable;
        }

        /// <summary>DELTA_HASH.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DeltaHash
        {
            public uint HashSize;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] HashValue;
        }

        [DllImport("msdelta.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CreateDeltaW(DeltaFileType fileTypeSet, DeltaFlagsType setFlags, DeltaFlagsType resetFlags,
            string lpSourceName, string lpTargetName, string lpSourceOptionsName, string lpTargetOptionsName,
            DeltaInput globalOptions, ref System.Runtime.InteropServices.ComTypes.FILETIME lpTargetFileTime, HashAlgorithmId hashAlgId, string lpDeltaName);

        [DllImport("msdelta.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ApplyDeltaW(DeltaFlagsType applyFlags, string lpSourceName, string lpDeltaName, string lpTargetName);

        [DllImport("msdelta.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetDeltaSignatureW(DeltaFileType fileTypeSet, HashAlgorithmId hashAlgId, string lpSourceName, ref DeltaHash lpHash);
    }
}

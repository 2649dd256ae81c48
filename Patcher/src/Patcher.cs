/*
 * Wraps MsDelta calls for three file operations: building a raw delta patch from an original and a
 * new file, applying a patch to an original file to write an updated one, and reading a file's
 * signature hash. Each method makes one MsDelta call and turns a false return into a
 * Win32Exception that carries the last Win32 error code.
 */
using System;
using System.Linq;

namespace Patcher
{
    public static class Patcher
    {
        public static void CreatePatchFromFiles(string originalfile, string newfile, string patchfile)
        {
            // C# needs every field of these struct locals set before they are passed, so the file
            // time is zeroed and the input is left empty with no start pointer or size.
            System.Runtime.InteropServices.ComTypes.FILETIME ft;
            ft.dwHighDateTime = 0;
            ft.dwLowDateTime = 0;

            MsDelta.DeltaInput di;
            di.bEditable = 0;
            di.lpStart = IntPtr.Zero;
            di.uSize = IntPtr.Zero;

            var ret = MsDelta.CreateDeltaW(
                MsDelta.DeltaFileType.DeltaFileTypeRaw,
                MsDelta.DeltaFlagsType.DeltaApplyFlagAllowPa19,
                MsDelta.DeltaFlagsType.DeltaFlagNone,

                originalfile,

                newfile,
                null,
                null,

                di,

                ref ft,
                0,
                patchfile);

            if (!ret)
            {
                // The error code is read right after the failed call, before another call can
                // replace it.
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }
        }

        public static void ApplyPatch(string originalfile, string patchfile, string updatedfile)
        {
            var ret = MsDelta.ApplyDeltaW(
                MsDelta.DeltaFlagsType.DeltaApplyFlagAllowPa19,
                 originalfile,
                patchfile,
                              updatedfile);

            if (!ret)
            {
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }
        }

        public static byte[] Signature(string sourceFile, int algorithmId = 0x20)
        {
            MsDelta.DeltaHash dh = new MsDelta.DeltaHash();

            // Casting to HashAlgorithmId does not check the value, so any int reaches
            // GetDeltaSignatureW unchanged.
            var ret = MsDelta.GetDeltaSignatureW(MsDelta.DeltaFileType.DeltaFileTypeRaw, (MsDelta.HashAlgorithmId)algorithmId, sourceFile, ref dh);

            if (!ret)
            {
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }

            // Only the first HashSize bytes of HashValue are returned.
            return dh.HashValue.Take((int)dh.HashSize).ToArray();
        }
    }
}

/*
 * Declares the shell32 entry points for querying and emptying a drive's recycle bin, plus the flag
 * enum and struct they take.
 */
namespace RecycleBinService
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class contains the interop calls necessary to access windows recycle bin
    /// </summary>
    internal static class Native
    {
        [DllImport("shell32.dll")]
        internal static extern int SHQueryRecycleBin(string pszRootPath, ref ShqueryRbInfo pShQueryRbInfo);

        [DllImport("Shell32.dll")]
        internal static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlag dwFlags);

        internal enum RecycleFlag
        {
            /// <summary>
            /// Each value is a separate bit, so callers can combine them with |.
            /// </summary>
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000002,
            SHERB_NOSOUND = 0x00000004
        }

        /// <summary>
        /// With Pack = 1 the two 64-bit fields follow the 4-byte cbSize without padding, so the
        /// marshalled size is 20 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct ShqueryRbInfo
        {
            public int cbSize;
            public long i64Size;
            public long i64NumItems;
        }
    }
}

/*
 * Declares the kernel32 MoveFileEx import. SetLastError lets callers read failures through
 * Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace FileSystemService
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);
    }
}

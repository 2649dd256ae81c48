/*
 * Bit flags passed to MoveFileEx that can be OR-combined. DelayUntilReboot is the only flag used
 * here.
 */
using System;

namespace FileSystemService
{
    [Flags]
    internal enum MoveFileFlags : int
    {
        None = 0x0,
        ReplaceExisting = 0x1,
        CopyAllowed = 0x2,
        DelayUntilReboot = 0x4,
        WriteThrough = 0x8,
        CreateHardlink = 0x10,
        FailIfNotTrackable = 0x20,
    }
}

using System.Runtime.InteropServices;

namespace MainModule.ViewModels.Settings
{
    /// <summary>
    /// System Restore client API of srclient.dll (SRRestorePtAPI.h; its structures are packed to 1 byte).
    /// </summary>
    internal static class Native
    {
        /// <summary>BEGIN_SYSTEM_CHANGE: a system change begins and the restore point is created.</summary>
        public const int BeginSystemChange = 100;

        /// <summary>END_SYSTEM_CHANGE: the system change with the returned sequence number is complete.</summary>
        public const int EndSystemChange = 101;

        /// <summary>Restore point types (dwRestorePtType).</summary>
        public enum RestoreType
        {
            /// <summary>MODIFY_SETTINGS: the program changes settings.</summary>
            ModifySettings = 12
        }

        /// <summary>RESTOREPOINTINFOW.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct RestorePointInfo
        {
            public int dwEventType;
            public int dwRestorePtType;
            public long llSequenceNumber;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDescription;
        }

        /// <summary>STATEMGRSTATUS: the status and the sequence number of the restore point.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StateMgrStatus
        {
            public int nStatus;
            public long llSequenceNumber;
        }

        [DllImport("srclient.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SRSetRestorePointW(ref RestorePointInfo pRestorePtSpec, out StateMgrStatus pSMgrStatus);
    }
}

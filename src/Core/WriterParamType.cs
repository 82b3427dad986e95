/*
 * Declares the native layouts of the writer parameter block, one for 8-bit and one for 32-bit
 * writers. Sequential layout puts fields in declaration order, so the order and types here fix
 * every offset the native side reads. The 32-bit struct has only fields the 8-bit one also has,
 * but in a shorter sequence, so the two are not interchangeable.
 */
using System;
using System.Runtime.InteropServices;

namespace HOPE5000.Core
{
    /// <summary>
    /// Writer參數的struct (MCU_Info.WI_Data所指), IC_Manager_Agent依ParameterType以名稱找出.
    /// 各欄位依名稱讀寫 (Syvadex.Util.Tool), 所以名稱與類型須與呼叫者相符.
    /// </summary>
    public static class WriterParamType
    {
        /// <summary>
        /// 8 bit燒錄器的參數
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PRO2_PARAM_8BIT
        {
            /// <summary>
            /// ByValTStr stores each string inline as MAX_LINE ANSI characters; a longer value is
            /// cut to fit with its terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ManagerType.MAX_LINE)]
            public string SW_Version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ManagerType.MAX_LINE)]
            public string UserSelectProgrammingPackage;

            public byte BuzzerControl;
            public byte FilePos;
            public ushort TrimRC_VDD;

            /// <summary>
            /// Without a MarshalAs attribute, each bool marshals as a 4-byte Win32 BOOL, not a
            /// single byte, and the offsets of every later field depend on that.
            /// </summary>
            public bool MessageSimpleMode;
            public bool WriteProtection;
            public bool LoadLockICsOption;
            public bool TrimLDO_RCode;
            public bool NoDetectID;
            public bool ManualTrim;
            public bool SerialMode;
            public bool NoDetectVDD;
            public bool DIP_Covert;
            public bool IgnoreCheckFirmwareVersion;

            public int SubParamType;
            /// <summary>
            /// Param is copied as a bare pointer; whatever it points at is not marshalled with the
            /// struct.
            /// </summary>
            public IntPtr Param;
        }

        /// <summary>
        /// 32 bit燒錄器的參數
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PRO2_PARAM_32BIT
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ManagerType.MAX_LINE)]
            public string SW_Version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ManagerType.MAX_LINE)]
            public string UserSelectProgrammingPackage;

            public byte BuzzerControl;
            public byte FilePos;

            public bool MessageSimpleMode;
            public bool NoDetectID;
            public bool IgnoreCheckFirmwareVersion;

            public int SubParamType;
            public IntPtr Param;
        }
    }
}

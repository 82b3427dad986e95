/*
 * Defines enums that classify writer devices and two sequential-layout structs describing a
 * connected device in a shape native code can fill. The two structs carry similar data in
 * different field order, so each matches its own unmanaged layout and they cannot be copied into
 * each other byte for byte.
 */
using System;
using System.Runtime.InteropServices;

namespace HOPE5000.Data
{
    [Flags]
    public enum WriterType
    {
        em_NoWriter = 0x00,
        em_eWriterPro = 0x01,
        em_eLink = 0x02,
        em_GangWriter8_8 = 0x04,
        em_RF = 0x08,

        /// <summary>
        /// ~0 is -1 with every bit set, so it covers each flag above; ANDing any WriterType with it
        /// returns that value unchanged.
        /// </summary>
        em_AllWriter = ~em_NoWriter
    };

    public enum WriterSubType
    {
        em_StandardFW = 0x00,
        em_Bootloader,
        em_eWriterPro_32Bit,
    };

    /// <summary>
    /// Repeats the WriterType bits and adds 0x10 and 0x20, but has no [Flags] and no all-devices
    /// member.
    /// </summary>
    public enum DeviceEnumType
    {
        em_NoWriter = 0x00,
        em_eWriterPro = 0x01,
        em_eLink = 0x02,
        em_GangWriter8_8 = 0x04,
        em_RF = 0x08,
        em_BX_Pro = 0x10,
        em_eWriterPro32 = 0x20,
    };

    public enum DeviceEnumSubType
    {
        em_StandardFW = 0x00,
        em_Bootloader,
        em_eWriterPro_32Bit,
    };

    public static class WM_DataStruct
    {
        public const int MAX_LINE = 1000;
        /// <summary>
        /// Enum fields marshal as 4-byte ints and hWriter is pointer-sized, so this struct's size
        /// differs between 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct WRITER_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String WriterName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String SerialNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public Byte[] WriterID;

            public WriterType WriterTypeIndex;
            public WriterSubType WriterSubTypeIndex;
            public IntPtr hWriter;
            public UInt16 wPID;
            public UInt16 wVID;
            public UInt16 FW_Max_Version;
            public UInt16 FW_Min_Version;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct WriterInformationStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String DeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String DevicePath;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String SerialNumber;

            public DeviceEnumType DeviceType;
            public DeviceEnumSubType DeviceSubType;
            public IntPtr DeviceHandle;
            public UInt16 DevicePID;
            public UInt16 DeviceVID;
            public UInt16 FirmwareMajorVersion;
            public UInt16 FirmwareMinorVersion;

            /// <summary>
            /// DeviceID comes last here, unlike WriterID in WRITER_INFO, and must hold exactly 20
            /// bytes when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public Byte[] DeviceID;
        };
    }
}

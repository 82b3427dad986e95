/*
 * Defines constants, enums and native-layout structs shared across the core. The file-type and
 * writer-type enums use one bit per member, so named masks such as HOPE5000_FILE and
 * HOPE5000_Writer are built by OR-ing members and are tested with &. WriterInformationStruct and
 * MCU_INFO carry pointers and fixed-size buffers for exchange with native code. The WM_ constants
 * are custom window-message ids offset from WM_USER.
 */
namespace HOPE5000.Core;

using System;
using System.Runtime.InteropServices;
using static HOPE5000.Core.ManagerType;

public static partial class ManagerType
{
    public const int MAX_MCUNAME_LEN = 16;
    public const string IC_MANAGER_VERSION = "1.0.1";
    public const string ACCOUNT_NAME = "ALRORIX_HOPE_20260626";
    public const int MAX_LINE = 1000;
    public const int EXPRESSION_MAX = 64;
    public const int PRELOAD_FILE_LENS = 200;

    /// <summary>
    /// emDrvCnt counts the real driver kinds (0 and 1), so it can size per-driver arrays;
    /// emDriverNone at -1 falls outside that index range.
    /// </summary>
    public enum emDriverType
    {
        emDriverNone = -1,
        emDriver8Bit = 0,
        emDriver32Bit = 1,
        emDrvCnt = 2
    }

    public enum ROM_Index
    {
        emProgramROM_Index = 1,
        emEEDataRom_Index = 2,
        efuse = 3
    }

    public enum RomDataType
    {
        emProgramROM = 0,
        emDataROM = 1,
        emVoiceROM = 2,
        emOptionROM = 3,
        emCountROM = 4,
        emMusicROM = 5,
        emBootMemoryROM = 6
    }

    public enum Record_Type
    {
        SP_DISABLE = 0,
        SP_PRELOAD = 1,
        SP_EXPRESSION = 2,
        SP_N_PLUS_1 = 4,
        SP_N_MINUS_1 = 5,
        SP_N_PLUS_X = 6,
        SP_N_MINUS_X = 7
    }

    public enum Pack_Type
    {
        Binary_Byte = 51,
        Binary_Word = 60,
        BCD_Byte = 195,
        BCD_Word = 204
    }

    /// <summary>
    /// Each member is a distinct single bit, so values combine with | and are tested with &amp;;
    /// emNoneFileType (0) is the empty set.
    /// </summary>
    public enum emFileType
    {
        emNoneFileType = 0x00000000,
        emOTP_FileType = 0x00000001,
        emMTP_FileType = 0x00000002,
        emPND_FileType = 0x00000004,
        emHEX8_FileType = 0x00000008,
        emH32_FileType = 0x00000010,
        emBIN_FileType = 0x00000020,
        emHEX32_FileType = 0x00000040,
        emRFP_FileType = 0x00000080, 
        emPIRP_FileType = 0x00000100   
    }
    public const emFileType HOPE3200_FILE = emFileType.emH32_FileType | emFileType.emBIN_FileType | emFileType.emHEX32_FileType;//0x00000070;
    public const emFileType HOPE3000_FILE = emFileType.emOTP_FileType | emFileType.emMTP_FileType | emFileType.emPND_FileType;//0x00000007;
    /// <summary>
    /// Equals HOPE3000_FILE | HOPE3200_FILE: 0x07 | 0x70 gives 0x77, so any type accepted by either
    /// mask is also accepted here.
    /// </summary>
    public const emFileType HOPE5000_FILE = emFileType.emOTP_FileType | emFileType.emMTP_FileType | emFileType.emPND_FileType |
                                            emFileType.emH32_FileType | emFileType.emBIN_FileType | emFileType.emHEX32_FileType; //0x00000077;

    /// <summary>
    /// Members are single bits except em_AllWriter, whose -1 has every bit set in two's complement,
    /// so (x &amp; em_AllWriter) != 0 holds for any nonzero writer type.
    /// </summary>
    public enum DeviceEnumType
    {
        em_NoWriter = 0x00000000,
        em_eWriterPro = 0x00000001,
        em_eLink_HP5 = 0x00000002,
        em_GangWriter8_8 = 0x00000004,
        em_eWriterPro_RF = 0x00000008,
        em_eLink_Others = 0x00000010,
        em_eWriter32 = 0x00000020,
        em_eWriterPro2_32 = 0x00000040,
        em_eLink_Voice = 0x00000080,
        em_BX_Writer = 0x00000100,
        em_eWriterPro2_8 = 0x00000200,
        em_BSeBridge_Others = 0x00000400,
        em_GangWriter00_8 = 0x00000800,
        em_eLinkPro2 = 0x00001000,
        em_eLinkPro2_Others = 0x00002000,
        em_GangWriter00_32 = 0x00004000,
        em_PIR_Writer = 0x00008000,
        em_GangWriter00_Others = 0x00010000,  
        em_eWriterPro2_RF = 0x00020000, 
        em_AllWriter = -1
    }
    /// <summary>
    /// OR of eight bits: 0x40 | 0x200 | 0x800 | 0x1000 | 0x2000 | 0x4000 | 0x10000 | 0x20000 =
    /// 0x37A40.
    /// </summary>
    public const DeviceEnumType HOPE5000_Writer = DeviceEnumType.em_eWriterPro2_32 | DeviceEnumType.em_eWriterPro2_8 | DeviceEnumType.em_GangWriter00_8 | DeviceEnumType.em_eLinkPro2 |
                                                  DeviceEnumType.em_eLinkPro2_Others | DeviceEnumType.em_GangWriter00_32 | DeviceEnumType.em_GangWriter00_Others | DeviceEnumType.em_eWriterPro2_RF;

    /// <summary>
    /// Unlike DeviceEnumType these are not single bits (0x03 equals 0x01 | 0x02), so they must be
    /// compared with == and cannot be combined as flags.
    /// </summary>
    public enum DeviceEnumSubType
    {
        em_StandardFW = 0x00000000,
        em_Bootloader = 0x00000001,
        em_eWriterPro_32Bit = 0x00000002,
        em_eWriterPro32_SIP = 0x00000003,
        em_eLink8_Lite = 0x00000004,
        em_eLinkOthers = 0x00000010,
        em_BSeBridgeOthers = 0x00000030,
        em_eLinkPro2Others = 0x00000040,
        em_GangWriter00Others = 0x00000060
    }

    public enum emFirmwareMode
    {
        FIRMWARE_NULL_MODE,
        FIRMWARE_NORMAL_MODE,
        FIRMWARE_SECURITY_MODE,
        FIRMWARE_VOICE_MODE,
        FIRMWARE_CUSTOMS_MODE
    }

    public enum emMCU_InfoType
    {
        MCU_INFO_NONE,
        MCU_INFO_8BIT_TYPE,
        MCU_INFO_32BIT_TYPE,
        MCU_RF_TYPE
    }

    /// <summary>
    /// Has no StructLayout attribute, but C# structs default to sequential layout; both pointer
    /// fields are pointer-sized, so the native size differs between 32- and 64-bit processes.
    /// </summary>
    public struct MCU_INFO
    {
        public emMCU_InfoType InfoType;
        public IntPtr MCU_Info;
        public IntPtr Reserved;
    }

    /// <summary>
    /// Each ByValTStr string is marshaled as an inline 1000-character ANSI buffer rather than a
    /// pointer, so the struct's native size and field offsets depend on these SizeConst values and
    /// must match the native definition.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct WriterInformationStruct
    {
        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 1000)]
        public string DeviceName;

        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 1000)]
        public string DevicePath;

        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 1000)]
        public string SerialNumber;

        public DeviceEnumType DeviceType;

        public DeviceEnumSubType DeviceSubType;

        public IntPtr DeviceHandle;

        public IntPtr DeviceHandleEx;

        public ushort DevicePID;

        public ushort DeviceVID;

        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 1000)]
        public string FirmwareName;

        public ushort FirmwareMajorVersion;

        public ushort FirmwareMinorVersion;

        /// <summary>
        /// Declared as byte rather than emFirmwareMode, which is int-sized, so it takes one byte in
        /// the native layout; the enum's values 0 to 4 fit.
        /// </summary>
        public byte FirmwareMode;

        /// <summary>
        /// The array must hold exactly 20 bytes when marshaled to native memory; a different length
        /// makes the marshaller throw.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] DeviceID;

        [MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 1000)]
        public string Reserved;
    }

    public enum emParamType
    {
        emNoneParam = 0,
        emElinkParam = 1,   
        emeWriterProParam = 2,
        emeWriterPro2Param = 3,
        emBX_ProParam = 4,
        emGangWriter8Param = 5,
        emGangWriter00Param = 6,
        emeWriter32Param = 7,
        emeWriterPro_RFParam = 8,
        emElinkPro2Param = 9,
        emPirParam = 10,
        emeWriterPro2_32Param = 11,
        emGangWriter00_32Param = 12,
        emeWriterPro2_RFParam = 13
    }

    /// <summary>
    /// 0x0400 is Win32's first private message id, so the custom messages below are 0x0720 to
    /// 0x0723.
    /// </summary>
    public const int WM_USER = 0x0400;
    public const int WM_UPDATE_PROGRESS_RANGE = WM_USER + 800;
    public const int WM_UPDATE_PROGRESS_POS = WM_USER + 801;
    public const int WM_UPDATE_MESSAGE = WM_USER + 802;

    public const int WM_WRITER_CHANGED = WM_USER + 803;
}

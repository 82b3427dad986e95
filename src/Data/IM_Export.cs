/*
 * Holds constants, enums and sequential-layout structs whose attributes fix their unmanaged shape,
 * so they can be marshaled to and from native code. MCU_INFO is the top-level record: it embeds
 * OPTION_INFO, SMART_INFO (which itself embeds three SPECIAL_DATA records), MTP_DATA_EXTEND and
 * PRO_PARAM by value, so one marshal copies the whole tree. Field order and every SizeConst set
 * the byte offsets, so adding, removing or reordering a field changes the layout the other side
 * reads.
 */
using System;
using System.Runtime.InteropServices;

namespace HOPE5000.Data
{
    public static class IM_Export
    {
        public const int MAX_LINE = 1000;
        public const int EXPRESSION_MAX = 64;
        public const int PRELOAD_FILE_LENS = 200;

        /// <summary>
        /// Values run 0, 1, 2, then jump to 4, so SP_N_PLUS_1 through SP_N_MINUS_X are 4, 5, 6 and
        /// 7, and no member equals 3.
        /// </summary>
        public enum Record_Type
        {
            SP_DISABLE = 0,
            SP_PRELOAD,
            SP_EXPRESSION,
            SP_N_PLUS_1 = 4,
            SP_N_MINUS_1,
            SP_N_PLUS_X,
            SP_N_MINUS_X,
        }

        /// <summary>
        /// emCountROM is 4, one past the last ROM kind.
        /// </summary>
        public enum emROM_Type
        {
            emProgramROM = 0,
            emDataROM,
            emVoiceROM,
            emOptionROM,
            emCountROM,
        };

        public enum ROM_Index
        {
            emProgramROM_Index = 0x01,
            emEEDataRom_Index = 0x02,
        }

        public enum emUserCodeType
        {
            emNoneUserCodeType = -1,
            emFW_Version = 0,
            emIdentifyCode,
            emPasswordFunction,
            emReserveUserCodeType,
        };

        /// <summary>
        /// No member is 0, so a default or zeroed value, such as a fresh OPTION_INFO.CalcuteRange,
        /// matches none of these names; emProgram through emReserveCalRange are 1 to 4.
        /// </summary>
        public enum emCalRange
        {
            emNoneCalRange = -1,
            emProgram = 1,
            emProgramAndOption,
            emProgramAndOptionAndData,
            emReserveCalRange,
        };

        /// <summary>
        /// Each value fits in one byte.
        /// </summary>
        public enum Pack_Type
        {
            Binary_Byte = 0x33,
            Binary_Word = 0x3C,
            BCD_Byte = 0xC3,
            BCD_Word = 0xCC,
        }

        /// <summary>
        /// Each member is a distinct bit, so actions combine with OR; for example emProgramAction |
        /// emVerifyAction gives 0x05, and emClear (0) means none.
        /// </summary>
        public enum emSmartAction
        {
            emClear = 0x00,
            emProgramAction = 0x01,
            emEraseAction = 0x02,
            emVerifyAction = 0x04,
            emBlankAction = 0x08,
            emLockAction = 0x10,
            emSpecialData = 0x20,
        };
        public const string IC_MANAGER_VERSION = "1.0.0";

        /* 固定參數大小 */
        public const int MAX_MCUNAME_LEN = 16;

        public const int SP_HEADER_SIZE = 16;

        public const int SP_RECORD_SIZE = 16;
        /* 固定參數大小 End */

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SPECIAL_DATA
        {
            /// <summary>
            /// RecordType and RomIndex are plain ints, so each marshals as 4 bytes whatever value
            /// is stored in it.
            /// </summary>
            public int RecordType;

            public int RomIndex;

            /// <summary>
            /// When marshaled, OffsetAddress must hold exactly 3 bytes and DataBuf exactly 4608;
            /// the marshaler rejects a ByValArray whose length differs from its SizeConst.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] OffsetAddress;

            public Byte DataSizeByBytes;

            public Byte Pack;

            /// <summary>
            /// A bool with default marshaling becomes a 4-byte Win32 BOOL, not one byte, which
            /// shifts the offset of DataBuf.
            /// </summary>
            public bool IsNeedBlank;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4608)]
            public Byte[] DataBuf;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SMART_INFO
        {
            /// <summary>
            /// Each ByValTStr string is stored inline as a fixed buffer of MAX_LINE ANSI
            /// characters; longer text is truncated to fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String EraseSetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String BlankSetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String VerifySetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String ProgramSetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String LockSetting;

            /// <summary>
            /// Stored inline as three whole SPECIAL_DATA records, so the array needs exactly three
            /// elements, each with correctly sized arrays.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
            public SPECIAL_DATA[] SpecialSetting;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct OPTION_INFO
        {
            public Boolean IsCheckSum_V104;

            public emCalRange CalcuteRange;

            public UInt16 CheckSum;

            public Boolean HasVerifyCode;

            public UInt16 VerifyCode;

            public Boolean HasUserCode;

            public int UserCode;

            /// <summary>
            /// cUserCode gets only a 3-character inline buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
            public String cUserCode;

            public Boolean Open3vProgrammingFlag;

            public Boolean Open3vTrimFlag;
        }


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PRO_PARAM
        {
            public Boolean SerialMode;

            public Boolean ManualTrim;

            /// <summary>
            /// BuzzerControl and PasswordMode are single bytes between 4-byte BOOL fields, so
            /// sequential layout inserts padding to align the fields that follow them.
            /// </summary>
            public byte BuzzerControl;

            public Boolean CloneRomData;

            public UInt16 TrimRC_VDD;

            public byte PasswordMode;

            public Boolean WriteProtection;

            public Boolean IC_Check_Lock;

            public Boolean NoDetectID;

            public Boolean bDIP_Covert;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MTP_DATA_EXTEND
        {
            /// <summary>
            /// The four IntPtr fields are raw addresses copied as-is; the marshaler does not
            /// allocate, copy or free what they point to, so that memory must stay valid while
            /// native code uses it. Each pairs with the size field of the same ROM below.
            /// </summary>
            public IntPtr ProgramBuffer;

            public IntPtr OptionBuffer;

            public IntPtr VoiceBuffer;

            public IntPtr DataBuffer;

            public UInt32 ProgramSizebyBytes;

            public UInt32 OptionSizeByBytes;

            public UInt32 VoiceSizeByBytes;

            public UInt32 DataSizeByBytes;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MCU_INFO
        {
            /// <summary>
            /// MI_Data is likewise only an address, while the structs after it are embedded by
            /// value, so MCU_INFO's size includes SMART_INFO with its three 4608-byte buffers.
            /// </summary>
            public IntPtr MI_Data;

            public OPTION_INFO Option_Info;

            public SMART_INFO Smart_Info;

            public MTP_DATA_EXTEND Data_Info;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String UserSelectProgrammingPackage;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String SupportProgrammingPackages;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public String PartialLock;

            public PRO_PARAM Pro_Param;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public String DriverVersion;
        }


        /// <summary>
        /// Members are single bits for combining; for example ROMSKIP_PROM | ROMSKIP_DROM is 0x05.
        /// </summary>
        [Flags]
        public enum ROMSKIP
        {
            ROMSKIP_NONE = 0x00,

            ROMSKIP_PROM = 0x01,

            ROMSKIP_OPTROM = 0x02,

            ROMSKIP_DROM = 0x04,

            ROMSKIP_VROM = 0x08,
        }
    }
}

/*
 * Defines constants and value types whose attributes (StructLayout and MarshalAs) fix their memory
 * layout, so they can be copied field by field to and from unmanaged memory. The small setting
 * structs each wrap one private byte: the constructor ORs its arguments into fixed bit positions,
 * and read-only properties shift and mask those bits back out. Larger structs embed those bytes
 * beside fixed-length strings, fixed-length arrays and nint pointers. The constants size several
 * of those inline buffers. Field order is the layout, so reordering or inserting a field moves
 * every later offset.
 */
using System.Runtime.InteropServices;

namespace HOPE5000.Data
{
    public static class IM_DataStruct
    {
        /// <summary>
        /// Serves as SizeConst for BODY_8BITS.MCU_Name. A ByValTStr buffer includes its terminating
        /// null, so at most 31 characters survive marshalling.
        /// </summary>
        public const int MAX_MCUNAME_LEN = 32;
        //Length of EEDataString 1000
        public const int MAX_LINE = 1000;
        /// <summary>
        /// Equals the packed size of SPECIAL_DATA_HEAD: 1 + 1 + 3×2 + 2 + 5 + 1 = 16 bytes.
        /// </summary>
        public const int SP_HEADER_SIZE = 16;
        /// <summary>
        /// Equals the packed size of each of the three record layouts below. For
        /// SPECIAL_DATA_RECORD that is 1 + 1 + 3 + 1 + 1 + 1 + 7 + 1 = 16 bytes.
        /// </summary>
        public const int SP_RECORD_SIZE = 16;
        /// <summary>
        /// MyByte reserves one byte more than this, 65 in all.
        /// </summary>
        public const int EXPRESSION_MAX = 64;
        /// <summary>
        /// Sizes Mystring.str, 200 characters including the terminating null.
        /// </summary>
        public const int PRELOAD_FILE_LENS = 200;

        /// <summary>
        /// Packs into one byte. Bits 0–3 are OffsetVoltage_3V (0–15), bits 4, 5 and 6 are single
        /// flags, and bit 7 is reserved.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Programming_Setting
        {
            /// <summary>
            /// The field is readonly, so the value is set only through the constructor. A default
            /// instance reads zero from every property.
            /// </summary>
            private readonly byte raw;
            public byte OffsetVoltage_3V
            {
                // For example, raw 0x5A (0101 1010) gives OffsetVoltage_3V 10, EnableTrimLDO 1,
                // EnablePartialRWForSmartProgramming 0, RestoreOptionWhileCcodeIn7H 1 and reserved
                // 0.
                get { return (byte)(raw & 0b00001111); }
            }

            public byte EnableTrimLDO
            {
                get { return (byte)((raw >> 4) & 0b00000001); }
            }

            public byte EnablePartialRWForSmartProgramming
            {
                get { return (byte)((raw >> 5) & 0b00000001); }
            }

            public byte RestoreOptionWhileCcodeIn7H
            {
                get { return (byte)((raw >> 6) & 0b00000001); }
            }

            public byte reserved
            {
                get { return (byte)((raw >> 7) & 0b00000001); }
            }

            public Programming_Setting(byte _OffsetVoltage_3V, byte _EnableTrimLDO, byte _EnablePartialRWForSmartProgramming, byte _RestoreOptionWhileCcodeIn7H, byte _reserved)
            {
                // Arguments are not masked before shifting, so each must fit its width. For
                // example, an _OffsetVoltage_3V of 0x12 would also set bit 4, the EnableTrimLDO
                // bit. The byte cast discards anything shifted past bit 7.
                raw = (byte)(_OffsetVoltage_3V | (_EnableTrimLDO << 4) | (_EnablePartialRWForSmartProgramming << 5) | (_RestoreOptionWhileCcodeIn7H << 6) | (_reserved << 7));
            }
        }

        /// <summary>
        /// Packs into one byte. Bits 0–1 hold ICRestrictUse, and bits 2 through 7 are one flag
        /// each, in the order the constructor takes them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Other_Setting
        {
            private readonly byte raw;
            public byte ICRestrictUse
            {
                // The two-bit mask gives ICRestrictUse a range of 0–3. It is the only multi-bit
                // field in this byte.
                get { return (byte)(raw & 0b00000011); }
            }

            public byte ICOpen
            {
                get { return (byte)((raw >> 2) & 0b00000001); }
            }

            public byte Detected12BitOID
            {
                get { return (byte)((raw >> 3) & 0b00000001); }
            }

            public byte ErrorProofingBurning
            {
                get { return (byte)((raw >> 4) & 0b00000001); }
            }

            public byte AntiTheftBurning
            {
                get { return (byte)((raw >> 5) & 0b00000001); }
            }

            public byte LockICWhileProgramming
            {
                get { return (byte)((raw >> 6) & 0b00000001); }
            }

            public byte HideRomdata
            {
                get { return (byte)((raw >> 7) & 0b00000001); }
            }

            public Other_Setting(byte _ICRestrictUse, byte _ICOpen, byte _Detected12BitOID, byte _ErrorProofingBurning, byte _AntiTheftBurning, byte _LockICWhileProgramming, byte _HideRomdata)
            {
                // For example, ICRestrictUse 2 with HideRomdata 1 and the rest 0 packs to 0x82. An
                // ICRestrictUse above 3 would spill into the ICOpen bit.
                raw = (byte)(_ICRestrictUse | (_ICOpen << 2) | (_Detected12BitOID << 3) | (_ErrorProofingBurning << 4) | (_AntiTheftBurning << 5) | (_LockICWhileProgramming << 6) | (_HideRomdata << 7));
            }
        }

        /// <summary>
        /// Packs into one byte. Bits 0–5 are enable flags and bits 6–7 form Reserve (0–3).
        /// SMART_RawData embeds it as Action.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Operation_Setting
        {
            private readonly byte raw;
            public byte EnableErase
            {
                get { return (byte)(raw & 0b00000001); }
            }

            public byte EnableBlank
            {
                get { return (byte)((raw >> 1) & 0b00000001); }
            }

            public byte EnableProgram
            {
                get { return (byte)((raw >> 2) & 0b00000001); }
            }

            public byte EnableVerify
            {
                get { return (byte)((raw >> 3) & 0b00000001); }
            }

            public byte EnableSpecialData
            {
                get { return (byte)((raw >> 4) & 0b00000001); }
            }

            public byte EnableLock
            {
                get { return (byte)((raw >> 5) & 0b00000001); }
            }

            public byte Reserve
            {
                get { return (byte)((raw >> 6) & 0b00000011); }
            }

            public Operation_Setting(byte _EnableErase, byte _EnableBlank, byte _EnableProgram, byte _EnableVerify, byte _EnableSpecialData, byte _EnableLock, byte _Reserve)
            {
                // For example, erase, blank, program and verify set with the other arguments 0
                // packs to 0x0F.
                raw = (byte)(_EnableErase | (_EnableBlank << 1) | (_EnableProgram << 2) | (_EnableVerify << 3) | (_EnableSpecialData << 4) | (_EnableLock << 5) | (_Reserve << 6));
            }
        }

        /// <summary>
        /// Packs into one byte. Bits 0–3 are flags and bits 4–7 form Reserve (0–15). SMART_RawData
        /// embeds it as Config.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Config_Setting
        {
            private readonly byte raw;
            public byte CheckID
            {
                get { return (byte)(raw & 0b00000001); }
            }

            public byte PlugBurn
            {
                get { return (byte)((raw >> 1) & 0b00000001); }
            }

            public byte RCCalibrationForPTimer
            {
                get { return (byte)((raw >> 2) & 0b00000001); }
            }

            public byte EraseAllForFlashMCU
            {
                get { return (byte)((raw >> 3) & 0b00000001); }
            }

            public byte Reserve
            {
                get { return (byte)((raw >> 4) & 0b00001111); }
            }


            public Config_Setting(byte _CheckID, byte _PlugBurn, byte _RCCalibrationForPTimer, byte _EraseAllForFlashMCU, byte _Reserve)
            {
                // With CheckID 1, EraseAllForFlashMCU 1 and Reserve 0, the byte is 0x09.
                raw = (byte)(_CheckID | (_PlugBurn << 1) | (_RCCalibrationForPTimer << 2) | (_EraseAllForFlashMCU << 3) | (_Reserve << 4));
            }

        }
        /// <summary>
        /// Packs into one byte. The low nibble is Reserve and the high nibble holds one presence
        /// bit per ROM kind, with program ROM in bit 7. SMART_RawData uses it twice, as
        /// EraseDataType and ProgramDataType.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DATA_TYPE
        {
            private readonly byte raw;
            /// <summary>
            /// 4 bit
            /// </summary>
            public byte Reserve
            {
                get { return (byte)(raw & 0b00001111); }
            }

            /// <summary>
            /// 1 bit
            /// </summary>
            public byte HasVoiceROM
            {
                get { return (byte)((raw >> 4) & 0b00000001); }
            }

            /// <summary>
            /// 1 bit
            /// </summary>
            public byte HasDataROM
            {
                get { return (byte)((raw >> 5) & 0b00000001); }
            }

            /// <summary>
            /// 1 bit
            /// </summary>
            public byte HasOptionROM
            {
                get { return (byte)((raw >> 6) & 0b00000001); }
            }

            /// <summary>
            /// 1 bit
            /// </summary>
            public byte HasProgramROM
            {
                get { return (byte)((raw >> 7) & 0b00000001); }
            }

            /// <summary>
            /// 轉成 byte
            /// </summary>
            /// <param name="_Reserve"></param>
            /// <param name="_HasVoiceROM"></param>
            /// <param name="_HasDataROM"></param>
            /// <param name="_HasOptionROM"></param>
            /// <param name="_HasProgramROM"></param>
            public DATA_TYPE(byte _Reserve, byte _HasVoiceROM, byte _HasDataROM, byte _HasOptionROM, byte _HasProgramROM)
            {
                // For example, HasProgramROM 1 and HasOptionROM 1 with the rest 0 packs to 0xC0.
                raw = (byte)(_Reserve | (_HasVoiceROM << 4) | (_HasDataROM << 5) | (_HasOptionROM << 6) | (_HasProgramROM << 7));
            }
        }
        /// <summary>
        /// Packs into one byte. Bits 0–4 are one flag each and bits 5–7 form Reserve (0–7).
        /// SMART_RawData embeds it as ROM_Config.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ROM_FLAG
        {
            private readonly byte raw;

            public byte EraseCodeAll
            {
                get { return (byte)(raw & 0b00000001); }
            }
            public byte EraseVoiceAll
            {
                get { return (byte)((raw >> 1) & 0b00000001); }
            }
            public byte ProgramCodeAll
            {
                get { return (byte)((raw >> 2) & 0b00000001); }
            }
            public byte ProgramVoiceAll
            {
                get { return (byte)((raw >> 3) & 0b00000001); }
            }
            public byte ProgramDataAll
            {
                get { return (byte)((raw >> 4) & 0b00000001); }
            }
            public byte Reserve
            {
                get { return (byte)((raw >> 5) & 0b00000111); }
            }


            public ROM_FLAG(byte _EraseCodeAll, byte _EraseVoiceAll, byte _ProgramCodeAll, byte _ProgramVoiceAll, byte _ProgramDataAll, byte _Reserve)
            {
                // For example, ProgramCodeAll 1 and ProgramDataAll 1 with the rest 0 packs to
                // 0x14.
                raw = (byte)(_EraseCodeAll | (_EraseVoiceAll << 1) | (_ProgramCodeAll << 2) | (_ProgramVoiceAll << 3) | (_ProgramDataAll << 4) | (_Reserve << 5));
            }

        }


        /// <summary>
        /// Sequential layout with default packing, so the marshaller pads after byte and bool
        /// fields to align the uint that follows. Each bool is marshalled by default as a 4-byte
        /// Win32 BOOL, not a single byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BODY_8BITS
        {
            /// <summary>
            /// With the default ANSI character set, this occupies 32 bytes inline.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_MCUNAME_LEN)]
            public string MCU_Name;
            public ushort MCU_Type;
            public uint MCU_PID;
            public uint MCU_OID;
            public uint ProgramROM_StartAddress;
            public uint ProgramROM_SizeByWord;
            public uint OptionStartAddress;
            public uint OptionSizeByWord;
            public uint EEDataStartAddress;
            public uint EEDataSizeByByte;
            public byte EEDataInitialValue;
            public uint VoiceROM_StartAddress;
            public uint VoiceROM_SizByByte;
            public uint LockProgramAddress;
            public uint LockProgramMask;
            public uint LockDataAddress;
            public uint LockDataMask;
            public bool HasPartialLock;
            public bool IsResetForK1000;
            public byte MatchPatternIndex;
            public byte EEDataIndex;
            public byte ProgrammingIndex;
            public byte PowerOnIndex;
            public byte TimeTableIndex;
            public byte ProgramROM_Width;
            public byte ProgrammingMode;
            public bool IsPowerDownDuringSmart;
            public bool IsNoDetectID;
            public bool IsCloseHT46V0H_Overcurrent;
            /// <summary>
            /// Embeds the single packed byte of Programming_Setting at this point in the layout.
            /// </summary>
            public Programming_Setting ProgrammingSetting;
            public ushort SpecialFW_Control;
            /// <summary>
            /// Marshals the one-byte Other_Setting inline, the same way ProgrammingSetting is
            /// embedded.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.Struct)]
            public Other_Setting OtherSetting;
            /// <summary>
            /// Occupies a 1000-character inline buffer, which makes this the largest field of the
            /// struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string DriverVersion;
        }
        /// <summary>
        /// Structs without a StructLayout attribute are still laid out sequentially by C#, so the
        /// marshaller keeps this declaration order.
        /// </summary>
        public struct CLASS0B
        {
            public bool bIDE3K;
            public byte byLen;
            /// <summary>
            /// An nint is marshalled as a bare address. The memory it points to is not copied and
            /// must be allocated and kept alive separately.
            /// </summary>
            public nint pbyBuf;
        }

        public struct CLASS0F
        {
            public bool bEnable;
            public uint dwStartAdr;
            public uint dwEndAdr;
        }

        public struct CLASS10
        {
            public bool bEnable;
            public byte byType;
            public byte byLen;
            public nint pbyBuf;
        }

        public struct CLASS12
        {
            public bool bEnable;
            public byte byType;
            public byte byLockAddr;
            public byte byLockMask;
            public ushort wBLVer;
            public byte byID;
        }

        public struct CLASS13
        {
            public bool bHas;
            public ushort wLen;
            public nint pbyBuf;
        }

        public struct CLASS14
        {
            public bool bEnable;
            public byte byType;
            public ushort wBLSize;
            /// <summary>
            /// Fixed at 50 characters inline, including the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string cISPName;
        }

        public struct CLASS2
        {
            public ushort wCfgVer;
        }

        /// <summary>
        /// Two ushorts, four bytes with no padding.
        /// </summary>
        public struct CONDITION_CELL
        {
            public ushort Addr;
            public ushort Mask;
        }

        public struct CONDITION_CHECK
        {
            public ushort ConditionOptionOffset;
            public ushort ConditionBitMask;
            /// <summary>
            /// ConditionValue and Condition are raw addresses. Only the pointers travel with the
            /// struct, not the data they point to.
            /// </summary>
            public nint ConditionValue;
            public byte ValueGroup;
            public nint Condition;
            public byte ConditionGroup;
        }

        public struct DIVIDER_TABLE
        {
            public byte DividerSelectAddress;
            public byte DividerSelectMask;
            public byte DividerSelectValue;
        }

        /// <summary>
        /// Every section is embedded by value, so the unmanaged form holds all of them inline. That
        /// includes the two 1000-character strings below and the string buffers inside BodySection,
        /// EEDataSection, ISP_Data and SIP_Data.
        /// </summary>
        public struct DRIVER_INFO
        {
            public BODY_8BITS BodySection;
            public PARTIAL_LOCK PartialLockSection;
            public IGNORE_DATA IgnoreSection;
            /// <summary>
            /// Has the same type as IgnoreSection, so it carries an independent pointer and group
            /// byte of its own.
            /// </summary>
            public IGNORE_DATA IgnoreSectionFixedInSW;
            public PROGRAMMING ProgrammingSection;
            public EEDATA EEDataSection;
            public TIMETABLE TimeTableSection;
            public CONDITION_CHECK ConditionCheckSection;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IM_DataStruct.MAX_LINE)]
            public string PowerOnSection;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IM_DataStruct.MAX_LINE)]
            public string CheckRomSection;
            public TRIM_DATA TrimData;
            public PIN_CONFIG PinConfig;
            public ISP_DATA ISP_Data;
            public SIP_DATA SIP_Data;
            /// <summary>
            /// A bare pointer, so slave-IC data is not copied with this struct.
            /// </summary>
            public nint SlaveIC_Info;
        }

        public struct EEDATA
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IM_DataStruct.MAX_LINE)]
            public string StringLabel;
            public byte AddressBitNumber;
            public byte WriterBufferSizeByByte;
            public ushort PageEraseSizeByByte;
        }

        public struct IGNORE_CELL
        {
            public ushort IgnoreOptionOffset;
            public ushort IgnoreOptionMask;
        }

        public struct IGNORE_DATA
        {
            public nint IgnoreData;
            public byte IgnoreGroup;
        }

        public struct IRCVALUE
        {
            public byte IRCSelectValue;
            public uint IRCFreq;
            public byte RToleranceOrDivider;
            /// <summary>
            /// Embedded inline as three bytes, so it shifts the offsets of the fields after it.
            /// </summary>
            public DIVIDER_TABLE Divider_Select;
            public byte CToleranceOrTolerance;
            public byte RCodeAddress;
            public byte RCodeMask;
            public byte CCodeAddress;
            public byte CCodeMask;
        }

        public struct ISP_DATA
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string BootloaderPrexName;
            public int BootloaderSize;
        }

        public struct LDOVALUE
        {
            public byte IRC_SelectValue;
            public ushort LDO_Voltage;
            public ushort CTolerance;
            public uint CCodeAddress;
            public uint CCodeMask;
            public ushort RTolerance;
            public uint RCodeAddress;
            public uint RCodeMask;
        }

        /// <summary>
        /// Private fields still take part in marshalling, because the layout covers every instance
        /// field regardless of access. FileIndex therefore keeps its slot between FileData and
        /// ParamType.
        /// </summary>
        public struct MCU_RawData
        {
            public int BodyIndexInDriver;
            /// <summary>
            /// The literal 32 matches MAX_MCUNAME_LEN but is not tied to it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string MCU_Name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string FileName;
            public DRIVER_INFO DriverInformation;
            public emFileType FileType;
            public nint FileData;
            private int FileIndex;
            public emParamType ParamType;
            public nint ParamData;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string UserSelectProgrammingPackage;
            /// <summary>
            /// Two full SMART_RawData copies are embedded inline, each with its pointer fields.
            /// </summary>
            private SMART_RawData Smart_RawData_Default;
            private SMART_RawData Smart_RawData;
            private SPECIAL_DATA_INFO Special_Data_Info;
            private nint ptrSlaveMCU_RawData;
        }

        /// <summary>
        /// Holds native buffer addresses. Program, option, voice, data and bootloader buffers each
        /// pair with a SizeBy... field, and ChipInfoBuffer pairs with ChipInfoLen. The remaining
        /// pointers carry no length here.
        /// </summary>
        public struct MTP_DATA
        {
            public nint ProgramBuffer;
            public nint OptionBuffer;
            public nint VoiceBuffer;
            public nint DataBuffer;
            public nint BootloaderBuffer;
            public uint ProgramSizebyBytes;
            public uint OptionSizeByBytes;
            public uint VoiceSizeByBytes;
            public uint DataSizeByBytes;
            public uint BootloaderSizeByBytes;
            public nint ChipInfoBuffer;
            public uint ChipInfoLen;
            public nint CfgVersion;
            public nint Bootloader1;
            public nint Bootloader2;
            public nint ParitalLock;
            public nint IdentifyCode;
            public nint IDEVersion;
            public nint SmartBurnConfig;
        }

        /// <summary>
        /// Wraps a fixed byte array in a struct, which lets SPECIAL_DATA_INFO.pbyExp hold three
        /// such arrays inline: 3 × 65 = 195 bytes.
        /// </summary>
        public struct MyByte
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = IM_DataStruct.EXPRESSION_MAX + 1)]
            public byte[] bytearray;
        }

        /// <summary>
        /// Wraps a fixed string in a struct so SPECIAL_DATA_INFO.szPreload can hold three of them
        /// inline: 3 × 200 = 600 characters.
        /// </summary>
        public struct Mystring
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IM_DataStruct.PRELOAD_FILE_LENS)]
            public string str;
        }

        /// <summary>
        /// Three inline strings of 100, 1000 and 1000 characters, each including its terminator.
        /// </summary>
        public struct PACKAGE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string cPackName;
            public uint dwSocketID;
            public bool bDIP;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string szPackContent;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string szCovertDIP_Content;
        }

        public struct PAGE_PARAM
        {
            public emROM_Type ROM_Type;
            public uint StartAddr;
            public uint EndAddr;
        }

        public struct PARTIAL_LOCK
        {
            public nint PartialLockDataPtr;
            public byte LockGroup;
        }

        public struct PIN_CONFIG
        {
            public int nConfigGroup;
            public nint Package;
        }

        public struct PROGRAMMING
        {
            public byte DataClock;
            public byte AddressClock;
            public byte AddressShift;
        }

        /// <summary>
        /// Packed to exactly six bytes: 2 + 2 + 1 + 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Partial_Lock_Cell
        {
            public ushort LockRomOptionOffset;
            public ushort LockRomOptionBit;
            public byte StartPage;
            public byte EndPage;
        }

        /// <summary>
        /// Each three-byte array holds a value as raw bytes, so 24 bits at most.
        /// </summary>
        public struct ROM_PARAM
        {
            public byte DataType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] DataSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] ROM_FlashStart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] ROM_IC_Start;
            public byte AddrShift;
        }

        public struct SIP_DATA
        {
            public bool Support_Slave_IC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string SlaveIC_Name;
            public byte UserDefineFlag;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string UserDefineFileName;
            public PIN_CONFIG PinConfig;
        }


        /// <summary>
        /// Pack = 1 removes all padding. With ANSI strings, the bytes before the two pointers total
        /// 117: 5 + 16 + 2 + 1 + 1 + 1 + 2 + 1 + 1 + 2 + 1 + 1 + 19 + 64.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SMART_RawData
        {
            /// <summary>
            /// Five characters including the terminating null, so four are visible.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
            public string szVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szMCU;
            public ushort SmartSettingLengthExcludeSecialData;
            public Operation_Setting Action;
            public Config_Setting Config;
            public DATA_TYPE EraseDataType;
            public ushort EraseRangeOffsetAddress;
            public byte EraseRangeGroup;
            public DATA_TYPE ProgramDataType;
            public ushort ProgramRangeOffsetAddress;
            public byte ProgramRangeGroup;
            public ROM_FLAG ROM_Config;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
            public byte[] Reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] LockConfig;
            /// <summary>
            /// Both pointers start at offset 117 and are 4 or 8 bytes each depending on process
            /// bitness, so the struct is 125 or 133 bytes.
            /// </summary>
            public nint EraseRangeSetting;
            public nint ProgramRangeSetting;
        }

        /// <summary>
        /// Packed to 16 bytes, matching SP_HEADER_SIZE.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPECIAL_DATA_HEAD
        {
            public byte RecordHead;
            public byte RecordGroup;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public ushort[] RecordDataOffset;
            public ushort SpecialDataInfoBeforeChecksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] Reserved;
            public byte CheckSum;
        }

        /// <summary>
        /// Packed with ANSI strings, this is 16 + 3×16 + 3 + 3×65 + 2 + 3×200 = 864 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPECIAL_DATA_INFO
        {
            public SPECIAL_DATA_HEAD special_data_head;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
            public SPECIAL_DATA_RECORD[] special_data_record;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] pbyDataBuf;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
            public MyByte[] pbyExp;
            public ushort sCheckSum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
            public Mystring[] szPreload;
        }


        /// <summary>
        /// A 16-byte layout. RecordType, RomIndex, the 3-byte address, DataSizeByBits,
        /// CheckHighByte and Pack sit at offsets 0–7, exactly as in the other two record layouts.
        /// Bytes 8–14 differ, and CheckSum is at offset 15 in all three.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPECIAL_DATA_MATH_RECORD
        {
            public byte RecordType;
            public byte RomIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] StartAddress;
            public byte DataSizeByBits;
            public byte CheckHighByte;
            public byte Pack;
            /// <summary>
            /// Occupies offsets 8–11, followed by StepValue at 12 and Reserved at 13–14.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] InitValue;
            public byte StepValue;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] Reserved;
            public byte CheckSum;
        }

        /// <summary>
        /// Matches the other record layouts in bytes 0–7. TotalCount fills offsets 8–10 and
        /// Reserved fills 11–14.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPECIAL_DATA_PRELOAD_RECORD
        {
            public byte RecordType;
            public byte RomIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OffsetAddress;
            public byte DataSizeByBits;
            public byte CheckHighByte;
            public byte Pack;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] TotalCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Reserved;
            public byte CheckSum;
        }

        /// <summary>
        /// The general 16-byte record. Its seven-byte TotalCount spans offsets 8–14.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SPECIAL_DATA_RECORD
        {
            public byte RecordType;
            public byte RomIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OffsetAddress;
            public byte DataSizeByBits;
            public byte CheckHighByte;
            public byte Pack;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] TotalCount;
            public byte CheckSum;
        }

        /// <summary>
        /// Twenty-seven uint fields, 108 bytes with no padding.
        /// </summary>
        public struct TIMETABLE
        {
            public uint DummyClkCount;
            public uint VDD_AD;
            public uint VPP_Count;
            public uint VPP_AD1;
            public uint VPP_AD2;
            public uint tCSChange;
            public uint tRWChange;
            public uint tCSWidth;
            public uint ClockWidth;
            public uint tWriteSetup;
            public uint tWriteHold;
            public uint tReadValid;
            public uint tWriteWait;
            public uint tWriteWaitCount;
            public uint FuncMap;
            public uint nRetryCount;
            public uint PowerReadytime;
            public uint PowerTolerance;
            public uint DummyTime;
            public uint tVoiceWait;
            public uint tHandlerStart;
            public uint tEraseWait;
            public uint ProgramVDD;
            public uint ProgramVPP;
            public uint VerifyVDD;
            public uint VerifyVPP;
            public uint FuncMap2;
        }

        public struct TRIMRCHIGH
        {
            public nint IRC_Value;
            public byte IRC_ValueGroup;
        }

        /// <summary>
        /// Embeds all four trimming sections inline. Its size is the sum of theirs plus any
        /// alignment padding.
        /// </summary>
        public struct TRIM_DATA
        {
            public TRIM_RC TrimRC_Section;
            public TRIMRCHIGH TrimRC_High_Section;
            public TRIM_LIRC TrimLIRC_Section;
            public TRIM_MIRC TrimMIRC_Section;
        }

        /// <summary>
        /// Byte fields after the nint get padding before whatever follows in an enclosing struct.
        /// </summary>
        public struct TRIM_LIRC
        {
            public ushort IRC_SelectAddress;
            public ushort IRC_SelectMask;
            public nint IRC_Value;
            public byte IRC_ValueGroup;
            public byte ModeAddress;
            public byte ModeMask;
            public byte TrimFlag;
        }

        /// <summary>
        /// The first eleven fields, OSC_SelectAddress through Divider_Select, match TRIM_RC.
        /// TRIM_RC then inserts three calibration fields, so the ready-time and option fields sit
        /// at different offsets in the two structs.
        /// </summary>
        public struct TRIM_MIRC
        {
            public ushort OSC_SelectAddress;
            public ushort OSC_SelectMask;
            public nint OSC_Value;
            public byte OSC_ValueGroup;
            public ushort IRC_SelectAddress;
            public ushort IRC_SelectMask;
            public nint IRC_Value;
            public byte IRC_ValueGroup;
            public ushort Class;
            public ushort Divider;
            public DIVIDER_TABLE Divider_Select;
            public ushort w5V_ReadyTime1;
            public ushort w5V_ReadyTime2;
            public ushort w3_3V_ReadyTime1;
            public ushort w3_3V_ReadyTime2;
            public ushort w5V_3V_OptionAddress1;
            public ushort w5V_3V_OptionwMask1;
            public ushort w5V_3V_OptionAddress2;
            public ushort w5V_3V_OptionMask2;
            public ushort ModeAddress;
            public ushort ModeMark;
            public ushort RC_Flag;
        }

        public struct TRIM_RC
        {
            public ushort OSC_SelectAddress;
            public ushort OSC_SelectMask;
            public nint OSC_Value;
            public byte OSC_ValueGroup;
            public ushort IRC_SelectAddress;
            public ushort IRC_SelectMask;
            public nint IRC_Value;
            public byte IRC_ValueGroup;
            public ushort Class;
            public ushort Divider;
            public DIVIDER_TABLE Divider_Select;
            public ushort CountBase;
            public ushort CalibrationPowerValue;
            public ushort CalibrationADValue;
            public ushort w5V_ReadyTime1;
            public ushort w5V_ReadyTime2;
            public ushort w3_3V_ReadyTime1;
            public ushort w3_3V_ReadyTime2;
            public ushort w5V_3V_OptionAddress1;
            public ushort w5V_3V_OptionwMask1;
            public ushort w5V_3V_OptionAddress2;
            public ushort w5V_3V_OptionMask2;
            /// <summary>
            /// The literal 1000 is not tied to MAX_LINE.
            /// </summary>
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string Voltage_Select;
            public ushort FixedOSC_SelectValue0;
            public ushort RC_Switch;
            public ushort RC_ExtendFlag;
        }


    }
}

/*
 * Declares the data layouts for 8-bit microcontroller information that are passed between managed
 * and unmanaged code. MCU_Info_8Bit gathers the buffer description (DATA_STRUCT_8BIT), option,
 * smart and optional-item blocks, with pointers and fixed-size strings. StructLayout and MarshalAs
 * attributes fix every field's position and inline size, so field order and size constants form
 * the unmanaged contract. SPECIAL_DATA_8BIT also has helpers that clear a record in place and
 * deep-copy one record into another, so the two never share byte buffers.
 */
using System;
using System.Runtime.InteropServices;
using HOPE5000.Util;
using HOPE5000.Langs;
using System.Dynamic;

namespace HOPE5000.Core
{
    public class MCU_INFO_8BIT
    {
        /// <summary>
        /// Every ByValTStr here except DriverVersion uses this as its character count, so changing
        /// it resizes every struct on the unmanaged side. The terminating null takes the last slot,
        /// so at most 999 characters survive marshalling.
        /// </summary>
        public const int MAX_LINE = 1000;


        /// <summary>
        /// With sequential layout and Unicode strings, reordering or inserting fields shifts every
        /// later offset the unmanaged side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MCU_Info_8Bit
        {
            public ManagerType.emDriverType DriverType;
            /// <summary>
            /// The marshaller copies only the address held in an IntPtr field, never the memory it
            /// points to.
            /// </summary>
            public IntPtr MI_Data;
            public ManagerType.emFileType FileType;
            public DATA_STRUCT_8BIT DataInfo;
            public OPTION_INFO_8BIT OptionInfo;
            public SMART_INFO_8BIT SmartInfo;
            public ManagerType.DeviceEnumType DeviceType;
            public ManagerType.emParamType ParameterType;
            public IntPtr WI_Data;
            public OPTIONAL_ITEMS_8BIT OptionalItems;

            /// <summary>
            /// At most 15 characters plus the terminator fit in this 16-slot field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string DriverVersion;
        }
        /// <summary>
        /// Each memory region is described by a buffer pointer, a byte size, a presence flag and a
        /// start address, though FinalOptionBuffer has no size or flag of its own.
        /// </summary>
        public struct DATA_STRUCT_8BIT
        {
            public IntPtr ProgramBuffer;
            public IntPtr OptionBuffer;
            public IntPtr FinalOptionBuffer;
            public IntPtr VoiceBuffer;
            public IntPtr DataBuffer;

            public uint ProgramSizebyBytes;
            public uint OptionSizeByBytes;
            public uint VoiceSizeByBytes;
            public uint DataSizeByBytes;

            /// <summary>
            /// A bool field in a marshalled struct defaults to a 4-byte Win32 BOOL, not a single
            /// byte.
            /// </summary>
            public bool HasProgram;
            public bool HasOption;
            public bool HasVoice;
            public bool HasData;

            public uint ProgramStartAddress;
            public uint OptionStartAddress;
            public uint VoiceStartAddress;
            public uint DataStartAddress;
        }
        public struct OPTION_INFO_8BIT
        {
            public bool IsCheckSum_V104;
            public emCalRange_8Bit CalcuteRange;
            public ushort CheckSum;
            public bool RangeIncludeBootloader;

            public bool HasVerifyCode;
            public ushort VerifyCode;

            public bool HasUserCode;
            public emUserCodeType UserCodeType;
            /// <summary>
            /// Only three bytes are reserved inline for this array, whatever length the managed
            /// array has.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] UserCode;

            public bool Open3vProgrammingFlag;
            public bool Open3vTrimFlag;
        }
        public struct OPTIONAL_ITEMS_8BIT
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string TrimVolt3V;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string TrimVolt5V;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string ProgramVolt3V;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string ProgramVolt5V;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string PartialLock;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string SupportProgrammingPackages;

            public bool HasBootloader;

            public uint BootloaderSizeByBytes;

            public bool SupportSlaveIC_Flag;
            public bool UserDefineFlag;
            /// <summary>
            /// Wrapping the name in stringW gives it the Unicode character set, even though this
            /// struct declares no CharSet.
            /// </summary>
            public stringW SlaveIC_FileName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string SlaveIC_SupportProgrammingPackages;
            public byte SlaveIC_SmartSetting;

            public bool Support3V_ProgramForICP;
            public bool SupportDIP_Covert;
            public bool SupportWriterTrim;
            public bool HideROM_Data;
            public bool GenerateByIDE3000;
            public bool LockICWhileProgramming;
            public ushort MinPageSize;
            public byte ProgramROM_Width;
            public bool EmulatedData;
            public bool ForceLockAfterProgram;
            public byte ProgrammingIndex;


            public bool SupportReadVerifyCode;
            public emCalRange_8Bit ReadIC_CalcuteRange;
            public ushort ReadIC_VerifyCode;
            public ushort ReadIC_CheckSum;
            public bool SupportReadIcChecksum;
            public bool SupportIdentifyCode;
        
            public emUserCodeType UserCodeType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] UserCode;

            /// <summary>
            /// Three uints are stored inline, so they take 12 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public uint[] CurrentSerialNum;

            public uint SupportWritersType;

            public Int32 SubParamType;
            public IntPtr Param;
        }


        /// <summary>
        /// Apart from six 1000-character settings, this struct holds three SPECIAL_DATA_8BIT
        /// records inline, each with a 16899-byte DataBuf, so one instance is large when
        /// marshalled.
        /// </summary>
        public struct SMART_INFO_8BIT
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string EraseSetting;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string BlankSetting;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string VerifySetting;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string ProgramSetting;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string LockSetting;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string SmartOtherSetting;
            /// <summary>
            /// ArraySubType Struct places each record's full contents inline rather than storing a
            /// pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
            public SPECIAL_DATA_8BIT[] SpecialSetting;
            public bool CheckID;
            public uint AuthorizationCount;
        }
        public struct SPECIAL_DATA_8BIT
        {
            public int RecordType;
            public int RomIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] OffsetAddress;
            public byte DataSizeByBytes;
            public byte Pack;
            public bool IsNeedBlank;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16899)]
            public byte[] DataBuf;

            /// <summary>
            /// Zeroes the scalars and the contents of the existing arrays but keeps the array
            /// instances and their lengths, and null arrays stay null. Since arrays are references,
            /// a struct copy shares them, so clearing a copy also wipes the original's buffer
            /// contents.
            /// </summary>
            public void Clear()
            {
                this.RecordType = 0;
                this.RomIndex = 0;
                if (OffsetAddress!=null)
                {
                    Array.Clear(OffsetAddress, 0, OffsetAddress.Length);
                }
                this.DataSizeByBytes = 0;
                this.Pack = 0;
                this.IsNeedBlank = false;
                if (DataBuf!=null)
                {
                    Array.Clear(DataBuf, 0, DataBuf.Length);
                }
            }

            /// <summary>
            /// Scalars are assigned directly, and the two arrays are deep-copied through
            /// ByteArrayCopy, so later edits to source buffers do not show up here.
            /// </summary>
            public void CopyFrom(SPECIAL_DATA_8BIT source)
            {
                this.RecordType = source.RecordType;
                this.RomIndex = source.RomIndex;

                this.ByteArrayCopy(source.OffsetAddress, ref this.OffsetAddress);
                this.DataSizeByBytes = source.DataSizeByBytes;
                this.Pack = source.Pack;
                this.IsNeedBlank = source.IsNeedBlank;
                this.ByteArrayCopy(source.DataBuf, ref this.DataBuf);
            }
            /// <summary>
            /// Reuses des when it already has src's length and allocates a fresh array otherwise,
            /// then copies des.Length bytes, which by then equals src.Length. For example, a 3-byte
            /// src into a 3-byte des overwrites it in place, while a 2-byte des is replaced. A null
            /// src makes des null.
            /// </summary>
            private void ByteArrayCopy(byte[] src, ref byte[] des)
            {
                if (src != null)
                {
                    if (des == null || src.Length != des.Length)
                    {
                        des = new byte[src.Length];
                    }
                    Array.Copy(src, des, des.Length);
                }
                else
                {
                    des = null;
                }
            }
        }
        public struct Partial_Lock_Cell_8Bit
        {
            public UInt16 LockRomOptionOffset;
            public UInt16 LockRomOptionBit;
            public byte StartPage;
            public byte EndPage;
        }
        /// <summary>
        /// Its own Unicode CharSet makes the 1000-slot string marshal as UTF-16 wherever the
        /// wrapper is embedded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct stringW
        {

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string value;
        }


        public enum emROM_Type_8Bit
        {
            emProgramROM_8Bit = 0,
            emDataROM_8Bit = 1,
            emVoiceROM_8Bit = 2,
            emOptionROM_8Bit = 3,

            /// <summary>
            /// The trailing member equals the number of ROM kinds (4), which makes it usable as a
            /// count or array size.
            /// </summary>
            emCountROM_8Bit,//4
        }

        public enum emCalRange_8Bit
        {
            /// <summary>
            /// The explicit values start at -1 and 0, and the rest count up from there:
            /// emProgram_8Bit is 1, emProgramAndOption_8Bit 2, emProgramAndOptionAndData_8Bit 3 and
            /// emReserveCalRange_8Bit 4.
            /// </summary>
            emNoneCalRange_8Bit = -1,
            emCalRangeZero_8Bit = 0,
            emProgram_8Bit,
            emProgramAndOption_8Bit,
            emProgramAndOptionAndData_8Bit,
            emReserveCalRange_8Bit,//4
        }

        public enum emUserCodeType
        {
            emNoneUserCodeType = -1,
            emFW_Version = 0,
            emIdentifyCode = 1,
            emPasswordFunction = 2,
            emReserveUserCodeType = 3,
        }
    }
}

/*
 * Declares the data shapes exchanged with a native driver that programs 32-bit MCUs. The nested
 * structs mirror native layouts, and MarshalAs attributes fix the size of inline arrays and
 * strings so the structs can be marshaled by value. MCU_Info_32Bit is the top-level record: it
 * embeds the memory-region descriptions, security library settings, smart-operation settings and
 * optional items. Memory regions are referenced only through IntPtr, so their memory lives outside
 * these structs. SPECIAL_DATA_32BIT holds one special write record, and initBDA fills it for one
 * of two fixed BDA records. Clear and initBDA skip arrays that are still null, so callers allocate
 * them first.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
namespace HOPE5000.Core
{
    public class MCU_INFO_32BIT
    {
        #region define uhmcu structure
        /// <summary>
        /// One special-data record: a record type, a ROM index, a 4-byte address, a data width in
        /// bits, a pack value, a blank-check flag and an inline payload.
        /// </summary>
        public struct SPECIAL_DATA_32BIT
        {
            public int RecordType;
            public int RomIndex;

            /// <summary>
            /// Exactly four bytes inline; initBDA writes a uint here in the machine's byte order
            /// through BitConverter.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] OffsetAddress;

            public byte DataSizeByBits;
            public byte Pack;
            public bool IsNeedBlank;

            /// <summary>
            /// The inline payload is fixed at 4224 * 4 + 3 = 16899 bytes, so any array assigned
            /// here must match that length for by-value marshaling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4224 * 4 + 3)]
            public byte[] DataBuf;

            /// <summary>
            /// Zeroes the existing arrays in place rather than replacing them, so their marshaling
            /// lengths are kept; arrays that are still null stay null.
            /// </summary>
            public void Clear()
            {
                RecordType = 0;
                RomIndex = 0;
                if (OffsetAddress != null)
                {
                    Array.Clear(OffsetAddress, 0, OffsetAddress.Length);
                }
                DataSizeByBits = 0;
                Pack = 0;
                IsNeedBlank = false;
                if (DataBuf != null)
                {
                    Array.Clear(DataBuf, 0, DataBuf.Length);
                }
            }

            /// <summary>
            /// Fills the record for one of the two BDA variants: isBDA_H true gives offset 55,
            /// record type 6 and payload value 306244; false gives offset 52, record type 4 and
            /// payload 0. The other fields are the same in both cases.
            /// </summary>
            public void initBDA(bool isBDA_H)
            {
                RomIndex = 3;//data ROM
                Pack = 0x33; //00110011
                IsNeedBlank = true;
                if (OffsetAddress != null)
                {
                    // GetBytes on a uint yields four bytes, which is why the copy length equals
                    // OffsetAddress.Length only while that array has its declared size of 4.
                    byte[] temp = BitConverter.GetBytes(isBDA_H ? (uint)55 : (uint)52);
                    Array.Copy(temp, OffsetAddress, OffsetAddress.Length);
                }

                DataSizeByBits = 24;
                if (DataBuf != null)
                {
                    // The value is written into the first four payload bytes. With isBDA_H false
                    // they are all zero.
                    uint temp = (uint)(isBDA_H ? 306244 : 0);
                    byte[] temp2 = BitConverter.GetBytes(temp);
                    Array.Copy(temp2, 0, DataBuf, 0, temp2.Length);
                    // Also clears the fifth byte, so bytes 0 to 4 are always defined after the
                    // call whatever the buffer held before.
                    DataBuf[4] = 0;
                }
                RecordType = isBDA_H ? (int)6 : (int)4;
            }
        }

        /// <summary>
        /// The trailing comments give native bit-field widths; the managed fields are full-width
        /// types, and nothing here masks values to those widths.
        /// </summary>
        public struct SECURITY_LIBRARY
        {
            public bool DisableSecurityLibraryFlag; // : 1;
            public uint DisablePassword; // : 32;
            public bool EnableSecurityLibraryFlag;
            public uint EnablePassword; // : 32;
            public uint BeginSector; // : 8;
            public uint DataStartSector; // : 8;
            public uint EndSector; // : 8;
            public void Clear()
            {
                DisableSecurityLibraryFlag = false;
                EnableSecurityLibraryFlag = false;
                DisablePassword = 0;
                EnablePassword = 0;
                BeginSector = 0;
                DataStartSector = 0;
                EndSector = 0;
            }
        }

        /// <summary>
        /// emCountROM_32Bit equals the number of ROM kinds listed before it (0 to 4), so it can
        /// size per-ROM arrays.
        /// </summary>
        public enum emROM_Type_32Bit
        {
            emProgramROM_32Bit = 0,
            emDataROM_32Bit = 1,
            emBootROM_32Bit = 2,
            emMusicROM_32Bit = 3,
            emOptionROM_32Bit = 4,
            emCountROM_32Bit = 5
        };

        /// <summary>
        /// Valid ranges start at 1; -1 marks no range and 7 is kept as a reserved value.
        /// </summary>
        public enum emCalRange_32Bit
        {
            emCalNoneRange_32Bit = -1,
            emCalProgram_32Bit = 1,
            emCalOption_32Bit = 2,
            emCalData_32Bit = 3,
            emCalMusic_32Bit = 4,
            emCalAll_32Bit = 5,
            emCalAllAddMusic_32Bit = 6,
            emCalReserveRange_32Bit = 7
        };

        /// <summary>
        /// emOptionFormatCount takes the implicit next value, 5.
        /// </summary>
        public enum emOptionType
        {
            emNoneOptionFormat = 0,
            emOptionFormat0 = 1,
            emOptionFormat1 = 2,
            emOptionFormat2 = 3,
            emOptionFormat3 = 4,
            emOptionFormatCount
        };

        public enum emIC_Type
        {
            emNoType = 0,
            emM0M3 = 1,
            emM4_1 = 2,
            emM4_2 = 3,
            emM33 = 4
        };

        public enum SRAM_MEMORY_SIZE
        {
            em224KB = 0,
            em96KB = 1
        };

        /// <summary>
        /// Each memory region has five parallel fields: a buffer pointer, an allocated size, a
        /// valid size holding only the loaded file length, a start address and a Has flag. All five
        /// must be updated together.
        /// </summary>
        public struct DATA_STRUCT_32BIT
        {
            #region public value in structure

            public IntPtr ProgramBuffer;// program buffer
            public IntPtr OptionBuffer; // option buffer
            public IntPtr DataBuffer;   // data buffer
            public IntPtr MusicBuffer; //music buffer
            public IntPtr BootMemoryBuffer; //boot memory buffer

            /// <summary>
            /// The valid size counts only file content, so it can be smaller than the allocated
            /// size.
            /// </summary>
            public uint ProgramSizeByBytes; // program buffer size
            public uint ProgramAvalidSizeByBytes;  //valid program buffer size ,it's record the program file size only
            public uint OptionSizeByBytes;  // option buffer size
            public uint OptionAvalidSizeByBytes; //valid option buffer size ,it's record the option file size only
            public uint DataSizeByBytes; //data buffer size
            public uint DataAvalidSizeByBytes; //valid data buffer size ,it's record the date file size only
            public uint MusicSizeByBytes; //music buffer size
            public uint MusicAvalidSizeByBytes; //valid music buffer size ,it's record the music file size only
            public uint BootMemoryByBytes;//boot memory buffer size
            public uint BootMemoryAvalidSizeByBytes; //valid boot memory buffer size ,it's record the boot memory file size only

            public uint ProgramStartAddress;
            public uint OptionStartAddress;
            public uint DataStartAddress;
            public uint MusicStartAddress;
            public uint BootMemoryStartAddress;

            public bool HasProgram; //if with program buffer
            public bool HasOption; //if with option buffer
            public bool HasData; //if with data
            public bool HasMusic;//if with music
            public bool HasBootMemory; //if with boot memory

            #endregion//public value in structure
        }

        /// <summary>
        /// Sequential layout keeps the field order as the native side expects; CharSet.Unicode
        /// makes DriverVersion an inline 16-character UTF-16 field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MCU_Info_32Bit
        {
            public ManagerType.emDriverType DriverType;
            public IntPtr MI_Data;   //param
            public ManagerType.emFileType FileType;

            /// <summary>
            /// Embedded by value, so the whole region description is copied along with this struct
            /// rather than referenced.
            /// </summary>
            public DATA_STRUCT_32BIT DataInfo;

            public emOptionType OptionType;	//DP and security fuse
            public IntPtr OptionInfo; //option mask

            public SECURITY_LIBRARY SecurityLibrary;

            public SMART_INFO_32BIT SmartInfo;

            public ManagerType.DeviceEnumType DeviceType;
            public ManagerType.emParamType ParameterType;

            public IntPtr WI_Data; 
            public MCU_INFO_32BIT.OPTIONAL_ITEMS_32BIT OptionalItems;

            /// <summary>
            /// A ByValTStr of size 16 holds at most 15 characters plus the terminator; longer
            /// strings are truncated when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string DriverVersion;    //driver version
        }
        #endregion//define uhmcu structure
        #region FORMAT 0 para
        /// <summary>
        /// The CRC fields are stored as uint even though the comments give a 16-bit width, so only
        /// the low 16 bits carry the native value.
        /// </summary>
        public struct OPTION_FORMAT0
        {
            public uint OB_PP0; // : 8
            public uint OB_PP1; // : 8
            public uint OB_PP2; // : 8
            public uint OB_PP3; // : 8
            public bool OptionByteProtectionFlag; // : 1
            public bool FlashSecurityProtectionFlag; // : 1
            public uint CodeCRC; // : 16
            public uint DataCRC; // : 16
            public uint OptionCRC; // : 16

            public uint MusicCRC; //: 16
            public uint AllCRC;  //: 16
            public uint AllCRC_AddMusic;//:16
        }
        #endregion

        #region FORMAT1 para
        public struct OPTION_FORMAT1
        {
            public SRAM_MEMORY_SIZE SRAM_Size; // : 1
            public bool WDT_ATO_EN; // : 1
            public bool DEPSLP_RST; // : 1
            public bool STDBY_RST; // : 1
            public bool BTOPT; // : 1
            public byte EPP_0; // : 8
            public byte EPP_1; // : 8
            public byte EPP_2; // : 8
            public byte EPP_3; // : 8
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] UserData; //: 64
            public ushort CodeCRC; // : 16
            public ushort UserSysDataCRC; // :16
            public ushort AllCRC; // : 16  size=25
        }
        #endregion

        #region FORMAT2 para
        public struct OPTION_FORMAT2
        {
            public bool WDT_ATO_EN; // : 1
            public bool DEPSLP_RST; // : 1
            public bool STDBY_RST; // : 1
            public bool BOOT1; // : 1
            public bool DEPSLP_WDT; // : 1
            public bool STDBY_WDT; // : 1
            public byte EPP_0; // : 8
            public byte EPP_1; // : 8
            public byte EPP_2; // : 8
            public byte EPP_3; // : 8
            /// <summary>
            /// The user data area is 250 bytes inline; assigned arrays must have exactly that
            /// length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 250)]
            public byte[] UserData;
            public bool EnableAdvanceAccess;
            public bool EnableBootMemoryProtection;
            public ushort CodeCRC; // : 16
            public ushort UserSysDataCRC; // :16
            public ushort AllCRC; // : 16
        }
        #endregion

        #region FORMAT3 para
        public struct OPTION_FORMAT3
        {
            public ushort CodeCRC; // : 16
            public ushort AllCRC; // : 16
        }
        #endregion

        /// <summary>
        /// Per-device capability and configuration data reported alongside the main info record.
        /// </summary>
        public struct OPTIONAL_ITEMS_32BIT
        {
            public byte IC_Type;
			
            /// <summary>
            /// Both string fields are fixed-size inline buffers, MAX_LINE and 2000 characters wide.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string SupportProgrammingPackages;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2000)]
            public string ProtectionOrSectorConfig;

            public ushort MinPageSize;
            public ushort LockBitSize;
            public ushort FuncMap;

            
            public bool HasSecurityLibrary;
            public bool HasAdvanceAccess;
            public bool HasLockAction;
            public bool HasMusicFunction;

            public bool SupportReadIC_CRC;
            public ushort ReadIC_CRC;
            
            /// <summary>
            /// Three uints are held inline, so an assigned array must have exactly three elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public uint[] CurrentSerialNum;

            public uint SupportWritersType;
            public bool SupportBootAP_MODE;

            //SubParamType
            //0：不附带参数
            //1：附带读PUF参数
            public int SubParamType;
            public IntPtr Param;
        }

        /// <summary>
        /// Six fixed-width setting strings, each MAX_LINE characters inline, followed by inline
        /// arrays of special-data records.
        /// </summary>
        public struct SMART_INFO_32BIT
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string EraseSetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string BlankSetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string ProgramSetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string VerifySetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string LockSetting;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_LINE)]
            public string SmartOtherSetting;

            /// <summary>
            /// Two SPECIAL_DATA_32BIT records inline; each element carries its own inline arrays,
            /// which must also be allocated before initBDA or Clear can fill them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
            public SPECIAL_DATA_32BIT[] BDA_Seting;

            /// <summary>
            /// Three further special-data records inline, with the same allocation requirement for
            /// each element.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
            public SPECIAL_DATA_32BIT[] SpecialSetting;

            public bool CheckID;
            public uint AuthorizationCount;
        }

        /// <summary>
        /// Must stay a compile-time constant because it is used as SizeConst; changing it changes
        /// the native layout of every struct that uses it.
        /// </summary>
        public const int MAX_LINE = 1000;
    }
}

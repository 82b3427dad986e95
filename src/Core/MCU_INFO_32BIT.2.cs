using System;
using System.Text;
using System.Runtime.InteropServices;
using Caliburn.Micro;
using HOPE5000.Core;
using Microsoft.Win32;
using System.Windows;
using HOPE5000.Core.CommandType;
using RW_Command;
using HOPE5000.Core.Common;
using HOPE5000.Core.Interface;
using HOPE5000.Language;
using HOPE5000.Core.Settings;
using System.Windows.Media.Animation;



namespace HOPE5000.Core
{
    /// <summary>
    /// MCU相关的32Bit数据结构
    /// </summary>
    public class MCU_INFO_32BIT
    {
        /// <summary>
        /// ICP最大运行线程数
        /// </summary>
        public const int MAX_LINE = 1000;

        /// <summary>
        /// Flash自我保护结构体
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_LIBRARY
        {
            /// <summary>
            /// 关闭自我保护操作
            /// </summary>
            public bool DisableSecurityLibraryFlag;
            /// <summary>
            /// 关闭自我保护的密码
            /// </summary>
            public uint DisablePassword;


            /// <summary>
            /// 使能自我保护操作
            /// </summary>
            public bool EnableSecurityLibraryFlag;
            /// <summary>
            /// 使能自我保护的密码
            /// </summary>
            public uint EnablePassword;


            /// <summary>
            /// 第一个区域的起始块
            /// </summary>
            public uint BeginSector;
            /// <summary>
            /// 第一个区域的起始数据地址
            /// </summary>
            public uint DataStartSector;
            /// <summary>
            /// 第一个区域的结束块
            /// </summary>
            public uint EndSector;

            /// <summary>
            /// 清除自我保护结构体中数据
            /// </summary>
            public void Clear()
            {
                // Resets every field to its zero value, so the result equals a default
                // SECURITY_LIBRARY; with both flags false, neither protection step is requested.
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
        /// One special-data record handed to the native driver inside SMART_INFO_32BIT. Field order
        /// and types fix the unmanaged layout, so don't reorder, add or retype fields unless the
        /// native side changes to match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SPECIAL_DATA_32BIT
        {
            /// <summary>
            /// <see cref="ManagerType.emHT8ParameterRecordType"/>
            /// </summary>
            public int RecordType;

            public int RomIndex;

            /// <summary>
            /// Must be allocated with exactly 4 elements to match the fixed slot declared in the
            /// layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] OffsetAddress;

            public byte DataSizeByBits;

            public byte Pack;

            /// <summary>
            /// A bool field marshals as a 4-byte Win32 BOOL by default, not as 1 byte.
            /// </summary>
            public bool IsNeedBlank;

            /// <summary>
            /// Fixed inline buffer of 16899 bytes, copied in full on every marshal whatever the
            /// data length. Allocate it with exactly this length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16899)]
            public byte[] DataBuf;

            /// <summary>
            /// Zeroes the arrays in place and keeps their lengths, so a cleared record can still be
            /// marshaled. Null arrays are skipped, so clearing a default record allocates nothing.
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
            /// Fills the record for one of the two BDA slots. Both variants share RomIndex, Pack,
            /// IsNeedBlank and DataSizeByBits. isBDA_H changes only the offset, the first data word
            /// and RecordType. Arrays that are still null are skipped without error, so allocate
            /// them first.
            /// </summary>
            public void initBDA(bool isBDA_H)
            {
                RomIndex = 3;
                Pack = 51;
                IsNeedBlank = true;

                if (OffsetAddress != null)
                {
                    // GetBytes gives 4 bytes in machine order, which is little-endian on x86 and
                    // x64. For example, 55 becomes 37 00 00 00 and 52 becomes 34 00 00 00. The
                    // copy takes OffsetAddress.Length bytes from those 4, so the array must not be
                    // longer than 4.
                    byte[] s = BitConverter.GetBytes(isBDA_H ? 55u : 52u);
                    Array.Copy(s, OffsetAddress, OffsetAddress.Length);
                }

                DataSizeByBits = 24;
                if (DataBuf != null)
                {
                    // Example: 306244 is 0x0004AC44 and is stored as 44 AC 04 00. When isBDA_H is
                    // false, the four bytes are zero.
                    byte[] s = BitConverter.GetBytes(isBDA_H ? 306244u : (0u));
                    int nLen = s.Length;
                    Array.Copy(s, 0, DataBuf, 0, nLen);
                    // Zeroes the byte after the word, at index 4, so DataBuf needs at least 5
                    // bytes. Bytes from index 5 onward keep their old contents, so call Clear
                    // first if the whole buffer must be blank.
                    DataBuf[nLen] = 0;
                }
                RecordType = isBDA_H ? 6 : 4;  // 只有MCU连续烧录打开时需要置正确的值。
            }
        }

        /// <summary>
        /// 数据结构的结构体，能够描述32bit数据结构所需的各种信息。
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DATA_STRUCT_32BIT
        {
            /// <summary>
            /// 指向烧录数据的指针
            /// </summary>
            public IntPtr ProgramBuffer;
            /// <summary>
            /// 指向选择位数据的指针
            /// </summary>
            public IntPtr OptionBuffer;
            /// <summary>
            /// 指向EEPROM数据的指针
            /// </summary>
            public IntPtr DataBuffer;
            /// <summary>
            /// 指向音乐数据的指针
            /// </summary>
            public IntPtr MusicBuffer;
            /// <summary>
            /// 指向启动区Flash数据的指针
            /// </summary>
            public IntPtr BootMemoryBuffer;

            /// <summary>
            /// 烧录数据buffer的大小
            /// </summary>
            public uint ProgramSizeByBytes;
            /// <summary>
            /// 烧录数据buffer的有效数据大小
            /// </summary>
            public uint ProgramAvalidSizeByBytes;

            /// <summary>
            /// 选择位数据buffer的大小
            /// </summary>
            public uint OptionSizeByBytes;
            /// <summary>
            /// 选择位数据buffer的有效大小
            /// </summary>
            public uint OptionAvalidSizeByBytes;


            /// <summary>
            /// EEPROM数据buffer的大小
            /// </summary>
            public uint DataSizeByBytes;
            /// <summary>
            /// EEPROM数据buffer的有效大小
            /// </summary>
            public uint DataAvalidSizeByBytes;


            /// <summary>
            /// 音乐数据buffer的大小
            /// </summary>
            public uint MusicSizeByBytes;
            /// <summary>
            /// 音乐数据buffer中有效数据大小
            /// </summary>
            public uint MusicAvalidSizeByBytes;


            /// <summary>
            /// Flash Boot区域数据buffer的大小
            /// </summary>
            public uint BootMemoryByBytes;
            /// <summary>
            /// 启动区Flash中有效数据大小
            /// </summary>
            public uint BootMemoryAvalidSizeByBytes;


            /// <summary>
            /// 烧录数据buffer对应的起始地址
            /// </summary>
            public uint ProgramStartAddress;
            /// <summary>
            /// 选择位数据buffer对应的起始地址
            /// </summary>
            public uint OptionStartAddress;
            /// <summary>
            /// EEPROM数据buffer对应的起始地址
            /// </summary>
            public uint DataStartAddress;
            /// <summary>
            /// 音乐数据buffer对应的起始地址
            /// </summary>
            public uint MusicStartAddress;
            /// <summary>
            /// 启动区Flash数据buffer对应的起始地址
            /// </summary>
            public uint BootMemoryStartAddress;


            /// <summary>
            /// 是否有烧录区数据
            /// </summary>
            public bool HasProgram;
            /// <summary>
            /// 是否有选择位区数据
            /// </summary>
            public bool HasOption;
            /// <summary>
            /// 是否有EEPROM区数据
            /// </summary>
            public bool HasData;
            /// <summary>
            /// 是否有音乐区数据
            /// </summary>
            public bool HasMusic;
            /// <summary>
            /// 是否有启动区数据
            /// </summary>
            public bool HasBootMemory;
        }
        /// <summary>
        /// Top-level block passed to the native driver. CharSet.Unicode here governs only this
        /// struct's own strings. Nested structs use their own CharSet, which is Ansi when none is
        /// set. IntPtr fields are 4 bytes in a 32-bit process and 8 in a 64-bit one, so the native
        /// side must match the process bitness.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MCU_Info_32Bit
        {
            /// <summary>
            /// 烧录工具类型， 烧录器， 驱动核心， 还是SI3800 <see cref="ManagerType.emDriverType"/>
            /// </summary>
            public ManagerType.emDriverType DriverType;

            /// <summary>
            /// 数据结构指针
            /// </summary>
            public IntPtr MI_Data;

            /// <summary>
            /// 文件格式 <see cref="ManagerType.emFileType"/>
            /// </summary>
            public ManagerType.emFileType FileType;

            /// <summary>
            /// 数据信息结构体
            /// </summary>
            public DATA_STRUCT_32BIT DataInfo;

            /// <summary>
            /// Option类型 <see cref="MCU_INFO_32BIT.emOptionType"/>
            /// </summary>
            public emOptionType OptionType;


            /// <summary>
            /// Option数据结构
            /// </summary>
            public IntPtr OptionInfo;


            /// <summary>
            /// 是否需要设置自我保护
            /// </summary>
            public bool EnableSecurityLibrary;


            /// <summary>
            /// 自我保护的密码及地址设置信息
            /// </summary>
            public SECURITY_LIBRARY SecurityLibrary;

            /// <summary>
            /// Smart info <see cref="SMART_INFO_32BIT"/>
            /// </summary>
            public SMART_INFO_32BIT SmartInfo;

            /// <summary>
            /// 烧录器类型 <see cref="ManagerType.DeviceEnumType"/>
            /// </summary>
            public ManagerType.DeviceEnumType DeviceType;

            /// <summary>
            /// 参数类型
            /// </summary>
            public ManagerType.emParamType ParameterType;

            /// <summary>
            /// 参数
            /// </summary>
            public IntPtr WI_Data;

            /// <summary>
            /// HT8可选功能项
            /// </summary>
            public OPTIONAL_ITEMS_32BIT OptionalItems;

            /// <summary>
            /// Marshaled as 16 UTF-16 characters including the terminator, so at most 15 characters
            /// arrive and longer text is cut.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string DriverVersion;


        }


        /// <summary>
        /// SRAM空间类型
        /// </summary>
        public enum SRAM_MEMORY_SIZE
        {
            /// <summary>
            /// 224KB
            /// </summary>
            em224KB = 0,   
            /// <summary>
            /// 96KB
            /// </summary>
            em96KB = 1,
        }


        /// <summary>
        /// Option-byte layout for emOptionFormat0. Its CRC fields are 32-bit, unlike those in
        /// formats 1 to 3.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OPTION_FORMAT0
        {

            /// <summary>
            /// Four words kept in this order; they sit first in the native layout.
            /// </summary>
            public uint OB_PP0;
            public uint OB_PP1;
            public uint OB_PP2;
            public uint OB_PP3;


            /// <summary>
            /// Option Byte 保护位
            /// </summary>
            public bool OptionByteProtectionFlag;

            /// <summary>
            /// Flash安全保护
            /// </summary>
            public bool FlashSecurityProtectionFlag;

            /// <summary>
            /// Program区域的CRC
            /// </summary>
            public uint CodeCRC;

            /// <summary>
            /// Data区域的CRC，如果没有Data区域，CRC就是0
            /// </summary>
            public uint DataCRC;

            /// <summary>
            /// OptionByte + Data的CRC，如果没有Data区域，OptionCRC就是Option的CRC
            /// </summary>
            public uint OptionCRC;

            /// <summary>
            /// Music区域的CRC
            /// </summary>
            public uint MusicCRC;

            /// <summary>
            /// Program + Option + Data + Music的CRC, 并非是OptionCRC和DataCRC，MusicCRC的简单之和
            /// </summary>
            public uint AllCRC;
        }


        /// <summary>
        /// Option layout for emOptionFormat1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OPTION_FORMAT1
        {
            /// <summary>
            /// An enum field marshals as a 4-byte int, so em224KB is sent as 0 and em96KB as 1.
            /// Keep the explicit values.
            /// </summary>
            public SRAM_MEMORY_SIZE SRAM_Size;
            public bool WDT_ATO_EN;
            public bool DEPSLP_RST;
            public bool STDBY_RST;
            public bool BTOPT;

            public byte EPP_0;
            public byte EPP_1;
            public byte EPP_2;
            public byte EPP_3;
            /// <summary>
            /// Must be allocated with exactly 8 bytes before marshaling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] UserData;
            /// <summary>
            /// These CRCs are 16-bit, half the width of those in OPTION_FORMAT0.
            /// </summary>
            public ushort CodeCRC;
            public ushort UserSysDataCRC;
            public ushort AllCRC;
        }

        /// <summary>
        /// Option layout for emOptionFormat2. Compared with format 1, it has no SRAM_Size, has
        /// BOOT1 in place of BTOPT, and adds DEPSLP_WDT, STDBY_WDT, EnableAdvanceAccess and a
        /// 250-byte user area.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OPTION_FORMAT2
        {
            public bool WDT_ATO_EN;
            public bool DEPSLP_RST;
            public bool STDBY_RST;
            public bool BOOT1;
            public bool DEPSLP_WDT;
            public bool STDBY_WDT;

            public byte EPP_0;
            public byte EPP_1;
            public byte EPP_2;
            public byte EPP_3;
            /// <summary>
            /// Must be allocated with exactly 250 bytes before marshaling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 250)]
            public byte[] UserData;
            public bool EnableAdvanceAccess;
            public ushort CodeCRC;
            public ushort UserSysDataCRC;
            public ushort AllCRC;
        }

        /// <summary>
        /// Option layout for emOptionFormat3, holding only the two 16-bit checksums.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OPTION_FORMAT3
        {
            public ushort CodeCRC;
            public ushort AllCRC;
        }

        /// <summary>
        /// 选择位的类型
        /// </summary>
        public enum emOptionType
        {
            /// <summary>
            /// 没有选择位格式
            /// </summary>
            emNoneOptionFormat,
            /// <summary>
            /// 选项0数据格式
            /// </summary>
            emOptionFormat0,
            /// <summary>
            /// 选项1数据格式
            /// </summary>
            emOptionFormat1,
            /// <summary>
            /// 选项2数据格式
            /// </summary>
            emOptionFormat2,
            /// <summary>
            /// 选项3数据格式
            /// </summary>
            emOptionFormat3,

            /// <summary>
            /// This is the number of entries, 5, not a format. Add new formats before it so it
            /// stays last.
            /// </summary>
            emOptionFormatCount,
        }

        /// <summary>
        /// 支持的ROM数据类型
        /// </summary>
        public enum emROM_Type_32Bit
        {
            /// <summary>
            /// 代码
            /// </summary>
            emProgramROM_32Bit = 0,
            /// <summary>
            /// 数据区域
            /// </summary>
            emDataROM_32Bit = 1,
            /// <summary>
            /// BOOT分区
            /// </summary>
            emBootROM_32Bit = 2,
            /// <summary>
            /// 音乐区域
            /// </summary>
            emMusicROM_32Bit = 3,
            /// <summary>
            /// 选择位区域
            /// </summary>
            emOptionROM_32Bit = 4,
            /// <summary>
            /// ROM的总量
            /// </summary>
            emCountROM_32Bit = 5,
        }

        /// <summary>
        /// Chip core family. The values are explicit, so keep existing ones fixed when adding more.
        /// </summary>
        public enum emIC_Type
        {
            /// <summary>
            /// Zero, so a default or unset value reads as no type.
            /// </summary>
            emNoType = 0,
            /// <summary>
            /// M0, M3
            /// </summary>
            emM0M3 = 1,
            /// <summary>
            /// M4_1
            /// </summary>
            emM4_1 = 2,
            /// <summary>
            /// M4_2
            /// </summary>
            emM4_2 = 3,
            /// <summary>
            /// M33
            /// </summary>
            emM33 = 4,
        }

        /// <summary>
        /// 计算CRC的范围
        /// </summary>
        public enum emCalRange_32Bit
        {
            /// <summary>
            /// 无
            /// </summary>
            emCalNoneRange_32Bit = -1,
            /// <summary>
            /// Program区域
            /// </summary>
            emCalProgram_32Bit = 1,
            /// <summary>
            /// Option区域
            /// </summary>
            emCalOption_32Bit = 2,
            /// <summary>
            /// 数据区域
            /// </summary>
            emCalData_32Bit = 3,
            /// <summary>
            /// 音乐区域
            /// </summary>
            emCalMusic_32Bit = 4,
            /// <summary>
            /// 所有区域
            /// </summary>
            emCalAll_32Bit = 5,
            /// <summary>
            /// Value 6, one past emCalAll_32Bit. Values start at 1 and emCalNoneRange_32Bit is -1,
            /// so 0 is not a member.
            /// </summary>
            emCalReserveRange_32Bit = 6,
        }

        /// <summary>
        /// Chip capabilities exchanged with the native driver. With no CharSet set, the strings are
        /// marshaled as Ansi. Each ByValTStr therefore holds SizeConst - 1 characters plus a
        /// terminator: 999 here and 1999 for the protection string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OPTIONAL_ITEMS_32BIT
        {
            /// <summary>
            /// IC类型 M0, M4, M3
            /// </summary>
            public byte IC_Type;

            /// <summary>
            /// 烧录封装支持的ProgrammerID， 每8个一组
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string SupportProgrammingPackages;

            /// <summary>
            /// PageProtectionOption或者 SectorConfig格式
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2000)]
            public string ProtectionOrSectorConfig;

            /// <summary>
            /// 编辑框中读出的最小字节大小
            /// </summary>
            public ushort MinPageSize;

            /// <summary>
            /// 编程一次加密位置大小
            /// </summary>
            public ushort LockBitSize;


            /// <summary>
            /// 是否支持自我保护
            /// </summary>
            public bool HasSecurityLibrary;

            /// <summary>
            /// 是否支持高级访问控制
            /// </summary>
            public bool HasAdvanceAccess;

            /// <summary>
            /// 是否有锁定位
            /// </summary>
            public bool HasLockAction;

            /// <summary>
            /// 是否支持读取IC的CRC
            /// </summary>
            public bool SupportReadIC_CRC;

            /// <summary>
            /// 读IC的CRC, M4专用
            /// </summary>
            public ushort ReadIC_CRC;

            /// <summary>
            /// 当前控制器芯片的序列号
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public uint[] CurrentSerialNum;

            /// <summary>
            /// 支持写入器类型 bit0: WINGDN2(过时), bit1 AKIN2(过时), bit2 AKIN1, bit3 CID, bit4 AICE
            /// </summary>
            public uint SupportWritersType;

            /// <summary>
            /// 是否支持BOOT_AP_MODE
            /// </summary>
            public bool SupportBootAP_MODE;

            /// <summary>
            /// 当前型号参数类型记录
            /// </summary>
            public int SubParamType;


            /// <summary>
            /// 参数结构
            /// </summary>
            public IntPtr Param;


        }



        /// <summary>
        /// Smart写入器的信息结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SMART_INFO_32BIT
        {
            /// <summary>
            /// 擦除设置 
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string EraseSetting;
            /// <summary>
            /// 空白检查 Hex String
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string BlankSetting;
            /// <summary>
            /// 烧录设置
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string ProgramSetting;
            /// <summary>
            /// 校验设置
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string VerifySetting;

            /// <summary>
            /// 加密设置， 目前不支持
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string LockSetting;
            /// <summary>
            /// 其余设置  Byte Count Program模式
            /// </summary>             
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
            public string SmartOtherSetting;

            /// <summary>
            /// BDA_Seting
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType=UnmanagedType.Struct)]
            public SPECIAL_DATA_32BIT[] BDA_Seting;


            /// <summary>
            /// Three more special-data records after the two BDA ones. At 16899 bytes each, the
            /// five records carry 84,495 bytes of DataBuf alone every time SMART_INFO_32BIT is
            /// marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
            public SPECIAL_DATA_32BIT[] SpecialSetting;

            public uint AuthorizationCount;

            public bool EnableSecurityLibrary;
        }

    }
}

using System;
using System.Runtime.InteropServices;
namespace HOPE5000.Core
{
    /// <summary>
    /// 類別 <c>ManagerType</c> 儲存曾經生成面板上顯示的系統參數。
    /// 為<em>IC_Manage_Driver.DLL</em>所使用。
    /// </summary>
    public static class ManagerType
    {
        public const int MAX_MCUNAME_LEN = 16;
        public const string IC_MANAGER_VERSION = "1.0.1";

        /// <summary>
        /// Account name for read/write file key 
        /// </summary>
        public const string ACCOUNT_NAME = "ALRORIX_HOPE_20250904";
        public const int MAX_LINE = 1000;
        /// <summary>
        /// 運算式的最大長度為 64
        /// </summary>
        public const int EXPRESSION_MAX = 64;

        /// <summary>最大Preload No. 200</summary>
        public const int PRELOAD_FILE_LENS = 200;

        /// <summary>
        /// EMIT file type
        /// </summary>
        public enum emFileType
        {

            /// <summary>
            /// none type file
            /// </summary>
            emNoneFileType = 0x00,

            /// <summary>
            /// OTP:0-9,A-F BCD file type
            /// </summary>
            emOTP_FileType = 0x01,

            /// <summary>
            /// MTP:0-9,A-F Byte file type
            /// </summary>
            emMTP_FileType = 0x02,

            /// <summary>
            /// PND: file type
            /// </summary>
            emPND_FileType = 0x04,

            /// <summary>
            /// HEX8:0-9,A-F 16Bit file type
            /// </summary>
            emHEX8_FileType = 0x08,

            /// <summary>
            /// H32:0-9,A-F File Type
            /// </summary>
            emH32_FileType = 0x10,

            /// <summary>
            /// BIN:Code File Type (Data in Register)
            /// </summary>
            emBIN_FileType = 0x20,

            /// <summary>
            /// HEX32:0-9,A-F 32bit address file(Old HT32 FileType)
            /// </summary>
            emHEX32_FileType = 0x40,

            /// <summary>
            /// 500PMS = 0x80
            /// </summary>
            emRFP_FileType = 0x80,

            /// <summary>
            /// This value continues the power-of-two sequence but does not fit in a byte, so this
            /// enum's underlying type cannot be narrowed to byte.
            /// </summary>
            emPIRP_FileType = 0x100,

        }

        /// <summary>
        /// 燒錄器驅動程式類別列舉
        /// </summary>
        public enum emDriverType
        {
            /// <summary>
            /// -1 lies outside the driver range, so it never collides with a valid index.
            /// </summary>
            emDriverNone = -1,       //尚未定義
            emDriver8Bit = 0,        //8位元燒錄器驅動程式
            emDriver32Bit = 1,       //32位元燒錄器驅動程式
            /// <summary>
            /// This value equals the number of real drivers counted from 0, so it must stay last
            /// and be raised when a driver is added.
            /// </summary>
            emDrvCnt = 2,            //本列舉數值
        }

        /// <summary>
        /// Field order, types and SizeConst values define the native layout, so reordering,
        /// inserting or resizing a field misaligns every later field. With no StructLayout
        /// attribute the struct is sequential and Ansi, so each ByValTStr string takes 1000 bytes,
        /// and longer text is cut to fit with a terminating null.
        /// </summary>
        public struct WriterInformationStruct
        {
            //檢查碼 ByValArray 關係到所以建議使用 ByValTStr 宣告字串陣列。           
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ((int)1000))]
            public string DeviceName;

            //檢查碼 ByValArray 關係到所以建議使用 ByValTStr 宣告字串陣列。           
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ((int)1000))]
            public string DevicePath;

            //檢查碼 ByValArray 關係到所以建議使用 ByValTStr 宣告字串陣列。           
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ((int)1000))]
            public string SerialNumber;

            /// <summary>
            /// Enum fields marshal as 4-byte ints, whatever value they hold.
            /// </summary>
            public DeviceEnumType DeviceType;

            public DeviceEnumSubType DeviceSubType;

            /// <summary>
            /// IntPtr is 4 bytes in a 32-bit process and 8 bytes in a 64-bit one, so the offset of
            /// every later field depends on the process bitness.
            /// </summary>
            public IntPtr DeviceHandle;

            public IntPtr DeviceHandleEx;

            public ushort DevicePID;

            public ushort DeviceVID;

            //檢查碼 ByValArray 關係到所以建議使用 ByValTStr 宣告字串陣列。           
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ((int)1000))]
            public string FirmwareName;

            public ushort FirmwareMajorVersion;

            public ushort FirmwareMinorVersion;

            /// <summary>
            /// Stored inline as exactly 20 bytes, not as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)20)]
            public byte[] DeviceID;

            //檢查碼 ByValArray 關係到所以建議使用 ByValTStr 宣告字串陣列。           
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ((int)1000))]
            public string Reserved;
        }

        /// <summary>
        /// Values after emNoneParam are implicit and sequential, so inserting a member shifts every
        /// later value. New members belong at the end.
        /// </summary>
        public enum emParamType
        {


            /// <summary>none</summary>
            emNoneParam = 0x00,

            /// <summary>E-LINK type</summary>
            emElinkParam,

            /// <summary>
            /// ePro TYPE
            /// </summary>
            emeWriterProParam,


            /// <summary>
            /// e-Writer Pro2
            /// </summary>
            emeWriterPro2Param,

            emBX_ProParam,

            emGangWriter8Param,

            emGangWriter00Param,

            emeWriter32Param,              //F1
            emeWriterPro_RFParam,          //P1
            emElinkPro2Param,              //E2
            emPirParam,                    //I1

            emeWriterPro2_32Param,
            emGangWriter00_32Param,
            emeWriterPro2_RFParam,
        }


        /// <summary>
        /// InfoType tells the reader how to interpret the memory that MCU_Info points to.
        /// </summary>
        public struct MCU_INFO
        {
            public emMCU_InfoType InfoType;

            /// <summary>
            /// 實際的MCU參數
            /// </summary>
            public IntPtr MCU_Info;

            public IntPtr Reserved;
        }

        public enum emMCU_InfoType
        {
            MCU_INFO_NONE = 0,

            MCU_INFO_8BIT_TYPE = 1,

            MCU_INFO_32BIT_TYPE = 2,


            MCU_RF_TYPE = 3,
        }

        #region WM_USER

        /// <summary>
        /// 0x400 is the Windows WM_USER base for private window messages. The codes below are fixed
        /// offsets from it that sender and receiver must share. Each LOWORD or HIWORD half of
        /// wParam holds 0 to 65535.
        /// </summary>
        public const int WM_USER = 0x400;
        /// <summary>
        /// WM_UPDATE_PROGRESS_RANGE: 設定進度範圍
        /// LOWORD(wParam):預設進度範圍起點，如果是0則進度條為中心。
        /// HIWORD(wParam):預設進度範圍終點，如果是0則進度條為中心。
        /// </summary>
        public const int WM_UPDATE_PROGRESS_RANGE = WM_USER + 800;//1824

        /// <summary>
        /// WM_UPDATE_PROGRESS_POS: 更新目前進度
        /// LOWORD(wParam):預設目前進度位置。
        /// HIWORD(wParam):主控端指定進度類別。
        /// lParam:Message String Pointer IntPtr(int) Only Debug
        /// </summary>
        public const int WM_UPDATE_PROGRESS_POS = WM_USER + 801;//1825;

        /// <summary>
        /// WM_UPDATE_MESSAGE: 更新目前訊息
        /// LOWORD(wParam):主控端指定訊息等級。
        /// HIWORD(wParam):主控端指定訊息種類。
        /// lParam:Message String Pointer IntPtr(int)。
        /// </summary>
        public const int WM_UPDATE_MESSAGE = WM_USER + 802;//1826;

        /// <summary>
        /// WM_WRITER_CHANGED: Writer 變更通知
        /// </summary>
        public const int WM_WRITER_CHANGED = WM_USER + 803;//1827
        #endregion

        /// <summary>
        /// 燒錄器類別列舉，值為2的次方，否則帶來程式錯誤
        /// </summary>
        public enum DeviceEnumType
        {
            /// <summary>em_NoWriter=0</summary>
            em_NoWriter = 0,

            /// <summary>em_eWriterPro=1</summary>
            em_eWriterPro = 1,

            /// <summary>em_eLink_HP5=2 (normalWriter type)</summary>
            em_eLink_HP5 = 2,

            /// <summary>em_GangWriter8_8=4</summary>
            em_GangWriter8_8 = 4,

            /// <summary>em_eWriterPro_RF=8</summary>
            em_eWriterPro_RF = 8,

            /// <summary>em_eLink_Others=16</summary>
            em_eLink_Others = 16,

            /// <summary>em_eWriter32=32, 這是備用項目</summary>
            em_eWriter32 = 32,

            /// <summary>TYPE_ePro_32=64</summary>
            em_eWriterPro2_32 = 64,

            /// <summary>
            /// Every member except em_AllWriter must be a distinct power of two so that members can
            /// be OR-ed into masks such as HOPE5000_Writer. The highest used bit is 131072, so a
            /// new type takes 262144.
            /// </summary>
            em_eLink_Voice = 128,

            em_BX_Writer = 256,

            /// <summary>TYPE_ePro_8=512</summary>
            em_eWriterPro2_8 = 512,

            /// <summary>em_BSeBridge_Others=1024</summary>
            em_BSeBridge_Others = 1024,

            /// <summary>em_GangWriter00_8</summary>
            em_GangWriter00_8 = 2048,

            /// <summary>em_eLink_Pro2</summary>
            em_eLinkPro2 = 4096,

            em_eLinkPro2_Others = 8192,

            /// <summary>em_GangWriter00_32</summary>
            em_GangWriter00_32 = 16384,

            em_PIR_Writer = 32768,

            /// <summary>em_GangWriter00_Others</summary>
            em_GangWriter00_Others = 65536,

            ///<summary>em_eWriterPro2_RF=131072</summary>
            em_eWriterPro2_RF = 131072,

            /// <summary>em_AllWriter=-1</summary>
            em_AllWriter = -1,



        };

        /// <summary>
        /// 燒錄器類別列舉的子類別
        /// </summary>
        public enum DeviceEnumSubType
        {
            /// <summary>em_StandardFW=0</summary>
            em_StandardFW = 0x00,

            /// <summary>em_Bootloader=1</summary>
            em_Bootloader = 0x01,

            /// <summary>em_eWriterPro_32Bit=2</summary>
            em_eWriterPro_32Bit = 0x02,

            /// <summary>em_eWriterPro32_SIP=3</summary>
            em_eWriterPro32_SIP = 0x03,

            /// <summary>em_eLink8_Lite=4</summary>
            em_eLink8_Lite = 0x04,

            /// <summary>em_eLinkOthers=16</summary>
            em_eLinkOthers = 0x10,

            /// <summary>em_BSeBridgeOthers=48</summary>
            em_BSeBridgeOthers = 0x30,

            /// <summary>em_eLinkPro2Others=64</summary>
            em_eLinkPro2Others = 0x40,

            /// <summary>em_GangWriter00Others=96</summary>
            em_GangWriter00Others = 0x60,


        };

        /// <summary>
        /// 資料格式
        /// </summary>
        public enum Pack_Type
        {
            Binary_Byte = 0x33,

            Binary_Word = 0x3C,

            BCD_Byte = 0xC3,

            BCD_Word = 0xCC,
        }


        public enum Record_Type
        {
            SP_DISABLE = 0,

            SP_PRELOAD = 1,

            /// <summary>
            /// 3 is not used. The sequence record types start at 4.
            /// </summary>
            SP_EXPRESSION = 2,

            /// <summary>seq record type N+1</summary>
            SP_N_PLUS_1 = 4,
            /// <summary>seq record type N-1</summary>
            SP_N_MINUS_1 = 5,
            /// <summary>seq record type N+X</summary>
            SP_N_PLUS_X = 6,
            /// <summary>seq record type N-X</summary>
            SP_N_MINUS_X = 7
        }

        /// <summary>
        /// These start at 0, while ROM_Index starts at 1, so emProgramROM (0) and
        /// emProgramROM_Index (1) cannot be converted into each other by a cast.
        /// </summary>
        public enum RomDataType
        {
            emProgramROM = 0x00,
            emDataROM = 0x01,
            emVoiceROM = 0x02,
            emOptionROM = 0x03,
            emCountROM = 0x04,
            emMusicROM = 0x05,

            /// <summary>
            /// Boot-DRAM
            /// </summary>
            emBootMemoryROM = 0x06
        }


        /// <summary>
        /// The Index of Program EE data OTP ROM
        /// </summary>
        public enum ROM_Index
        {
            emProgramROM_Index = 0x01,

            emEEDataRom_Index = 0x02,


            efuse = 0x03,
        }



        /// <summary>
        /// Uses exact equality, so a combined mask returns false even when it contains one of these
        /// bits. em_AllWriter (-1) also returns false.
        /// </summary>
        public static bool CanUseCounter(ManagerType.DeviceEnumType t)
        {
            bool result;
            result = (
                t == ManagerType.DeviceEnumType.em_eWriterPro2_8 ||
                t == ManagerType.DeviceEnumType.em_eWriterPro2_32 ||
                t == ManagerType.DeviceEnumType.em_eLinkPro2 ||
                t == ManagerType.DeviceEnumType.em_eLinkPro2_Others
                ) ? true : false;
            return result;
        }

        /// <summary>
        /// Bitwise unions are meaningful only because each emFileType member is a single bit. Test
        /// membership with (mask &amp; type) != 0.
        /// </summary>
        public const emFileType HOPE3200_FILE = (emFileType.emH32_FileType | emFileType.emBIN_FileType | emFileType.emHEX32_FileType);
        public const emFileType HOPE3000_FILE = (emFileType.emOTP_FileType | emFileType.emMTP_FileType);
        public const emFileType HOPE5000_FILE = (emFileType.emOTP_FileType | emFileType.emMTP_FileType);
        /// <summary>
        /// This mask leaves out em_eLink_HP5, em_GangWriter8_8, em_eLink_Others, em_eLink_Voice,
        /// em_BX_Writer, em_BSeBridge_Others and em_PIR_Writer. em_AllWriter (-1) shares bits with
        /// any mask.
        /// </summary>
        public const DeviceEnumType HOPE5000_Writer = (DeviceEnumType.em_eWriterPro | DeviceEnumType.em_eWriterPro_RF | DeviceEnumType.em_eWriter32 | DeviceEnumType.em_eWriterPro2_32 | DeviceEnumType.em_eWriterPro2_8 | DeviceEnumType.em_GangWriter00_8 | DeviceEnumType.em_eLinkPro2 | DeviceEnumType.em_eLinkPro2_Others | DeviceEnumType.em_GangWriter00_32 | DeviceEnumType.em_GangWriter00_Others | DeviceEnumType.em_eWriterPro2_RF);


    }
}

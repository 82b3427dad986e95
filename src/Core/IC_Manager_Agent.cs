/*
 * Wraps the native IC manager library for the rest of the program: files are opened, queried,
 * changed and saved through handles of type ManagerType.MCU_INFO that the library fills in. Reads
 * and writes of the library's blocks (MCU info, writer parameters, HT32 option formats) go through
 * ReadStruct and WriteStruct, which marshal a managed struct through a scratch unmanaged buffer
 * handed to an IMD_ call; the struct type is chosen at run time from the handle's InfoType, the
 * info's ParameterType or its OptionType. A typical edit opens a file with OpenFile, reads the
 * info with GetMcuInfo, changes ROM data, writer parameters or the info itself, pushes it back
 * with UpdateMcuInfo, then calls SaveFile and ReleaseData. The other helpers turn the library's
 * text fields (package lists, voltages, partial-lock and protection ranges) into lists and
 * numbers. The mutable state shared here is McuInfoNBit, the file the menu commands act on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using UICoreFramework.Util;

namespace HOPE5000.Core
{
    /// <summary>
    /// IC Manager介面: opens, keeps and saves the files of one IC each through the native IC manager.
    /// An opened file is a ManagerType.MCU_INFO whose MCU_Info points at the library's
    /// MCU_INFO_8BIT.MCU_Info_8Bit or MCU_INFO_32BIT.MCU_Info_32Bit block.
    /// </summary>
    public class IC_Manager_Agent : Singleton<IC_Manager_Agent>
    {
        /// <summary>
        /// 初始化IC Manager
        /// </summary>
        /// <param name="pMessageHwnd">WndProc件的handle</param>
        /// <param name="strAccountName">帳號名稱</param>
        /// <param name="nAccountPassword">密碼數值</param>
        /// <returns>傳回的值如下: (OK : 0, Failure : error code) </returns>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_InitialICManager(IntPtr pMessageHwnd, string strAccountName, uint nAccountPassword);

        /// <summary>
        /// 取得IC Manager最後的錯誤碼 (OK : 0)
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_GetLastError();

        /// <summary>
        /// 帳號是否可用內部功能
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static bool IMD_CanUseInternalFunction();

        /// <summary>
        /// 取得一個Driver (emDriverNone: 全部) 的IC名稱, 以','分隔
        /// </summary>
        /// <returns>傳回的值如下: (OK : IC數量, Failure : -1)</returns>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_GetAllICName(ManagerType.emDriverType nDriverType, [In, Out] char[] ICNames, int ICNamesBufferLength);

        /// <summary>
        /// 取得IC的Driver類型 (未知 : emDriverNone)
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static ManagerType.emDriverType IMD_GetICDriverType(string strMcuName);

        /// <summary>
        /// 檔案類型的副檔名
        /// </summary>
        /// <returns>副檔名的長度 (未知類型 : 0)</returns>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_FileTypeToFormat(ManagerType.emFileType nFileType, [In, Out] char[] Format, int FormatBufferLength);

        /// <summary>
        /// 開啟檔案: 路徑為空時以McuName建立新檔; 專案檔寫回其McuName; .hex/.bin依McuName讀入
        /// </summary>
        /// <returns>傳回的值如下: (OK : 0, Failure : error code)</returns>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_OpenFile(string strFilePath, [In, Out] char[] McuName, int McuNameBufferLength,
            ref int nBodyIndexInDriver, ref ManagerType.MCU_INFO pMCU_Info);

        /// <summary>
        /// Reached only through SaveFile, which counts a return of 0 as success.
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_SaveFile(ref ManagerType.MCU_INFO pMCU_Info, string strFilePath);

        /// <summary>
        /// Reached only through ReleaseData, which does not look at the returned code.
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_ReleaseData(ref ManagerType.MCU_INFO pMCU_Info);

        /// <summary>
        /// 複製MCU_Info到pBuffer (大小需與MCU_Info相同)
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_GetMcuInfo(ref ManagerType.MCU_INFO pMCU_Info, IntPtr pBuffer, int nBufferSize);

        /// <summary>
        /// 以pBuffer更新MCU_Info; ROM資料的指標仍由IC Manager保有
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_UpdateMcuInfo(ref ManagerType.MCU_INFO pMCU_Info, IntPtr pBuffer, int nBufferSize);

        /// <summary>
        /// 更新由ROM資料衍生的資料 (CheckSum, CRC, Final Option)
        /// </summary>
        /// <returns>傳回的值如下: (OK : 0, Failure : error code)</returns>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static int IMD_UpdateCoverData(ManagerType.emFileType nFileType, ref ManagerType.MCU_INFO pMCU_Info);

        /// <summary>
        /// GetFileType calls this only for a handle whose MCU_Info is non-zero and answers
        /// emNoneFileType itself for a zero handle.
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static ManagerType.emFileType IMD_GetFileType(ref ManagerType.MCU_INFO pMCU_Info);

        /// <summary>
        /// 寫入一個ROM (RomDataType) 的資料
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_HandleROMData(ref ManagerType.MCU_INFO pMCU_Info, ManagerType.RomDataType nRomType, byte[] pData, uint nDataSize);

        /// <summary>
        /// Reached through SetOnlyCheckFirmwareVersionValid, which treats 0 as success.
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_SetOnlyCheckFirmwareVersionValid(ref ManagerType.MCU_INFO pMCU_Info, bool bOnlyCheck);

        /// <summary>
        /// Reached through HT32_UpdateProgramSize, which passes the handle stored in an
        /// MCU_INFO_NBIT by reference and treats 0 as success.
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_HT32_UpdateProgramSize(ref ManagerType.MCU_INFO pMCU_Info);

        /// <summary>
        /// 讀寫MCU_Info.WI_Data所指的Writer參數
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_GetWriterParam(IntPtr WI_Data, IntPtr pParam, int nParamSize);

        /// <summary>
        /// Write side of IMD_GetWriterParam: WriteWriterParam hands it the buffer WriteStruct
        /// filled, and 0 counts as success.
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_UpdateWriterParam(IntPtr WI_Data, IntPtr pParam, int nParamSize);

        /// <summary>
        /// 讀寫MCU_Info_32Bit.OptionInfo所指的OPTION_FORMATn
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_HT32_GetOptionFormat(IntPtr OptionInfo, IntPtr pFormat, int nFormatSize);

        /// <summary>
        /// Write side of IMD_HT32_GetOptionFormat, reached through HT32_UpdateOptionFormatStruct
        /// after the struct's type has been checked against OptionType.
        /// </summary>
        [DllImport(@"HSystem\ICManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int IMD_HT32_UpdateOptionFormat(IntPtr OptionInfo, IntPtr pFormat, int nFormatSize);


        /// <summary>
        /// The file the menu commands (save, firmware update, user code) act on.
        /// </summary>
        public static MCU_INFO_NBIT McuInfoNBit { get; set; } = new MCU_INFO_NBIT();

        /// <summary>
        /// Instance member, reached through the singleton; initialises the library with the fixed
        /// account name and a password value of 0, logs the outcome to the console and reports
        /// success only for a return of 0.
        /// </summary>
        public bool InitialICManager(IntPtr MessageHwnd)
        {
            int result = IMD_InitialICManager(MessageHwnd, ManagerType.ACCOUNT_NAME, 0);
            Console.WriteLine("InitialICManager " + (result == 0 ? "OK" : "fail"));
            return result == 0;
        }

        /// <summary>
        /// Instance member that passes the library's last error code straight through; OpenFile's
        /// summary points here for the reason of a failed open.
        /// </summary>
        public int GetLastError()
        {
            return IMD_GetLastError();
        }

        /// <summary>
        /// 取得IC名稱, type為emDriverNone時取得全部
        /// </summary>
        public List<string> GetAllICName(ManagerType.emDriverType type = ManagerType.emDriverType.emDriverNone)
        {
            List<string> names = new List<string>();
            // The 8192 characters must hold every name plus its separators; the library is told
            // the length so it can bound its write, and BufferToString stops at the first NUL.
            char[] buffer = new char[8192];
            // A count of 0 and the -1 failure value both leave the list empty; RemoveEmptyEntries
            // drops blanks from doubled or trailing commas, e.g. "A,,B," gives {"A","B"}.
            if (IMD_GetAllICName(type, buffer, buffer.Length) > 0)
            {
                names.AddRange(BufferToString(buffer).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return names;
        }

        /// <summary>
        /// 開啟檔案. path為空: 建立mcuName的新檔; .hex/.bin: 依mcuName讀入; 其他: 專案檔, mcuName為檔案的IC.
        /// 失敗時傳回的MCU_Info為IntPtr.Zero, 錯誤碼由GetLastError取得.
        /// </summary>
        public static ManagerType.MCU_INFO OpenFile(string path, ref string mcuName, ref int bodyIndexInDriver)
        {
            // Starts zeroed, so MCU_Info stays IntPtr.Zero unless the library fills the handle in.
            ManagerType.MCU_INFO info = new ManagerType.MCU_INFO();
            char[] name = new char[256];
            if (!string.IsNullOrEmpty(mcuName))
            {
                // The name buffer serves as input and output; at most 255 characters are copied so
                // the last slot stays '\0' and the library sees a terminated string, e.g. a
                // 300-character name is cut to 255.
                mcuName.CopyTo(0, name, 0, Math.Min(mcuName.Length, name.Length - 1));
            }
            // Works on locals so the caller's mcuName and bodyIndexInDriver change only when the
            // open returns 0; on failure they keep their input values.
            int index = bodyIndexInDriver;
            // Both null and "" reach the library as null.
            if (IMD_OpenFile(string.IsNullOrEmpty(path) ? null : path, name, name.Length, ref index, ref info) == 0)
            {
                mcuName = BufferToString(name);
                bodyIndexInDriver = index;
            }
            return info;
        }

        /// <summary>
        /// 儲存檔案: .hex為Intel HEX, .bin為Program ROM, 其他為專案檔
        /// </summary>
        public static bool SaveFile(ref ManagerType.MCU_INFO pInfo, string path)
        {
            return IMD_SaveFile(ref pInfo, path) == 0;
        }

        /// <summary>
        /// 釋放檔案; pInfo清為空
        /// </summary>
        public static void ReleaseData(ref ManagerType.MCU_INFO pInfo)
        {
            IMD_ReleaseData(ref pInfo);
        }

        /// <summary>
        /// 取得MCU_Info_8Bit或MCU_Info_32Bit (依pInfo.InfoType)
        /// </summary>
        public static bool GetMcuInfo(ManagerType.MCU_INFO pInfo, ref object mcuInfo)
        {
            // Cleared first, so a false return always comes with a null mcuInfo.
            mcuInfo = null;
            // The struct to marshal is picked from InfoType; an unknown InfoType or a zero
            // MCU_Info gives false without a native call.
            Type type = McuInfoStructType(pInfo.InfoType);
            if (type != null && pInfo.MCU_Info != IntPtr.Zero)
            {
                // pInfo is a by-value copy here, so the lambda may pass it by ref; whatever the
                // library writes into that copy does not reach the caller.
                mcuInfo = ReadStruct(type, (buffer, size) => IMD_GetMcuInfo(ref pInfo, buffer, size));
            }
            return mcuInfo != null;
        }

        /// <summary>
        /// Typed form of GetMcuInfo: false with default(T) when the file's struct is not T, e.g.
        /// asking for MCU_Info_32Bit on an 8-bit file.
        /// </summary>
        public static bool GetMcuInfo<T>(ManagerType.MCU_INFO pInfo, out T mcuInfo)
        {
            object info = null;
            mcuInfo = default(T);
            if (GetMcuInfo(pInfo, ref info) && info is T)
            {
                mcuInfo = (T)info;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 以mcuInfo更新pInfo, 之後mcuInfo為更新後的內容
        /// </summary>
        /// <param name="updateCoverData">同時更新衍生資料 (IMD_UpdateCoverData)</param>
        public static bool UpdateMcuInfo<T>(ref ManagerType.MCU_INFO pInfo, ref T mcuInfo, bool updateCoverData = false)
        {
            // Boxing lets the exact runtime type be checked: T may be object or the struct itself,
            // but the boxed value must be exactly the struct InfoType selects, otherwise nothing
            // is written and false is returned.
            object info = mcuInfo;
            Type type = McuInfoStructType(pInfo.InfoType);
            if (info == null || type == null || info.GetType() != type || pInfo.MCU_Info == IntPtr.Zero)
            {
                return false;
            }
            // A ref parameter cannot be captured by a lambda, so the handle is copied into p for
            // the call and copied back afterwards, keeping any change the library makes to it.
            ManagerType.MCU_INFO p = pInfo;
            int result = WriteStruct(info, (buffer, size) => IMD_UpdateMcuInfo(ref p, buffer, size));
            pInfo = p;
            // The derived data (checksum, CRC, final option) is recomputed only on request and
            // only when the write succeeded, using the file's current type.
            if (result == 0 && updateCoverData)
            {
                result = IMD_UpdateCoverData(GetFileType(pInfo), ref pInfo);
            }
            // Re-reads the stored info so the caller's mcuInfo reflects what the library now
            // holds; if this read fails, mcuInfo keeps the written value but the method still
            // returns true.
            if (result == 0 && GetMcuInfo(pInfo, ref info))
            {
                mcuInfo = (T)info;
            }
            return result == 0;
        }

        /// <summary>
        /// 取得mcuInfo (MCU_Info_8Bit/MCU_Info_32Bit) 的Writer參數, 類型依其ParameterType
        /// </summary>
        public static bool GetWriterParam(object mcuInfo, ref object param)
        {
            param = null;
            IntPtr wiData;
            // Finds the writer-parameter struct from the info's ParameterType and takes its
            // WI_Data pointer; an unsupported type or a zero pointer gives false with param null.
            Type type = WriterParamStructType(mcuInfo, out wiData);
            if (type != null && wiData != IntPtr.Zero)
            {
                param = ReadStruct(type, (buffer, size) => IMD_GetWriterParam(wiData, buffer, size));
            }
            return param != null;
        }

        /// <summary>
        /// Typed form of GetWriterParam: false with default(T) when the resolved struct is not T.
        /// </summary>
        public static bool GetWriterParam<T>(object mcuInfo, out T param)
        {
            object p = null;
            param = default(T);
            if (GetWriterParam(mcuInfo, ref p) && p is T)
            {
                param = (T)p;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 將Writer參數寫入mcuInfo的WI_Data; 之後以UpdateMcuInfo更新檔案
        /// </summary>
        public static bool UpdateWriterParam<T>(ref object mcuInfo, T param)
        {
            IntPtr wiData;
            // Only the native block behind WI_Data is written, and mcuInfo itself is left as it
            // was; a ParameterType with no known struct gives false before any write.
            return WriterParamStructType(mcuInfo, out wiData) != null && WriteWriterParam(wiData, param);
        }

        /// <summary>
        /// Same path as the object overload, for an info known to be 8-bit.
        /// </summary>
        public static bool UpdateWriterParam<T>(ref MCU_INFO_8BIT.MCU_Info_8Bit mcuInfo, T param)
        {
            IntPtr wiData;
            return WriterParamStructType(mcuInfo, out wiData) != null && WriteWriterParam(wiData, param);
        }

        /// <summary>
        /// Same path as the object overload, for an info known to be 32-bit.
        /// </summary>
        public static bool UpdateWriterParam<T>(ref MCU_INFO_32BIT.MCU_Info_32Bit mcuInfo, T param)
        {
            IntPtr wiData;
            return WriterParamStructType(mcuInfo, out wiData) != null && WriteWriterParam(wiData, param);
        }

        /// <summary>
        /// map為null時讀出各ROM的資料 (key為RomDataType的值); 否則將map的資料寫入各ROM.
        /// 傳回更新後的MCU_Info_8Bit/MCU_Info_32Bit (失敗 : null).
        /// </summary>
        public static object HandleROMData<T>(ref ManagerType.MCU_INFO pInfo, ref Dictionary<T, byte[]> map) where T : struct, Enum
        {
            object info = null;
            // A null map means read: every RomDataType is tried, and kinds the info's layout
            // lacks, or that have no buffer or a size of 0, are left out of the result.
            if (map == null)
            {
                if (GetMcuInfo(pInfo, ref info))
                {
                    Dictionary<T, byte[]> roms = new Dictionary<T, byte[]>();
                    // Enum.GetValues covers every RomDataType value; GetRom returns false for
                    // those its switch does not list for the layout, e.g. emVoiceROM on a 32-bit
                    // info.
                    foreach (ManagerType.RomDataType romType in Enum.GetValues(typeof(ManagerType.RomDataType)))
                    {
                        IntPtr buffer;
                        uint size;
                        if (GetRom(info, romType, out buffer, out size) && buffer != IntPtr.Zero && size > 0)
                        {
                            byte[] data = new byte[size];
                            // Copies out of the library's buffer into a managed array, so the
                            // returned data does not depend on the native memory afterwards.
                            Marshal.Copy(buffer, data, 0, (int)size);
                            // The key is built from the RomDataType's integer, so a RomDataType
                            // with value n is stored under the T member with value n.
                            roms[(T)Enum.ToObject(typeof(T), (int)romType)] = data;
                        }
                    }
                    // If the info cannot be read, map stays null and the method returns null.
                    map = roms;
                }
            }
            else
            {
                // Write mode: ok stops further writes after the first non-zero return, a null
                // value skips that ROM, and with a zero handle nothing is written and null comes
                // back.
                bool ok = pInfo.MCU_Info != IntPtr.Zero;
                foreach (KeyValuePair<T, byte[]> rom in map)
                {
                    if (ok && rom.Value != null)
                    {
                        // The key goes the other way, from T's integer to RomDataType, so T must
                        // use the same numbers.
                        ManagerType.RomDataType romType = (ManagerType.RomDataType)Convert.ToInt32(rom.Key);
                        ok = IMD_HandleROMData(ref pInfo, romType, rom.Value, (uint)rom.Value.Length) == 0;
                    }
                }
                // Only after every write succeeded is the info re-read and returned; with a
                // non-zero handle, an empty map just returns the current info.
                if (ok)
                {
                    GetMcuInfo(pInfo, ref info);
                }
            }
            return info;
        }

        /// <summary>
        /// 副檔名 (不含'.'), 未知類型為""
        /// </summary>
        public static string FileTypeToFormat(ManagerType.emFileType fileType)
        {
            // 32 characters bound the extension; a returned length of 0 marks an unknown type and
            // gives "".
            char[] buffer = new char[32];
            return IMD_FileTypeToFormat(fileType, buffer, buffer.Length) > 0 ? BufferToString(buffer) : "";
        }

        /// <summary>
        /// fileTypes (emFileType的位元組合) 的副檔名清單, 不重複. 例: 0x70 => {"h32","bin","hex"}
        /// </summary>
        public static List<string> FileTypeToFormat(uint fileTypes)
        {
            List<string> formats = new List<string>();
            // Each set bit except the none value is looked up; formats follow Enum.GetValues
            // order, ascending by value, and an extension shared by several types is kept once.
            foreach (ManagerType.emFileType fileType in Enum.GetValues(typeof(ManagerType.emFileType)))
            {
                if (fileType != ManagerType.emFileType.emNoneFileType && (fileTypes & (uint)fileType) != 0)
                {
                    string format = FileTypeToFormat(fileType);
                    if (format.Length > 0 && !formats.Contains(format))
                    {
                        formats.Add(format);
                    }
                }
            }
            return formats;
        }

        public static ManagerType.emFileType GetFileType(ManagerType.MCU_INFO pInfo)
        {
            // A zero handle is answered here without calling the library.
            return pInfo.MCU_Info != IntPtr.Zero ? IMD_GetFileType(ref pInfo) : ManagerType.emFileType.emNoneFileType;
        }

        /// <summary>
        /// 設定Writer Manager更新韌體時是否只檢查韌體版本
        /// </summary>
        public static bool SetOnlyCheckFirmwareVersionValid(ref ManagerType.MCU_INFO pInfo, bool onlyCheck)
        {
            return IMD_SetOnlyCheckFirmwareVersionValid(ref pInfo, onlyCheck) == 0;
        }

        /// <summary>
        /// Reads AuthorizationCount from the SmartInfo of whichever layout the file uses; 0 when
        /// the info cannot be read.
        /// </summary>
        public static uint GetAuthorizationCount(ManagerType.MCU_INFO pInfo)
        {
            object info = null;
            uint count = 0;
            if (GetMcuInfo(pInfo, ref info))
            {
                if (info is MCU_INFO_8BIT.MCU_Info_8Bit)
                {
                    count = ((MCU_INFO_8BIT.MCU_Info_8Bit)info).SmartInfo.AuthorizationCount;
                }
                else if (info is MCU_INFO_32BIT.MCU_Info_32Bit)
                {
                    count = ((MCU_INFO_32BIT.MCU_Info_32Bit)info).SmartInfo.AuthorizationCount;
                }
            }
            return count;
        }

        /// <summary>
        /// 支援的封裝. ICP封裝 (3V ICP) 附上目前的燒錄電壓, 例: "ICP 5V".
        /// deviceType不是em_NoWriter時, IC不支援該Writer則沒有封裝.
        /// </summary>
        public static List<string> GetSupportPackages(MCU_INFO_8BIT.MCU_Info_8Bit mcuInfo, ManagerType.DeviceEnumType deviceType = ManagerType.DeviceEnumType.em_NoWriter)
        {
            List<string> packages = new List<string>();
            // SupportWritersType is a bit mask: with a deviceType given, a zero AND means the IC
            // does not take that writer; em_NoWriter skips the check.
            if (deviceType != ManagerType.DeviceEnumType.em_NoWriter && (mcuInfo.OptionalItems.SupportWritersType & (uint)deviceType) == 0)
            {
                return packages;
            }
            string all = mcuInfo.OptionalItems.SupportProgrammingPackages ?? "";
            foreach (string item in all.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string package = item.Trim();
                // Only ICP entries of an IC with 3V ICP support get a voltage, chosen by
                // Open3vProgrammingFlag, e.g. entries "ICP, DIP" with the flag off and
                // ProgramVolt5V "5v" give {"ICP 5V", "DIP"}.
                if (package.StartsWith("ICP") && mcuInfo.OptionalItems.Support3V_ProgramForICP)
                {
                    string vol = (mcuInfo.OptionInfo.Open3vProgrammingFlag ? mcuInfo.OptionalItems.ProgramVolt3V : mcuInfo.OptionalItems.ProgramVolt5V) ?? "";
                    vol = vol.Trim().ToUpper();
                    // A missing or blank voltage leaves the package name as it is.
                    if (vol.Length > 0)
                    {
                        package += " " + vol;
                    }
                }
                if (package.Length > 0)
                {
                    packages.Add(package);
                }
            }
            return packages;
        }

        /// <summary>
        /// 電壓字串轉為mV, 例: "4.5V" => 4500 (無法解析 : 0)
        /// </summary>
        public static ushort TrimVolStrTovalue(string volStr)
        {
            double volt;
            // Trailing V or v and spaces are removed, then the rest is parsed with the invariant
            // culture so a '.' decimal point reads the same on every system: "4.5V" gives 4.5,
            // then 4500.
            string value = (volStr ?? "").Trim().TrimEnd('V', 'v').Trim();
            // Zero, negative and values whose mV exceed 65535 return 0, e.g. "70V" gives 70000 and
            // so 0.
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out volt) && volt > 0 && volt * 1000 <= ushort.MaxValue)
            {
                return (ushort)Math.Round(volt * 1000);
            }
            return 0;
        }

        /// <summary>
        /// PartialLock ("OOOO.B:S-E,..." : Option word OOOO (hex) 的bit B鎖定第S到E頁, 每頁256 word)
        /// 的頁範圍, 例: "0000.0:0-3,0000.1:4-7" => "0-3,4-7"
        /// </summary>
        public static string GetSimplePartialLock(string partialLock)
        {
            List<string> ranges = new List<string>();
            // Only cells that parse are listed, so a malformed entry simply drops out, e.g.
            // "0000.0:0-3,bad" gives "0-3".
            foreach (int[] cell in PartialLockCells(partialLock))
            {
                ranges.Add(cell[2] + "-" + cell[3]);
            }
            return string.Join(",", ranges);
        }

        /// <summary>
        /// 已鎖定 (Option bit為0) 的Program ROM區段, 以byte索引的起訖成對列出. startAddress為Program ROM的起始位址 (word).
        /// 例: 第0到3頁鎖定, startAddress 0 => {0, 2047}
        /// </summary>
        public static List<int> GetLockForProgramROM(string partialLock, byte[] option, uint startAddress)
        {
            List<int> sections = new List<int>();
            foreach (int[] cell in PartialLockCells(partialLock))
            {
                // cell[0] is the option word index; each word takes two bytes, low byte first,
                // e.g. word 2 is option[4] | option[5] << 8.
                int index = cell[0] * 2;
                // A null option, or a word lying beyond the option bytes, skips the cell.
                if (option != null && index + 1 < option.Length)
                {
                    int word = option[index] | (option[index + 1] << 8);
                    // A clear bit means the pages are locked; a set bit leaves them out of the
                    // list.
                    if (((word >> cell[1]) & 1) == 0)
                    {
                        // Pages are 256 words and words are 2 bytes: pages 4-7 with startAddress
                        // 256 give (1024 - 256) * 2 = 1536 and (2048 - 256) * 2 - 1 = 3583, the
                        // inclusive last byte.
                        sections.Add((int)(cell[2] * 256 - startAddress) * 2);
                        sections.Add((int)((cell[3] + 1) * 256 - startAddress) * 2 - 1);
                    }
                }
            }
            return sections;
        }

        /// <summary>
        /// 內部功能是否可用
        /// </summary>
        public static bool CanUseInternalFunction()
        {
            return IMD_CanUseInternalFunction();
        }

        /// <summary>
        /// 讀入Bin檔; 檔案不存在或全為0xFF時data為null
        /// </summary>
        public static bool HT32_GetBinFileData(string path, out byte[] data)
        {
            data = null;
            if (File.Exists(path))
            {
                byte[] bytes = File.ReadAllBytes(path);
                // A file of only 0xFF bytes, or an empty file, counts as blank and gives false.
                if (Array.Exists(bytes, b => b != 0xFF))
                {
                    data = bytes;
                }
            }
            return data != null;
        }

        /// <summary>
        /// 檔案的Program是否不大於Main Flash (非HT32 : true)
        /// </summary>
        public static bool HT32_CheckProgramSize(MCU_INFO_NBIT mcuInfoNBit)
        {
            MCU_INFO_32BIT.MCU_Info_32Bit info;
            // A null argument or a file that is not 32-bit passes the check; otherwise the
            // program's used size is compared with the flash size, both in bytes.
            if (mcuInfoNBit != null && GetMcuInfo(mcuInfoNBit.pInfo, out info))
            {
                return info.DataInfo.ProgramAvalidSizeByBytes <= info.DataInfo.ProgramSizeByBytes;
            }
            return true;
        }

        /// <summary>
        /// Main Flash大小改為檔案Program的大小
        /// </summary>
        public static bool HT32_UpdateProgramSize(MCU_INFO_NBIT mcuInfoNBit)
        {
            // pInfo is passed by ref, so any change the library makes to the handle is stored in
            // the MCU_INFO_NBIT itself.
            return mcuInfoNBit != null && IMD_HT32_UpdateProgramSize(ref mcuInfoNBit.pInfo) == 0;
        }

        /// <summary>
        /// 檔案是否有Boot Memory資料
        /// </summary>
        public static bool HT32_HasBootMemory(MCU_INFO_NBIT mcuInfoNBit)
        {
            MCU_INFO_32BIT.MCU_Info_32Bit info;
            return mcuInfoNBit != null && GetMcuInfo(mcuInfoNBit.pInfo, out info) && info.DataInfo.HasBootMemory;
        }

        /// <summary>
        /// icNames之中的HT32 IC
        /// </summary>
        public static List<string> HT32_GetHT32IC(List<string> icNames)
        {
            List<string> names = new List<string>();
            if (icNames != null)
            {
                foreach (string name in icNames)
                {
                    // Asks the library for each name's driver; empty names are skipped without a
                    // call, and names of other drivers or of unknown ICs (emDriverNone) are
                    // dropped.
                    if (!string.IsNullOrEmpty(name) && IMD_GetICDriverType(name) == ManagerType.emDriverType.emDriver32Bit)
                    {
                        names.Add(name);
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// OptionInfo的OPTION_FORMATn (依OptionType), 沒有時為null
        /// </summary>
        public static object HT32_GetOptionFormatStruct(MCU_INFO_32BIT.MCU_Info_32Bit mcuInfo)
        {
            object format = null;
            // OptionType picks one of the four OPTION_FORMAT structs; another value or a zero
            // OptionInfo gives null.
            Type type = OptionFormatStructType(mcuInfo.OptionType);
            if (type != null && mcuInfo.OptionInfo != IntPtr.Zero)
            {
                format = ReadStruct(type, (buffer, size) => IMD_HT32_GetOptionFormat(mcuInfo.OptionInfo, buffer, size));
            }
            return format;
        }

        /// <summary>
        /// Writes format into the block at OptionInfo only when its runtime type is exactly the
        /// struct OptionType selects; mcuInfo is taken by value, so only the native block changes.
        /// </summary>
        public static bool HT32_UpdateOptionFormatStruct(MCU_INFO_32BIT.MCU_Info_32Bit mcuInfo, object format)
        {
            Type type = OptionFormatStructType(mcuInfo.OptionType);
            if (format == null || type == null || format.GetType() != type || mcuInfo.OptionInfo == IntPtr.Zero)
            {
                return false;
            }
            return WriteStruct(format, (buffer, size) => IMD_HT32_UpdateOptionFormat(mcuInfo.OptionInfo, buffer, size)) == 0;
        }

        /// <summary>
        /// ProtectionOrSectorConfig ("0-3,4-7,8") 的區塊清單, 例: {"0~3","4~7","8"}
        /// </summary>
        public static List<string> HT32_GetProtectionOrSectorConfigList(string config)
        {
            List<string> blocks = new List<string>();
            foreach (string item in (config ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Dashes become tildes, e.g. " 0-3, 8" gives {"0~3", "8"}; blank entries are
                // dropped.
                string block = item.Trim().Replace('-', '~');
                if (block.Length > 0)
                {
                    blocks.Add(block);
                }
            }
            return blocks;
        }


        /// <summary>
        /// Maps a handle's InfoType to the struct GetMcuInfo and UpdateMcuInfo marshal; null stops
        /// both before any native call.
        /// </summary>
        private static Type McuInfoStructType(ManagerType.emMCU_InfoType infoType)
        {
            switch (infoType)
            {
                case ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE:
                    return typeof(MCU_INFO_8BIT.MCU_Info_8Bit);
                case ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE:
                    return typeof(MCU_INFO_32BIT.MCU_Info_32Bit);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a 32-bit info's OptionType to its OPTION_FORMAT struct; null means no option format
        /// is read or written.
        /// </summary>
        private static Type OptionFormatStructType(MCU_INFO_32BIT.emOptionType optionType)
        {
            switch (optionType)
            {
                case MCU_INFO_32BIT.emOptionType.emOptionFormat0:
                    return typeof(MCU_INFO_32BIT.OPTION_FORMAT0);
                case MCU_INFO_32BIT.emOptionType.emOptionFormat1:
                    return typeof(MCU_INFO_32BIT.OPTION_FORMAT1);
                case MCU_INFO_32BIT.emOptionType.emOptionFormat2:
                    return typeof(MCU_INFO_32BIT.OPTION_FORMAT2);
                case MCU_INFO_32BIT.emOptionType.emOptionFormat3:
                    return typeof(MCU_INFO_32BIT.OPTION_FORMAT3);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writer參數的struct (WriterParamType之中) 名稱, 依ParameterType與8/32 bit
        /// </summary>
        private static readonly Dictionary<ManagerType.emParamType, string> WriterParam8BitStructNames = new Dictionary<ManagerType.emParamType, string>
        {
            { ManagerType.emParamType.emElinkParam, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emeWriterProParam, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emeWriterPro2Param, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emBX_ProParam, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emGangWriter8Param, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emGangWriter00Param, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emeWriterPro_RFParam, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emElinkPro2Param, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emPirParam, "PRO2_PARAM_8BIT" },
            { ManagerType.emParamType.emeWriterPro2_RFParam, "PRO2_PARAM_8BIT" },
        };
        /// <summary>
        /// Looked up only for 32-bit infos; emElinkPro2Param is in both maps, so the same writer
        /// gets the 8-bit or the 32-bit struct depending on the info's layout.
        /// </summary>
        private static readonly Dictionary<ManagerType.emParamType, string> WriterParam32BitStructNames = new Dictionary<ManagerType.emParamType, string>
        {
            { ManagerType.emParamType.emeWriter32Param, "PRO2_PARAM_32BIT" },
            { ManagerType.emParamType.emElinkPro2Param, "PRO2_PARAM_32BIT" },
            { ManagerType.emParamType.emeWriterPro2_32Param, "PRO2_PARAM_32BIT" },
            { ManagerType.emParamType.emGangWriter00_32Param, "PRO2_PARAM_32BIT" },
        };

        /// <summary>
        /// mcuInfo的Writer參數struct類型與WI_Data; 沒有時為null
        /// </summary>
        private static Type WriterParamStructType(object mcuInfo, out IntPtr wiData)
        {
            string name = null;
            wiData = IntPtr.Zero;
            if (mcuInfo is MCU_INFO_8BIT.MCU_Info_8Bit)
            {
                MCU_INFO_8BIT.MCU_Info_8Bit info = (MCU_INFO_8BIT.MCU_Info_8Bit)mcuInfo;
                wiData = info.WI_Data;
                // TryGetValue leaves name null for a ParameterType that is not in the map.
                WriterParam8BitStructNames.TryGetValue(info.ParameterType, out name);
            }
            else if (mcuInfo is MCU_INFO_32BIT.MCU_Info_32Bit)
            {
                MCU_INFO_32BIT.MCU_Info_32Bit info = (MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfo;
                wiData = info.WI_Data;
                WriterParam32BitStructNames.TryGetValue(info.ParameterType, out name);
            }
            // The name resolves to a type nested in WriterParamType in this assembly and
            // namespace, e.g. HOPE5000.Core.WriterParamType+PRO2_PARAM_8BIT; Assembly.GetType
            // returns null when no such type exists, which callers treat like an unsupported
            // ParameterType.
            return name == null ? null : typeof(IC_Manager_Agent).Assembly.GetType(typeof(IC_Manager_Agent).Namespace + ".WriterParamType+" + name);
        }

        /// <summary>
        /// Shared by the three UpdateWriterParam overloads: a null value or a zero WI_Data fails
        /// without a native call, and only a return of 0 counts as success.
        /// </summary>
        private static bool WriteWriterParam(IntPtr wiData, object param)
        {
            if (param == null || wiData == IntPtr.Zero)
            {
                return false;
            }
            return WriteStruct(param, (buffer, size) => IMD_UpdateWriterParam(wiData, buffer, size)) == 0;
        }

        /// <summary>
        /// 以IMD函式 (buffer, size) 讀出type的struct; 失敗時為null
        /// </summary>
        private static object ReadStruct(Type type, Func<IntPtr, int, int> read)
        {
            // Marshal.SizeOf gives the unmanaged size, which is what the IMD_ functions are told,
            // so the buffer matches the library's layout rather than the managed one.
            int size = Marshal.SizeOf(type);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // Only a return of 0 copies the buffer into a new boxed struct; any other code
                // gives null.
                return read(buffer, size) == 0 ? Marshal.PtrToStructure(buffer, type) : null;
            }
            finally
            {
                // Freed in finally so the scratch buffer is released even if the call or the copy
                // throws.
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// 以IMD函式 (buffer, size) 寫入struct, 傳回其結果
        /// </summary>
        private static int WriteStruct(object value, Func<IntPtr, int, int> write)
        {
            int size = Marshal.SizeOf(value.GetType());
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the fresh buffer holds no earlier structure whose
                // references could be freed.
                Marshal.StructureToPtr(value, buffer, false);
                // The native code is returned unchanged, so callers decide what counts as success.
                return write(buffer, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// 一個ROM在mcuInfo中的buffer與大小
        /// </summary>
        private static bool GetRom(object mcuInfo, ManagerType.RomDataType romType, out IntPtr buffer, out uint size)
        {
            buffer = IntPtr.Zero;
            size = 0;
            // The 8-bit layout has a voice ROM, the 32-bit layout music and boot memory ROMs
            // instead; any other kind, or an object of neither type, gives false.
            if (mcuInfo is MCU_INFO_8BIT.MCU_Info_8Bit)
            {
                MCU_INFO_8BIT.DATA_STRUCT_8BIT d = ((MCU_INFO_8BIT.MCU_Info_8Bit)mcuInfo).DataInfo;
                switch (romType)
                {
                    case ManagerType.RomDataType.emProgramROM: buffer = d.ProgramBuffer; size = d.ProgramSizebyBytes; break;
                    case ManagerType.RomDataType.emDataROM: buffer = d.DataBuffer; size = d.DataSizeByBytes; break;
                    case ManagerType.RomDataType.emVoiceROM: buffer = d.VoiceBuffer; size = d.VoiceSizeByBytes; break;
                    case ManagerType.RomDataType.emOptionROM: buffer = d.OptionBuffer; size = d.OptionSizeByBytes; break;
                    default: return false;
                }
            }
            else if (mcuInfo is MCU_INFO_32BIT.MCU_Info_32Bit)
            {
                MCU_INFO_32BIT.DATA_STRUCT_32BIT d = ((MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfo).DataInfo;
                switch (romType)
                {
                    case ManagerType.RomDataType.emProgramROM: buffer = d.ProgramBuffer; size = d.ProgramSizeByBytes; break;
                    case ManagerType.RomDataType.emDataROM: buffer = d.DataBuffer; size = d.DataSizeByBytes; break;
                    case ManagerType.RomDataType.emOptionROM: buffer = d.OptionBuffer; size = d.OptionSizeByBytes; break;
                    case ManagerType.RomDataType.emMusicROM: buffer = d.MusicBuffer; size = d.MusicSizeByBytes; break;
                    case ManagerType.RomDataType.emBootMemoryROM: buffer = d.BootMemoryBuffer; size = d.BootMemoryByBytes; break;
                    default: return false;
                }
            }
            // A known kind still fails when its buffer pointer is zero; the size is not checked
            // here.
            return buffer != IntPtr.Zero;
        }

        /// <summary>
        /// PartialLock的各項: {Option word, bit, 起始頁, 結束頁}; 格式不符的項略過
        /// </summary>
        private static List<int[]> PartialLockCells(string partialLock)
        {
            List<int[]> cells = new List<int[]>();
            // Spaces are removed before splitting, so "0010.3 : 8-15" still parses, as word 0x10 =
            // 16, bit 3, pages 8 to 15.
            foreach (string item in (partialLock ?? "").Replace(" ", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = item.Split(':');
                string[] where = parts[0].Split('.');
                // Exactly one ':' is required; otherwise pages stays empty and the entry fails the
                // test below.
                string[] pages = parts.Length == 2 ? parts[1].Split('-') : new string[0];
                int word, bit, start, end;
                // The word is hexadecimal while bit and pages are decimal; the bit must be 0-15 to
                // fit a 16-bit option word and start may not exceed end, e.g. "0000.16:0-3" and
                // "0000.0:5-2" are skipped.
                if (where.Length == 2 && pages.Length == 2
                    && int.TryParse(where[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out word)
                    && int.TryParse(where[1], out bit) && bit >= 0 && bit < 16
                    && int.TryParse(pages[0], out start) && int.TryParse(pages[1], out end) && start <= end)
                {
                    cells.Add(new int[] { word, bit, start, end });
                }
            }
            return cells;
        }

        /// <summary>
        /// Reads a NUL-terminated string from a library-filled buffer; with no NUL the whole buffer
        /// is used.
        /// </summary>
        private static string BufferToString(char[] buffer)
        {
            int length = Array.IndexOf(buffer, '\0');
            return new string(buffer, 0, length < 0 ? buffer.Length : length);
        }
    }
}

/*
 * Wraps the native WriterManager.dll API in a shared singleton: starting the manager, listing
 * connected writers as sorted WriterInfoModel lists, running named writer actions, updating
 * firmware, and turning error codes and message keys into localized text. One IsBusy flag, claimed
 * through TryEnterBusy under a lock, allows only one action or firmware update at a time. A caller
 * that finds the flag taken gets -1. The asynchronous overloads run the synchronous logic on a
 * task and then pass the native result code to an optional callback.
 */
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UICoreFramework.Util;

namespace HOPE5000
{
    namespace Core
    {
        public class Writer_Manager_Agent : UICoreFramework.Util.Singleton<Writer_Manager_Agent>
        {

            /// <summary>
            /// Default language name for the message lookups when a caller passes none.
            /// </summary>
            public string currentLanguage = "Simplified Chinese";

            /// <summary>
            /// Firmware file chosen by the asynchronous UpdateFirmware. Once it is set, later calls
            /// reuse it and do not search the folder again for the life of the singleton.
            /// </summary>
            private string fwPath = "";

            /// <summary>
            /// True while an action or firmware update holds the native manager. Only TryEnterBusy
            /// sets it under the lock. The holder clears it when the work ends.
            /// </summary>
            public bool IsBusy = false;

            private readonly object busyLock = new object();

            /// <summary>
            /// Checks and sets the flag in one locked step, so only the caller that turns it from
            /// false to true gets true. That caller must reset IsBusy afterwards, or every later
            /// action returns -1.
            /// </summary>
            private bool TryEnterBusy()
            {
                lock (busyLock)
                {
                    if (this.IsBusy)
                        return false;
                    this.IsBusy = true;
                    return true;
                }
            }

            public Writer_Manager_Agent()
            {
            }

            [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto)]
            static extern IntPtr GetModuleHandle(string strModuleName);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            static extern int WMD_InitialWriterManager(IntPtr pMessageHwnd, IntPtr pInstanceHandle, string strAccountName, uint nAccountPassword);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            static extern int WMD_InitialWriterManagerEx(IntPtr pMessageHwnd, IntPtr pInstanceHandle, string strAccountName, uint nAccountPassword);

            //取得 Writer 的清單
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern UInt32 WMD_GetSupportWriters(ref ManagerType.MCU_INFO pMCU_Info);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            static extern int WMD_GetWriterInformation(UInt32 nWriterType, [In, Out] ManagerType.WriterInformationStruct[] pWriter_info);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int WMD_UpdateFirmwareEx(ref ManagerType.WriterInformationStruct pWriterInfo, string strFirmwarePath, ManagerType.DeviceEnumType nTargetDeviceType);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            public static extern int WMD_UpdateFirmware(ref ManagerType.WriterInformationStruct pWriterInfo, ref ManagerType.MCU_INFO pMCU_Info);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            static extern int WMD_ExecuteWriterAction(ref ManagerType.WriterInformationStruct pWriterInfo, string ActionName, ref ManagerType.MCU_INFO pMCU_Info, bool DownloadFlag);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            static extern int WMD_ExecuteWriterActionEx(ref ManagerType.WriterInformationStruct pWriterInfo, string ActionName, string inParam, uint inParamBufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] outParam, uint outParamBufferSize);

            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            static extern void WMD_GetLastErrorMsg(int ErrorCode, string LangArea, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] ErrorMessage, int MessageBufferLength);
            [DllImport("HSystem\\WriterManager.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
            static extern void WMD_GetMessage(string MessageString, string LangArea, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] OutMessage, int MessageBufferLength);


            #region method

            /// <summary>
            /// The native initializer is called first with password 0. Only if that returns 0 is it
            /// called again on a background task with 0x00037800 as the password argument. The
            /// method's return value reflects only the first call. The callback runs once the
            /// background call ends, whatever its outcome, and it may run off the UI thread.
            /// </summary>
            public bool InitialWriterManager(IntPtr MessageHwnd, Action action = null)
            {
                IntPtr ins = IntPtr.Zero;
                var ret = WMD_InitialWriterManager(MessageHwnd, ins, "YOUR_ACCOUNT_NAME", 0);
                if(ret == 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        WMD_InitialWriterManager(MessageHwnd, ins, "YOUR_ACCOUNT_NAME", Convert.ToUInt32(0x00037800));
                    }).ContinueWith(t => {
                        if(action != null)
                        {
                            action();
                        }
                    });
                }
                string strlog = "InitialWriterManager " + (ret == 0 ? "OK" : "fail");
                Console.WriteLine(strlog);
                return ret == 0;
            }
            public byte[] WriterID { get; set; }

            public List<HOPE5000.Model.WriterInfoModel> GetSupportAndConnectedDevice(MCU_INFO_NBIT mcuInfoNBit, bool isCheckDeviceSubType = false)
            {
                List<HOPE5000.Model.WriterInfoModel> list = new List<HOPE5000.Model.WriterInfoModel>();
                // An empty MCU name skips all native calls and returns an empty list.
                if (!string.IsNullOrEmpty(mcuInfoNBit.mcuName))
                {
                    // The result is a bitmask of writer types that support this MCU. 0 means no
                    // supported writer, so the list stays empty.
                    UInt32 types = WMD_GetSupportWriters(ref mcuInfoNBit.pInfo);
                    if (types != 0)
                    {
                        // The native side fills this fixed 20-entry array in place and returns how
                        // many entries it wrote.
                        ManagerType.WriterInformationStruct[] WInfo = new ManagerType.WriterInformationStruct[20];
                        int nCount = WMD_GetWriterInformation(types, WInfo);
                        if (nCount > 0)
                        {
                            for (int i = 0; i < nCount; i++)
                            {
                                HOPE5000.Model.WriterInfoModel m = new HOPE5000.Model.WriterInfoModel(WInfo[i], true);
                                // With isCheckDeviceSubType set, only records of sub-type 0 are
                                // kept. The eLink8_Lite sub-type is always dropped.
                                if (!isCheckDeviceSubType || (isCheckDeviceSubType && WInfo[i].DeviceSubType == (0)))
                                {
                                    if (WInfo[i].DeviceSubType != ManagerType.DeviceEnumSubType.em_eLink8_Lite)
                                    {
                                        list.Add(m);
                                    }
                                }
                            }
                            // Names are compared culture-sensitively, and null names sort first:
                            // for example, [null, "B", "A"] becomes [null, "A", "B"]. List.Sort is
                            // not stable, so writers with equal names may swap places.
                            list.Sort((x, y) =>
                      {
                          if (x.Name == null && y.Name == null)
                              return 0;
                          else if (x.Name == null)
                              return -1;
                          else if (y.Name == null)
                              return 1;
                          else
                              return x.Name.CompareTo(y.Name);
                      }
                    );
                        }
                    }
                }
                return list;
            }


            /// <summary>
            /// 读取Writer
            /// </summary>
            /// <param name="onlyOtherDevice">是否只读取标准以外的writer</param>
            /// <param name="types">默认读取HOPE类型的Writer</param>
            /// <returns></returns>
            public List<HOPE5000.Model.WriterInfoModel> GetSupportAndConnectedDevice(bool onlyOtherDevice = false, uint types = 0x00037800)
            {
                List<HOPE5000.Model.WriterInfoModel> list = new List<HOPE5000.Model.WriterInfoModel>();
                // This overload skips the support query and reads writers of the given type mask
                // directly. A mask of 0 returns an empty list.
                if (types != 0)
                {
                    ManagerType.WriterInformationStruct[] WInfo = new ManagerType.WriterInformationStruct[20];
                    int nCount = WMD_GetWriterInformation(types, WInfo);
                    if (nCount > 0)
                    {
                        for (int i = 0; i < nCount; i++)
                        {
                            // This filter is the reverse of the MCU overload's: with
                            // onlyOtherDevice set, only non-zero sub-types are kept. eLink8_Lite
                            // is still excluded, and the list is then sorted with the same
                            // null-first rule.
                            if (!onlyOtherDevice || (onlyOtherDevice && WInfo[i].DeviceSubType != (0)))
                            {
                                if (WInfo[i].DeviceSubType != ManagerType.DeviceEnumSubType.em_eLink8_Lite)
                                {
                                    HOPE5000.Model.WriterInfoModel m = new HOPE5000.Model.WriterInfoModel(WInfo[i], true);
                                    list.Add(m);
                                }
                            }
                        }
                        //排序
                        list.Sort((x, y) =>
                      {
                          if (x.Name == null && y.Name == null)
                              return 0;
                          else if (x.Name == null)
                              return -1;
                          else if (y.Name == null)
                              return 1;
                          else
                              return x.Name.CompareTo(y.Name);
                      }
                    );
                    }
                }
                return list;
            }

            /// <summary>
            /// Returns -1 without calling native code when another action holds the busy flag. Both
            /// structs go by ref, so any changes the native call makes to them reach the caller's
            /// variables.
            /// </summary>
            public int ExecuteWriterAction(ref ManagerType.MCU_INFO pInfo, string ActionName, ref ManagerType.WriterInformationStruct device, bool DownloadFlag = false)
            {
                int iRet = -1;
                if (TryEnterBusy())
                {
                    this.IsBusy = true;
                    // MCU info given as raw bytes, or with a null pointer, is refused here and the
                    // result stays -1.
                    if ((pInfo.InfoType != ManagerType.MCU_DATA_TYPE.MCU_DATA_BYTE) && (pInfo.MCU_Info != IntPtr.Zero))
                    {
                        iRet = WMD_ExecuteWriterAction(ref device, ActionName, ref pInfo, DownloadFlag);
                    }
                    else
                    {
                        Console.WriteLine("ExecuteWriterAction: Writer not match,DeviceType=" + device.DeviceType);
                    }
                    this.IsBusy = false;
                }
                return iRet;
            }
            /// <summary>
            /// Only the three flash actions named below are allowed, and only on a device with a
            /// non-null handle. Anything else, including a busy manager, yields -1 and an empty
            /// outParam.
            /// </summary>
            public int ExecuteWriterAction(ref ManagerType.WriterInformationStruct device, string ActionName, string inParam, out string outParam)
            {
                int iRet = -1;
                string strOutParam = "";
                if (TryEnterBusy())
                {
                    this.IsBusy = true;
                    // 运行Writer Action 之ㄧ
                    if ((device.DeviceHandle != IntPtr.Zero)
                        && ((ActionName == "ResetWriterFlash")
                          || (ActionName == "ReadWriterFlash")
                            || (ActionName == "ClearWriterFlash"))
                    )
                    {
                        try
                        {
                            // The native side writes its reply into this 2048-char buffer. The
                            // unused tail stays '\0' and is trimmed, so a reply "OK" comes back as
                            // the two-character string "OK".
                            char[] CH_Buf = new char[2048];
                            CH_Buf[0] = '\0';
                            string strInParam = string.IsNullOrEmpty(inParam) ? "" : inParam;
                            // The input size is passed as a character count, and null input is
                            // sent as an empty string of length 0.
                            iRet = WMD_ExecuteWriterActionEx(ref device, ActionName, strInParam, Convert.ToUInt32(strInParam.Length), CH_Buf, (uint)CH_Buf.Length);

                            strOutParam = (new String(CH_Buf)).TrimEnd('\0');
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("ExecuteWriterActionEx-->" + ex.StackTrace);
                        }
                    }
                    else
                    {
                        Console.WriteLine("ExecuteWriterActionEx: Writer error or action error");
                    }
                    this.IsBusy = false;
                }
                outParam = strOutParam;
                return iRet;
            }

            /// <summary>
            /// The structs are copied into the task, so changes the native call makes through ref
            /// never reach the caller. The callback gets -1 when the manager is busy or the MCU
            /// info is refused. The catch only covers scheduling the task. An exception inside the
            /// task is not caught there, so iRet stays -1 for the callback.
            /// </summary>
            public void ExecuteWriterAction(ManagerType.MCU_INFO pInfo, string ActionName, ManagerType.WriterInformationStruct device, bool DownloadFlag = false, Action<int> action = null)
            {
                try
                {
                    int iRet = -1;
                    Task.Factory.StartNew(() =>
                    {
                        iRet = ExecuteWriterAction(ref pInfo, ActionName, ref device, DownloadFlag);
                    }).ContinueWith(t =>
                    {
                        if(action != null)
                        {
                            action(iRet);
                        }
                    });
                }
                catch (Exception e)
                {
                    this.IsBusy = false;
                    Console.WriteLine("ExecuteWriterAction-->" + e.StackTrace);
                }
            }

            /// <summary>
            /// The language falls back first to currentLanguage, then to "English". For example,
            /// passing "" while currentLanguage is "Simplified Chinese" looks the code up in
            /// "Simplified Chinese".
            /// </summary>
            public string GetLastErrorMessage(int ErrorCode, string language = "")
            {
                string lang = string.IsNullOrEmpty(language) ? currentLanguage : language;
                if (string.IsNullOrEmpty(lang))
                    lang = "English";
                char[] CH_Buf = new char[2048];
                CH_Buf[0] = '\0';
                WMD_GetLastErrorMsg(ErrorCode, lang, CH_Buf, CH_Buf.Length);
                return (new String(CH_Buf)).TrimEnd('\0');
            }
            /// <summary>
            /// Uses the same language fallback and 2048-char buffer as GetLastErrorMessage, but
            /// looks up a message key instead of an error code.
            /// </summary>
            public string GetMessage(string MessageString, string language = "")
            {
                string lang = string.IsNullOrEmpty(language) ? currentLanguage : language;
                if (string.IsNullOrEmpty(lang))
                    lang = "English";
                char[] CH_Buf = new char[2048];

                WMD_GetMessage(MessageString, lang, CH_Buf, CH_Buf.Length);
                return (new String(CH_Buf)).TrimEnd('\0');
            }


            /// <summary>
            /// This does not take the busy flag. The answer rests entirely on WMD_UpdateFirmware
            /// returning 0x00012014; any other code gives false.
            /// </summary>
            public bool IsNeedUpdateFirmware(ref ManagerType.MCU_INFO pInfo, ref ManagerType.WriterInformationStruct device)
            {
                bool isRet = false;
                // The device type must share a bit with 0x00037800. For example, 0x800 &
                // 0x00037800 = 0x800 passes, while 0x100 & 0x00037800 = 0 goes to the else branch.
                if ((0x00037800 & (int)device.DeviceType) != 0)
                {
                    if ((pInfo.InfoType != ManagerType.MCU_DATA_TYPE.MCU_DATA_BYTE) && (pInfo.MCU_Info != IntPtr.Zero))
                    {
                        var ret = WMD_UpdateFirmware(ref device, ref pInfo);
                        isRet = ret == 0x00012014;
                    }
                }
                else
                {
                    Console.WriteLine("ExecuteWriterAction: Writer not match,DeviceType=" + device.DeviceType);
                }
                return isRet;
            }
            public int UpdateFirmware(ManagerType.MCU_INFO pMCU_Info, ManagerType.WriterInformationStruct device)
            {
                int iRet = -1;
                // TryEnterBusy is last in the && chain, so the flag is claimed only after the MCU
                // and device checks pass. A failed check therefore never leaves IsBusy set. Unlike
                // the asynchronous overload, this path has no device-type mask test.
                if ((pMCU_Info.InfoType != ManagerType.MCU_DATA_TYPE.MCU_DATA_BYTE) && (pMCU_Info.MCU_Info != IntPtr.Zero) && (device.DeviceType != ManagerType.DeviceEnumType.em_Unknown) && TryEnterBusy())
                {
                    this.IsBusy = true;
                    iRet = WMD_UpdateFirmware(ref device, ref pMCU_Info);
                    this.IsBusy = false;
                }
                return iRet;
            }
            public void UpdateFirmware(ManagerType.MCU_INFO pMCU_Info, ManagerType.WriterInformationStruct device, Action<int> action = null)
            {
                try
                {
                    int ret = -1;
                    // MCU info that cannot be passed to the native update (raw bytes or a null
                    // pointer) switches to updating from a firmware file in HSystem\WriterFW.
                    if ((pMCU_Info.InfoType == ManagerType.MCU_DATA_TYPE.MCU_DATA_BYTE) || (pMCU_Info.MCU_Info == IntPtr.Zero))
                    {
                        if (fwPath.Length == 0)
                        {
                            string folderPath = AppDomain.CurrentDomain.BaseDirectory + "HSystem\\WriterFW\\";
                            // If the folder does not exist, GetFiles throws. The outer catch logs
                            // it, and no task is started, so the callback is never called.
                            string[] fw_files = Directory.GetFiles(folderPath, "eWriterPro_????.hex");
                            List<string> fw_list = new List<string>(fw_files);
                            fw_list.Sort();
                            // The list is walked from the end of its sorted order, so the last
                            // name is tried first. For example, with eWriterPro_0102.hex and
                            // eWriterPro_0105.hex, the second one wins.
                            for (int t = fw_list.Count - 1; t >= 0; t--)
                            {
                                string s = fw_list[t].Substring(fw_list[t].LastIndexOf("\\") + 1);
                                // The folder part is cut off at the last backslash, so underscores
                                // in directory names do not count. Only file names with exactly
                                // one underscore qualify. If none qualifies, fwPath stays empty
                                // and no file update is attempted.
                                if (s.IndexOf("_") == s.LastIndexOf("_"))
                                {
                                    fwPath = fw_list[t];
                                    break;
                                }
                            }
                        }

                        Console.WriteLine("fw=" + fwPath);
                    }


                    Task.Factory.StartNew(() =>
                    {
                        if (TryEnterBusy())
                        {
                            this.IsBusy = true;

                            // Devices outside the 0x00037800 mask are skipped silently, and the
                            // callback receives -1.
                            if ((0x00037800 & (int)device.DeviceType) != 0)
                            {
                                if ((pMCU_Info.InfoType != ManagerType.MCU_DATA_TYPE.MCU_DATA_BYTE) && (pMCU_Info.MCU_Info != IntPtr.Zero))
                                {
                                    ret = WMD_UpdateFirmware(ref device, ref pMCU_Info);
                                }
                                else if (fwPath.Length > 0)
                                {
                                    // The device's own DeviceType is passed as the target type for
                                    // the file-based update.
                                    ret = WMD_UpdateFirmwareEx(ref device, fwPath, device.DeviceType);
                                }
                            }
                            this.IsBusy = false;
                        }
                    }).ContinueWith(t =>
                    {
                        // ret is shared with the task above. It stays -1 if the busy flag was
                        // taken, the type did not match, or no firmware file was found.
                        if(action != null)
                        {
                            action(ret);
                        }
                    });
                }
                catch (Exception e)
                {
                    this.IsBusy = false;
                    Console.WriteLine("UpdateFirmware-->" + e.StackTrace);
                }

            }

            #endregion

            /// <summary>
            /// Builds "name version" text. A major version of 0 shows as "----". Otherwise the
            /// major version is padded to at least four hex digits, and a non-zero minor version
            /// adds "_" and two hex digits. For example, major 0x0102 with minor 5 gives "FW
            /// 0102_05", and minor 0 gives "FW 0102". A record with type 0, a null handle or no
            /// firmware name gives "".
            /// </summary>
            public static string GetWriterFW(ManagerType.WriterInformationStruct w)
            {
                string fw = "";
                if ((int)w.DeviceType != 0 && w.DeviceHandle != IntPtr.Zero && !string.IsNullOrEmpty(w.FirmwareName))
                {
                    fw = w.FirmwareName;
                    if (w.FirmwareMajorVersion == 0)
                    {
                        fw += " ----";
                    }
                    else
                    {
                        fw += " " + w.FirmwareMajorVersion.ToString("X4");
                        if (w.FirmwareMinorVersion != 0)
                        {
                            fw += "_" + w.FirmwareMinorVersion.ToString("X2");
                        }
                    }
                }
                return fw;
            }
            /// <summary>
            /// The checks need a device name, not a firmware name. Bytes are printed in unpadded
            /// decimal with a dash after every fourth byte except the last. For example,
            /// {1,2,3,4,5,6,7,8} becomes "1234-5678", and a byte 255 adds three digits. An ID of
            /// all zero bytes, or of length 0, shows "----". An ID of all 0xFF bytes shows the
            /// fixed all-zero groups.
            /// </summary>
            public static string GetWriterIDStr(ManagerType.WriterInformationStruct w)
            {
                string strID = "";
                if ((int)w.DeviceType != 0 && w.DeviceHandle != IntPtr.Zero && !string.IsNullOrEmpty(w.DeviceName))
                {
                    int cntZero = 0;
                    int cntFF = 0;
                    for (int i = 0; i < w.DeviceID.Length; i++)
                    {
                        if (w.DeviceID[i] == 0)
                            cntZero++;
                        if (255 == w.DeviceID[i])
                            cntFF++;
                    }
                    if (cntZero == w.DeviceID.Length)
                    {
                        strID = "----";
                    }
                    else if (cntFF == w.DeviceID.Length)
                    {
                        strID = "0000-0000-0000-0000-0000";
                    }
                    else
                    {
                        for (int i = 0; i < w.DeviceID.Length; i++)
                        {
                            strID += w.DeviceID[i].ToString();
                            if (i > 0 && i < w.DeviceID.Length - 1 && (i + 1) % 4 == 0)
                                strID += "-";
                        }
                    }
                }
                return strID;
            }
        }
    }
}

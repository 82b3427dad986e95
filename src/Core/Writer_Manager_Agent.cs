/*
 * Wraps the native WriterManager library through P/Invoke, giving the rest of the program one
 * shared agent for starting the library, listing connected writers, running named writer actions,
 * updating writer firmware and fetching localized error and notice text. Native calls that act on
 * a writer are serialized by the IsBusy flag. TryEnterBusy claims it under a lock, the method
 * clears it once the native call returns, and a caller that finds it taken gets -1 at once instead
 * of waiting. The asynchronous overloads run the same logic on a thread-pool task and hand the
 * result code to an Action<int> callback from a continuation. Writer lists come back as
 * WriterInfoModel items sorted by Name, and the static helpers turn a writer's firmware fields and
 * ID into display strings.
 */
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UICoreFramework.Util;

namespace HOPE5000.Core
{
    /// <summary>
    /// Writer Menager介面
    /// </summary>
    public class Writer_Manager_Agent : Singleton<Writer_Manager_Agent>
    {
        /// <summary>
        /// Shared busy flag for the native writer operations. It is set only through TryEnterBusy
        /// but cleared by plain assignment in each operation once its native call returns, and
        /// since it is public it can be read or reset from outside.
        /// </summary>
        public bool IsBusy = false;

        /// <summary>
        /// Private lock used only by TryEnterBusy to make the test-and-set of IsBusy atomic.
        /// </summary>
        private readonly object busyLock = new object();

        /// <summary>
        /// Checks and sets IsBusy in one step, so two threads cannot both pass the check.
        /// </summary>
        private bool TryEnterBusy()
        {
            lock (busyLock)
            {
                if (IsBusy)
                    return false;
                IsBusy = true;
                return true;
            }
        }

        /// <summary>
        /// The group writer types (GangWriter8_8 | GangWriter00_8 | GangWriter00_32 | GangWriter00_Others),
        /// passed to GroupWriter.InitialGroupWriter as the writer types to serve.
        /// </summary>
        public const uint WM_GROUPWRITER_NOTIFY = 0x14804;

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr GetModuleHandle(string strModuleName);

        /// <summary>
        /// 初始化Writer Manager
        /// </summary>
        /// <param name="pMessageHwnd">WndProc件的handle</param>
        /// <param name="pInstanceHandle">Win32執行個體的handle</param>
        /// <param name="strAccountName">帳號名稱</param>
        /// <param name="nAccountPassword">密碼數值</param>
        /// <returns>傳回的值如下: (OK : 0, Failure : -1) </returns>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int WMD_InitialWriterManager(IntPtr pMessageHwnd, System.IntPtr pInstanceHandle,
            string strAccountName, uint nAccountPassword);

        /// <summary>
        /// 初始化Writer Manager
        /// </summary>
        /// <param name="pMessageHwnd">WndProc件的handle</param>
        /// <param name="pInstanceHandle">Win32執行個體的handle</param>
        /// <param name="strAccountName">帳號名稱</param>
        /// <param name="nAccountPassword">密碼數值</param>
        /// <returns>傳回的值如下: (OK : 0, Failure : -1) </returns>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int WMD_InitialWriterManagerEx(IntPtr pMessageHwnd, System.IntPtr pInstanceHandle,
         string strAccountName, uint nAccountPassword);

        /// <summary>
        /// 取得支援的Writer
        /// </summary>
        /// <param name="pMCU_Info">支援的MCU資訊</param>
        /// <returns>傳回的值如下: (OK : > 0, OK & Writer Not Found : 0, Failure : 0xFFFFFFFF)</returns>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static uint WMD_GetSupportWriters(ref ManagerType.MCU_INFO pMCU_Info);


        /// <summary>
        /// 取得Writer的資訊
        /// </summary>
        /// <param name="nWriterType">Writer類型</param>
        /// <param name="pWriter_info">存放Writer Info的陣列</param>
        /// <returns>傳回的值如下: (OK : > 0, OK & Writer Not Found :  0, Failure : -1)</returns>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int WMD_GetWriterInformation(uint nWriterType, [In, Out]ManagerType.WriterInformationStruct[] pWriter_info);

        /// <summary>
        /// Update Writer Firmware Extended
        /// </summary>
        /// <param name="pWriterInfo">選擇的Writer資訊</param>
        /// <param name="strFirmwarePath">WriterFirmware完整路徑</param>
        /// <param name="nTargetDeviceType">Writer類型</param>
        /// <returns>傳回的值如下: (OK : 73748, Failure : -1)</returns>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static int WMD_UpdateFirmwareEx(ref ManagerType.WriterInformationStruct pWriterInfo, string strFirmwarePath, ManagerType.DeviceEnumType nTargetDeviceType);

        /// <summary>
        /// Update Writer Firmware
        /// </summary>
        /// <param name="pWriterInfo">選擇的Writer資訊</param>
        /// <param name="pMCU_Info">選擇的MCU資訊</param>
        /// <returns>傳回的值如下: (OK : 73748, Failure : -1)</returns>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public extern static int WMD_UpdateFirmware(ref ManagerType.WriterInformationStruct pWriterInfo, ref ManagerType.MCU_INFO pMCU_Info);

        /// <summary>
        /// 执行Writer Action
        /// </summary>
        /// <param name="pWriterInfo">Writer資料</param>
        /// <param name="ActionName">Action名字</param>
        /// <param name="pMCU_Info">MCU資訊</param>
        /// <param name="DownloadFlag">隨InitialMCU動作使用，不須使用</param>
        /// <returns>傳回的值如下: (OK : WriterManager Error Code, Failure : WriterManager Error Code)</returns>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int WMD_ExecuteWriterAction(ref ManagerType.WriterInformationStruct pWriterInfo, string ActionName, ref ManagerType.MCU_INFO pMCU_Info, bool DownloadFlag);


        /// <summary>
        /// Extended action call used by the four-argument ExecuteWriterAction. It takes an input
        /// string with its length in characters and fills the caller's char buffer with a
        /// null-terminated result string.
        /// </summary>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
        CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static int WMD_ExecuteWriterActionEx(ref ManagerType.WriterInformationStruct pWriterInfo, string ActionName, string inParam, UInt32 inParamBufferSize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] outParam, UInt32 outParamBufferSize);

        /// <summary>
        /// 取得Writer Manager錯誤資訊
        /// </summary>
        /// <param name="ErrorCode">Writer Manager ErrorCode</param>
        /// <param name="LangArea">語言</param>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static void WMD_GetLastErrorMsg(int ErrorCode, string LangArea, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] ErrorMessage, int MessageBufferLength);


        /// <summary>
        /// WMD_GetMessage
        /// </summary>
        /// <param name="MessageString">String</param>
        /// <param name="LangArea">Language</param>
        [DllImport(@"HSystem\WriterManager.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode,
          CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern static void WMD_GetMessage(string MessageString, string LangArea, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] char[] OutMessage, int MessageBufferLength);


        /// <summary>
        /// Writer ID
        /// </summary>
        public byte[] WriterID { get; set; }
        /// <summary>
        /// Starts the native library with a synchronous call and returns true only when that call
        /// returns 0. On success it repeats the call on a background task with a nonzero fourth
        /// argument and then invokes the optional callback. The callback therefore never runs when
        /// the first call fails, and the boolean result says nothing about the second call.
        /// </summary>
        public bool InitialWriterManager(IntPtr MessageHwnd, Action action = null)
        {
            // No Win32 instance handle is supplied; both native calls receive IntPtr.Zero.
            IntPtr instance = IntPtr.Zero;
            int result = WMD_InitialWriterManager(MessageHwnd, instance, "ALRORIX_HOPE_20250904", 0);
            if (result == 0)
            {
                // The result of this second call is discarded, and because ContinueWith is
                // registered without options the callback runs even if the task faults.
                Task.Factory.StartNew(() =>
                {
                    WMD_InitialWriterManager(MessageHwnd, instance, "ALRORIX_HOPE_20250904", 0X00037A69);
                }).ContinueWith(t =>
                {
                    if (action != null)
                    {
                        action();
                    }
                });
            }
            // Only the first call's outcome is logged.
            string msg = "InitialWriterManager " + (result == 0 ? "OK" : "fail");
            Console.WriteLine(msg);

            return result == 0;
        }


        /// <summary>
        /// 查询支持的和已连接的设备
        /// mcu信息不存在，则不查询
        /// </summary>
        /// <param name="mcuInfoNBit"></param>
        /// <param name="isCheckDeviceSubType"></param>
        /// <returns></returns>
        public List<WriterInfoModel> GetSupportAndConnectedDevice(MCU_INFO_NBIT mcuInfoNBit, bool isCheckDeviceSubType = false)
        {
            // Returns an empty list, without any native call, when mcuName is null or empty;
            // otherwise the supported writer types for the MCU decide which connected writers are
            // queried.
            List<WriterInfoModel> d = new List<WriterInfoModel>();
            if (!string.IsNullOrEmpty(mcuInfoNBit.mcuName))
            {
                // The value returned here is passed on unchanged as the writer-type argument of
                // WMD_GetWriterInformation.
                uint supportTypes = WMD_GetSupportWriters(ref mcuInfoNBit.pInfo);
                if (supportTypes > 0)  //1.查询支持的writer类型
                {
                    //2  查询writer,获取writer的数量
                    var writerInfos = new ManagerType.WriterInformationStruct[20];
                    // The native call fills the 20-entry array in place, as marked [In, Out], and
                    // returns the count filled; 0 (no writer found) and -1 (failure) both skip the
                    // loop and leave the list empty.
                    int num = WMD_GetWriterInformation(supportTypes, writerInfos);
                    if (num > 0)
                    {
                        for (int i = 0; i < num; i++)
                        {
                            var device = new WriterInfoModel(writerInfos[i], true);
                            // With isCheckDeviceSubType set, only em_StandardFW writers are kept.
                            if (!isCheckDeviceSubType || (isCheckDeviceSubType && writerInfos[i].DeviceSubType == ManagerType.DeviceEnumSubType.em_StandardFW))
                            {
                                d.Add(device);
                            }
                        }
                        // Orders by Name with string.CompareTo, placing null names before non-null
                        // ones and treating two nulls as equal; for names "B", null and "A" the
                        // result is null, "A", "B".
                        d.Sort((x, y) => { return x.Name != null || y.Name != null ? (x.Name != null ? ((y.Name != null) ? x.Name.CompareTo(y.Name) : 1) : -1) : 0; });
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// 查询支持的和已连接的设备, 过滤掉支持设备中 em_StandardFW 子类型的，仅查直接连接设备
        /// </summary>
        /// <param name="onlyOtherDevice"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        public List<WriterInfoModel> GetSupportAndConnectedDevice(bool onlyOtherDevice = false, UInt32 types = 0X37A69)
        {
            List<WriterInfoModel> d = new List<WriterInfoModel>();
            // A types value of 0 returns an empty list without a native call. No MCU information
            // is consulted here, and the default mask is the same value that IsNeedUpdateFirmware
            // and UpdateFirmware test device types against.
            if (types > 0)  
            {
                var writerInfos = new ManagerType.WriterInformationStruct[20];
                // Same fill-in-place query as the MCU-based overload, but the writer types come
                // straight from the caller.
                int num = WMD_GetWriterInformation(types, writerInfos);
                if (num > 0)
                {
                    for (int i = 0; i < num; i++)
                    {
                        // With onlyOtherDevice set, em_StandardFW and em_eLink8_Lite writers are
                        // dropped.
                        if (!onlyOtherDevice || (onlyOtherDevice && writerInfos[i].DeviceSubType != ManagerType.DeviceEnumSubType.em_StandardFW 
                             && writerInfos[i].DeviceSubType != ManagerType.DeviceEnumSubType.em_eLink8_Lite))
                        {
                            var device = new WriterInfoModel(writerInfos[i], true);
                            d.Add(device);
                        }
                    }
                    // Same null-first Name ordering as the MCU-based overload.
                    d.Sort((x, y) => { return x.Name != null || y.Name != null ? (x.Name != null ? ((y.Name != null) ? x.Name.CompareTo(y.Name) : 1) : -1) : 0; });
                }
            }
            return d;
        }


        /// <summary>
        /// 执行writer的action,同步（加信号量）,外部调用异步
        /// </summary>
        /// <param name="pInfo">MCU资讯</param>
        /// <param name="ActionName">操作名称 新增eWriterPro相关Action: 
        /// 查询DC5.1 8路和8路-Lite：ReadISPKeyCount； 
        /// 清空DC5.1 8路和8路-Lite：ResetWriterFlash； 
        /// 读取DC5.1 8路和8路-Lite：ReadWriterFlash；   
        /// 烧录DC5.1 8路和8路-Lite：ProgramWriterFlash；   
        /// 拷贝DC5.1 8路和8路-Lite：CopyWriterFlash</param>
        /// <param name="device">writer相关信息</param>
        /// <param name="DownloadFlag">No use</param>
        public int ExecuteWriterAction(ref ManagerType.MCU_INFO pInfo, string ActionName, ref ManagerType.WriterInformationStruct device,bool DownloadFlag = false)
        {
            // Callers see -1 when the agent is busy or the MCU information is missing; otherwise
            // the native return code is passed through.
            int iRet = -1;
            // Does not wait for a running operation: when another call holds the busy flag this
            // returns -1 at once and the native library is not touched.
            if (TryEnterBusy())
            {
                // The native action needs MCU information of a real type with a non-null MCU_Info
                // pointer; otherwise only a message is logged and -1 is returned.
                if (pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE && pInfo.MCU_Info != IntPtr.Zero)
                  iRet = WMD_ExecuteWriterAction(ref device, ActionName, ref pInfo, DownloadFlag);
                else
                    Console.WriteLine("ExecuteWriterAction: Writer not match,DeviceType=" + device.DeviceType);

                // Releases the flag so the next operation can claim it.
                IsBusy = false;
            }
            return iRet;
        }


        /// <summary>
        /// 执行writer的action eWriterPro相关Action: 
        /// 清空DC5.1 8路和8路-Lite：ResetWriterFlash； 
        /// 读取DC5.1 8路和8路-Lite：ReadWriterFlash；   
        /// 清除：ClearWriterFlash
        /// </summary>
        /// <param name="device">writer相关信息</param>
        /// <param name="ActionName">操作名称</param>
        /// <param name="inParam">输入参数</param>
        /// <param name="outParam">输出参数</param>
        public int ExecuteWriterAction(ref ManagerType.WriterInformationStruct device, string ActionName,string inParam, out string outParam)
        {            
            // Returns -1 and an empty outParam when busy, when the handle is zero or the action
            // name is not accepted, or when the call throws before a result is stored.
            int iRet = -1;
            string outStr = "";
            if (TryEnterBusy())
            {
                // Only a writer with a nonzero DeviceHandle and one of the three listed action
                // names, matched exactly and case-sensitively, is passed to the native extended
                // action.
                if (device.DeviceHandle != IntPtr.Zero 
                    && ( ActionName == "ResetWriterFlash" || ActionName == "ReadWriterFlash" || ActionName == "ClearWriterFlash"))
                {
                    try
                    {
                        // Fixed 2048-character output buffer; zeroing the first character makes
                        // the result an empty string if the native side writes nothing.
                        char[] outParamBuffer = new char[2048];
                        outParamBuffer[0] = (char)0;
                        // A null input becomes "" so its Length can be passed as the input size.
                        string inParamBuf = string.IsNullOrEmpty(inParam) ? "" : inParam;                        
                        // Both sizes are passed in characters, not bytes: an input "AB" sends 2,
                        // and the output size is 2048.
                        iRet = WMD_ExecuteWriterActionEx(ref device, ActionName, inParamBuf, (uint)inParamBuf.Length, outParamBuffer, (uint)outParamBuffer.Length);
                        string tmp = new string(outParamBuffer);
                        // new string includes all 2048 characters, so only trailing nulls are
                        // trimmed; a buffer holding "OK" followed by zeros yields "OK".
                        outStr = tmp.TrimEnd(new char[] { '\0' });
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are only logged; iRet keeps whatever it held and outParam
                        // receives the text gathered so far.
                        Console.WriteLine("ExecuteWriterActionEx-->" + ex.StackTrace);
                    }

                }
                else
                    Console.WriteLine("ExecuteWriterActionEx: Writer error or action error");

                IsBusy = false;
            }
            // outParam is assigned on every path, as an out parameter requires.
            outParam = outStr;
            return iRet;
        }

        /// <summary>
        /// 执行writer的action,异步(加信号量)
        /// </summary>
        /// <param name="pInfo">MCU_INFO（读回来的为NULL）</param>
        /// <param name="ActionName">操作名称</param>
        /// <param name="device">writer相关信息</param>
        /// <param name="DownloadFlag">No use</param>
        /// <param name="action">回调委托</param>
        public void ExecuteWriterAction(ManagerType.MCU_INFO pInfo, string ActionName, ManagerType.WriterInformationStruct device, bool DownloadFlag = false,Action<int> action = null)
        {
            try
            {
                // iRet is captured by both lambdas: the task writes it and the continuation reads
                // it after the task has finished.
                int iRet = -1;
                Task.Factory.StartNew(() =>
                {
                    // Runs the synchronous overload, so its busy and MCU checks apply and the
                    // callback receives -1 in the same cases.
                    iRet = ExecuteWriterAction(ref pInfo, ActionName, ref device, DownloadFlag);
                }).ContinueWith(t =>
                {
                    if (action != null)
                    {
                        action(iRet);
                    }
                });
            }
            catch (Exception e)
            {
                IsBusy = false;
                Console.WriteLine("ExecuteWriterAction-->" + e.StackTrace);
            }
        }

        /// <summary>
        /// 獲取錯誤訊息
        /// </summary>
        /// <param name="ErrorCode">WritrManager函式返回的ErrorCode</param>
        /// <returns></returns>
        public string GetLastErrorMessage(int ErrorCode,string language="")
        {
            // The language falls back from the argument to currentLanguage and then to "English"
            // when both are empty.
            string currLanguage = string.IsNullOrEmpty(language) ? currentLanguage : language;
            if(string.IsNullOrEmpty(currLanguage))
            {
                currLanguage ="English";
            }
            // 2048-character buffer whose length, in characters, is passed to the native call;
            // trailing nulls are trimmed from the result.
            char[] outMsgBuffer = new char[2048];
            outMsgBuffer[0] = (char)0;
            WMD_GetLastErrorMsg(ErrorCode, currLanguage, outMsgBuffer, outMsgBuffer.Length);
            string tmp = new string(outMsgBuffer);

            return tmp.TrimEnd(new char[] { '\0' });
        }


        /// <summary>
        /// 获取各种通知消息
        /// </summary>
        /// <param name="MessageString"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public string GetMessage(string MessageString, string language = "")
        {
            // Same language fallback as GetLastErrorMessage.
            string currLanguage = string.IsNullOrEmpty(language) ? currentLanguage : language;
            if (string.IsNullOrEmpty(currLanguage))
            {
                currLanguage = "English";
            }
            char[] outMsgBuffer = new char[2048];
            // The freshly allocated buffer is zero-filled, so a buffer the native side leaves
            // unwritten yields an empty string after trimming.
            WMD_GetMessage(MessageString, currLanguage, outMsgBuffer, outMsgBuffer.Length);
            string tmp = new string(outMsgBuffer);

            return tmp.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Default language name used by GetLastErrorMessage and GetMessage when no language
        /// argument is given.
        /// </summary>
        public string currentLanguage = "Simplified Chinese";
        /// <summary>
        /// Returns true only when the device type matches the 0x37A69 mask, the MCU information is
        /// present and WMD_UpdateFirmware returns ErrorCode.SW_WARNING_UPDATE_FIRMWARE. The check
        /// is made by calling WMD_UpdateFirmware itself, without taking the busy flag.
        /// </summary>
        public bool IsNeedUpdateFirmware(ref ManagerType.MCU_INFO pInfo ,ref ManagerType.WriterInformationStruct device)
        {
            bool ret = false;            
            int val = 0X37A69; //eWriterPro 特殊处理，为了设备可以固件升级
            int v = (int)device.DeviceType;
            // Any shared bit counts as a match: a DeviceType of 1 matches because bit 0 is set in
            // 0x37A69, while a DeviceType of 2 does not.
            bool match = (val & v) != 0;
            if (match)
            {
                if (pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE && pInfo.MCU_Info != IntPtr.Zero)                
                    ret = WMD_UpdateFirmware(ref device, ref pInfo) == ErrorCode.SW_WARNING_UPDATE_FIRMWARE; 
                
            }
            else
                Console.WriteLine("ExecuteWriterAction: Writer not match,DeviceType=" + device.DeviceType);
            
            return ret;
        }


        /// <summary>
        /// 同步升级固件
        /// </summary>
        /// <param name="device">选中编程器</param>
        public int UpdateFirmware(ManagerType.MCU_INFO pMCU_Info, ManagerType.WriterInformationStruct device)
        {
            // Returns -1 when busy, when MCU information is missing, or when the writer type is
            // em_NoWriter; otherwise returns the native return code.
            int iRet = -1;
            if (!IsBusy)
            {
                if (pMCU_Info.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE && pMCU_Info.MCU_Info != IntPtr.Zero)
                {
                    // The && short-circuit checks em_NoWriter before TryEnterBusy, so a missing
                    // writer never claims the flag.
                    if(device.DeviceType!= ManagerType.DeviceEnumType.em_NoWriter && TryEnterBusy())
                    {
                        iRet = WMD_UpdateFirmware(ref device, ref pMCU_Info);                       
                        IsBusy = false;
                    }
                }
            }
            return iRet;
        }


        /// <summary>
        /// 异步升级固件
        /// </summary>
        /// <param name="device">选中编程器</param>
        /// <param name="action">回调函数</param>
        public void UpdateFirmware(ManagerType.MCU_INFO pMCU_Info, ManagerType.WriterInformationStruct device, Action<int> action = null)
        {
            try
            {
                // ret is shared between the task and the continuation and stays -1 when no update
                // call is made.
                int ret = -1;
                // Without MCU information the update must come from a firmware file, so one is
                // looked up here on the calling thread before the task starts.
                if (pMCU_Info.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_NONE || pMCU_Info.MCU_Info == IntPtr.Zero)
                {
                    // fwPath is searched only while it is empty; once a file is found, later calls
                    // reuse it.
                    if(fwPath.Length == 0)
                    {
                        string strWriterFWroot = System.AppDomain.CurrentDomain.BaseDirectory + @"HSystem\WriterFW\";
                        // GetFiles throws if the folder is missing. That exception reaches the
                        // catch below, which logs it, and the callback is then never invoked.
                        var strWriterFW = Directory.GetFiles(strWriterFWroot, "eWriterPro_????.hex");
                        List<string> lstWriterFW = new List<string>(strWriterFW);
                        // After sorting, the loop walks from the end, so it picks the last name in
                        // sort order: of eWriterPro_0102.hex and eWriterPro_0105.hex it takes
                        // eWriterPro_0105.hex.
                        lstWriterFW.Sort();

                        for (int i = lstWriterFW.Count - 1; i >= 0; i--)
                        {
                            string fw = lstWriterFW[i].Substring(lstWriterFW[i].LastIndexOf(@"\") + 1);
                            // Equal first and last underscore positions mean the file name holds
                            // exactly one underscore; names with more are skipped.
                            if (fw.IndexOf("_") == fw.LastIndexOf("_"))
                            {
                                fwPath = lstWriterFW[i];
                                break;
                            }                                
                        }                        
                    }
                    
                    // fwPath is still empty here when no file qualified.
                    Console.WriteLine("fw=" + fwPath);
                }

                Task.Factory.StartNew(() =>
                {
                    // If the flag is already held, nothing is sent and the callback receives -1.
                    if (TryEnterBusy())
                    {
                        int val = 0X37A69; //eWriterPro 特殊处理，为了设备可以固件升级
                        int v = (int)device.DeviceType; 
                        bool match = (val & v) != 0;
                        if (match)
                        {
                            // MCU information takes priority. The file path is used only when MCU
                            // information is absent and a file was found, with the device's own
                            // type as the target; otherwise ret stays -1.
                            if (pMCU_Info.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE && pMCU_Info.MCU_Info != IntPtr.Zero)
                                ret = WMD_UpdateFirmware(ref device, ref pMCU_Info);
                            else if(fwPath.Length>0)
                                ret = WMD_UpdateFirmwareEx(ref device, fwPath, device.DeviceType);
                        }

                        // Cleared inside the TryEnterBusy branch, so a task that could not claim
                        // the flag does not release another operation's hold.
                        IsBusy = false;
                    }
                }).ContinueWith(t =>
                {
                    if (action != null)
                    {
                        // Called from the continuation after the task ends, with -1 for the busy,
                        // mismatched or missing-input cases.
                        action(ret);
                    }
                });
            }
            catch (Exception e)
            {
                IsBusy = false;
                Console.WriteLine("UpdateFirmware-->" + e.StackTrace);
            }
        }

        /// <summary>
        /// 获取writer固件信息
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public static string GetWriterFW(ManagerType.WriterInformationStruct w)
        {
            // Falls back to "??? N/A" unless the writer is real, has a nonzero handle and reports
            // a firmware name.
            string result = "??? N/A";
            if (w.DeviceType != ManagerType.DeviceEnumType.em_NoWriter && w.DeviceHandle != IntPtr.Zero && !string.IsNullOrEmpty(w.FirmwareName))
            {
                result = w.FirmwareName;
                // Versions are appended in hex: name "FW" with major 0x12 and minor 3 gives "FW
                // 0012_03", minor 0 gives "FW 0012", and major 0 gives "FW N/A".
                if (w.FirmwareMajorVersion == 0)
                    result += " N/A";
                else
                {
                    result += " " + w.FirmwareMajorVersion.ToString("X4");
                    if (w.FirmwareMinorVersion != 0)
                        result += "_" + w.FirmwareMinorVersion.ToString("X2");
                }
            }
            return result;
        }


        /// <summary>
        /// 获取writerID号
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public static string GetWriterIDStr(ManagerType.WriterInformationStruct w)
        {
            // Returns "N/A" unless the writer is real, has a nonzero handle and reports a device
            // name.
            string result = "N/A";
            if (w.DeviceType != ManagerType.DeviceEnumType.em_NoWriter && w.DeviceHandle != IntPtr.Zero && !string.IsNullOrEmpty(w.DeviceName))
            {
                result = "";
                // Each DeviceID element is appended in its ToString form, with no padding.
                for (int i = 0; i < w.DeviceID.Length; i++)
                {
                    result += w.DeviceID[i].ToString();
                    // A dash follows every fourth element except the last: eight elements 1 to 8
                    // give "1234-5678".
                    if (i > 0 && i < (w.DeviceID.Length - 1) && 0 == (i + 1) % 4)
                        result += "-";
                }
            }
            return result;
        }

        /// <summary>
        /// Firmware file path cached across calls to the asynchronous UpdateFirmware; the shown
        /// code never clears it.
        /// </summary>
        string fwPath = "";
    }
}

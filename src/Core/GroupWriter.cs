/*
 * Wraps a native writer library through P/Invoke and exposes one shared instance.
 * InitialGroupWriter checks the writer type against a bitmask, loads the library with a window
 * handle, logs its version and enumerates the writers. GetSupportAndConnectedDevice copies the
 * native writer records into models sorted by name, and UpdateDevice stores that list in
 * DeviceList. UpdateFirmware sends the last firmware file, in sorted order, from a local folder to
 * one writer, and IsBusy keeps a second update from starting while one runs.
 */
using HOPE5000.Model;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UICoreFramework.Util;

namespace HOPE5000.Core
{

    public class GroupWriter : Singleton<GroupWriter>
    {
        #region variable
        /// <summary>
        /// Sets the size of the version buffer, both in the marshalling attribute and in the array
        /// that InitialGroupWriter allocates.
        /// </summary>
        public const int MAX_PATH = 260;
        public List<WriterInfoModel> DeviceList = new List<WriterInfoModel>();

        /// <summary>
        /// True only while UpdateFirmware is running; a call that finds it set returns -1 and does
        /// not start a second update.
        /// </summary>
        public bool IsBusy;
        #endregion

        #region device
        [DllImport("HSystem\\Writers\\GroupWriters.dll", EntryPoint = "GWD_InitDll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static uint GWD_InitDll(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = MAX_PATH)] byte[] DllVersion,
            IntPtr pMessageHwnd);

        [DllImport("HSystem\\Writers\\GroupWriters.dll", EntryPoint = "GWD_EnumWriters", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static int GWD_EnumWriters();

        [DllImport("HSystem\\Writers\\GroupWriters.dll", EntryPoint = "GWD_OnDeviceChanged", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public extern static void GWD_OnDeviceChanged(IntPtr wparam, IntPtr lparam);
        #endregion

        #region Firmware
        [DllImport("HSystem\\Writers\\GroupWriters.dll", EntryPoint = "GWD_UpdateFirmware", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        extern static uint GWD_UpdateFirmware(ref ManagerType.WriterInformationStruct pWriterInfo
         , string strFirmwarePath);

        [DllImport("HSystem\\Writers\\GroupWriters.dll", EntryPoint = "GWD_GetWriterInformation", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static int GWD_GetWriterInformation([In, Out] ManagerType.WriterInformationStruct[] pWriter_info);
        #endregion

        /// <summary>
        /// / Initial GroupWriter
        /// </summary>
        /// <param name="MessageHwnd"></param>
        /// <param name="nWriterType"></param>
        public void InitialGroupWriter(IntPtr MessageHwnd, uint nWriterType)
        {
            // Bitmask checked against nWriterType; the library is set up only when the two share
            // at least one bit.
            uint mProgramDevice = 83972u;

            if ((uint)(mProgramDevice & nWriterType) != 0)      // check writer type is program device type
            {
                //use for get version of dll, byte[] --> string
                byte[] DllVersion = new byte[MAX_PATH];
                // The native call writes a zero-terminated ANSI version string into the buffer and
                // returns 0 on success.
                uint ret = GWD_InitDll(DllVersion, MessageHwnd);

                //byte[] --> string
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();

                // Looks for the first zero byte so the decoded version stops at the terminator;
                // when n is not positive, the whole 260-byte buffer is decoded.
                int n = Tool.IndexOf<byte>(DllVersion, (b) => { return b == 0x0; });
                string dllVersion = asciiEncoding.GetString(DllVersion, 0,
              (n > 0) ? n : DllVersion.Length);

                // Writers are enumerated only after the library reports a successful start.
                if (0u == ret)
                {
                    int nRet = GWD_EnumWriters();

                    if (nRet != 0)
                    {
                        Console.WriteLine("GWD_EnumWriters ret=" + nRet);
                    }
                }

                // Logs the decoded version on success, or otherwise the raw error code from
                // GWD_InitDll.
                Console.WriteLine(0u == ret ? "GWD_InitDll ok,dllVersion= " + dllVersion : "GWD_InitDll fail,err= " + ret);
            }
        }

        /// <summary>
        /// 取得外接支援的寫錄器
        /// </summary>
        /// <returns></returns>
        public List<WriterInfoModel> GetSupportAndConnectedDevice()
        {
            List<WriterInfoModel> mConnectedDevice = new List<WriterInfoModel>();
            // The native call fills at most these 20 slots and returns how many entries hold data.
            ManagerType.WriterInformationStruct[] WriterInfoArray = new ManagerType.WriterInformationStruct[20];
            int n = GWD_GetWriterInformation(WriterInfoArray);
            // A count of zero or less gives an empty list.
            if (n > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    WriterInfoModel model = new WriterInfoModel(WriterInfoArray[i], false);
                    mConnectedDevice.Add(model);
                }
                // Entries with a null Name come first, and the others follow string order; for
                // example null, "B" and "A" sort to null, "A", "B".
                mConnectedDevice.Sort((x, y) => {
                    if (x.Name == null && y.Name == null)
                        return 0;
                    else if (x.Name == null)
                        return -1;
                    else if (y.Name == null)
                        return 1;
                    else
                        return x.Name.CompareTo(y.Name);
                });
            }
            return mConnectedDevice;
        }

        /// <summary>
        /// / Update device info
        /// </summary>
        /// <returns></returns>
        public List<WriterInfoModel> UpdateDevice()
        {
            // Replaces the cached list with a new one and does not merge it with the previous
            // list.
            DeviceList = GetSupportAndConnectedDevice();
            return DeviceList;
        }

        /// <summary>
        ///更新Firmware
        /// </summary>
        /// <returns>-1 when busy or no firmware file is found, otherwise the writer's update result</returns>
        public int UpdateFirmware(ref ManagerType.WriterInformationStruct pWriterInfo)
        {
            // Stays -1 when the writer is busy or no firmware file is found.
            int ret = -1;
            if (!IsBusy)
            {
                IsBusy = true;

                List<string> FileList = GetFWFileList();
                if (FileList.Count > 0)
                {
                    // Takes the last file in sorted name order, which is the file whose name sorts
                    // highest.
                    var strFirmwarepath = FileList[FileList.Count - 1];
                    ret = (int)GWD_UpdateFirmware(ref pWriterInfo, strFirmwarepath);
                }
                IsBusy = false;
            }
            return ret;
        }

        /// <summary>
        /// Get local firmware file path
        /// </summary>
        /// <returns></returns>
        public static List<string> GetFWFileList()
        {
            // Builds the firmware folder path under the application's base directory;
            // Directory.GetFiles throws if the folder does not exist.
            string dirPath = AppDomain.CurrentDomain.BaseDirectory + @"HSystem\WriterFW\G-ICPB00540\";

            // Keeps only .hex files whose names begin with the folder's prefix and an underscore.
            List<string> FileList = new List<string>(System.IO.Directory.GetFiles(dirPath, "G-ICPB00540_*.hex"));
            FileList.Sort();
            return FileList;
        }
    }
}

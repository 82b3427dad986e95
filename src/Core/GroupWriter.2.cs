/*
 * Wraps the native GroupWriters.dll as a singleton. InitialGroupWriter initializes the DLL and
 * enumerates writers. GetSupportAndConnectedDevice turns the DLL's writer records into a
 * name-sorted WriterInfoModel list, and UpdateDevice stores that list in the shared DeviceList.
 * UpdateFirmware flashes one writer with the last hex file from GetFWFileList, and IsBusy blocks a
 * second update while one runs.
 */
using HOPE5000.Controller;
using HOPE5000.Model;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using UICoreFramework.Util;
using UICoreFramework.Win32;
using System.IO.Ports;

namespace HOPE5000.Core
{
    public class GroupWriter : Singleton<GroupWriter>
    {
        #region Impport
        public const int MAX_PATH = 260;
        [DllImport(@"HSystem\Writers\GroupWriters.dll",
         CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint GWD_InitDll([MarshalAs(UnmanagedType.LPArray, SizeConst = MAX_PATH)] byte[] DllVersion, IntPtr pMessageHwnd);

        [DllImport(@"HSystem\Writers\GroupWriters.dll",
         CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GWD_EnumWriters();

        [DllImport(@"HSystem\Writers\GroupWriters.dll",
         CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GWD_OnDeviceChanged(IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Unlike the other imports, this one marshals the firmware path as UTF-16; the writer
        /// record is passed by reference.
        /// </summary>
        [DllImport(@"HSystem\Writers\GroupWriters.dll",
         CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 GWD_UpdateFirmware(
            ref ManagerType.WriterInformationStruct pWriterInfo,
            string strFirmwarePath);

        /// <summary>
        /// The array is marshaled [In, Out], so records the DLL writes land in the caller's array;
        /// the return value is read as the number of filled entries.
        /// </summary>
        [DllImport(@"HSystem\Writers\GroupWriters.dll",
          CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 GWD_GetWriterInformation(
            [In, Out] ManagerType.WriterInformationStruct[] pWriter_info);
        #endregion

        public void InitialGroupWriter(IntPtr MessageHwnd, uint nWriterType)
        {
            // Bitmask tested against nWriterType; the DLL is initialized only when the two share
            // at least one bit, otherwise the method does nothing.
            uint tf = 0x14804;

            //處理Group writer
            if ((tf & nWriterType) > 0x0)
            {
                var bDllVersion = new byte[GroupWriter.MAX_PATH];
                UInt32 nCode = GWD_InitDll(bDllVersion, MessageHwnd);
                var ascii = new ASCIIEncoding();

                // The version text ends at the first zero byte; when that index is not positive,
                // the whole 260-byte buffer is decoded as ASCII.
                int zeroIndex = Tool.IndexOf(bDllVersion, b => b == 0);
                string sDllVersion = ascii.GetString(bDllVersion, 0, zeroIndex > 0 ? zeroIndex : bDllVersion.Length);
                // Writers are enumerated only after GWD_InitDll returns zero; a non-zero
                // enumeration result is only written to the console.
                if (0 == nCode)
                {
                    //列舉writer 
                    var nRst = GWD_EnumWriters();
                    if (nRst != 0)
                    {
                        Console.WriteLine("GWD_EnumWriters ret=" + nRst);
                    }
                }
                Console.WriteLine((0 == nCode) ? "GWD_InitDll ok,dllVersion= " + sDllVersion : "GWD_InitDll fail,err= " + nCode);
            }
        }
        public List<WriterInfoModel> DeviceList = new List<WriterInfoModel>();



        public List<WriterInfoModel> GetSupportAndConnectedDevice()
        {
            List<WriterInfoModel> Devicelist = new List<WriterInfoModel>();
            // Room for 20 records is handed to the DLL; entries are read up to the returned count,
            // and a count of zero or less yields an empty list.
            ManagerType.WriterInformationStruct[] pWriter_info = new ManagerType.WriterInformationStruct[20];
            int nCount = GWD_GetWriterInformation(pWriter_info);

            if (nCount > 0)
            {
                for (int nID = 0; nID < nCount; nID++)
                {
                    WriterInfoModel model = new WriterInfoModel(pWriter_info[nID], false);
                    Devicelist.Add(model);
                }

                // Null names sort first; two named writers are ordered by String.CompareTo, so
                // "A1" comes before "B0".
                Devicelist.Sort(delegate (WriterInfoModel x, WriterInfoModel y)
                {
                    if (x.Name == null && y.Name == null) return 0;
                    else if (x.Name == null) return -1;
                    else if (y.Name == null) return 1;
                    else return x.Name.CompareTo(y.Name);
                });
            }
            return Devicelist;
            
        }

        public List<WriterInfoModel> UpdateDevice()
        {
            this.DeviceList = GetSupportAndConnectedDevice();
            return this.DeviceList;
        }

        public bool IsBusy;

       

        public int UpdateFirmware(ref ManagerType.WriterInformationStruct pWriterInfo)
        {
            // Stays -1 when the writer is busy or no firmware file exists; otherwise the DLL's
            // unsigned code is cast to int.
            int nRst = -1;

            if (false == IsBusy)
            {
                IsBusy = true;
                List<string> files = GetFWFileList();
                if (files.Count>0)
                {
                    // The list is sorted ascending, so the last entry is taken; given ..._1.hex
                    // and ..._2.hex, the _2 file is flashed.
                    string szFilePath = files[files.Count - 1];
                    nRst = (int)GWD_UpdateFirmware(ref pWriterInfo, szFilePath);
                }
                IsBusy = false;
            }

            return nRst;
        }


        static public List<string> GetFWFileList()
        {
            // Looks in a fixed folder under the application base directory; Directory.GetFiles
            // throws if that folder does not exist.
            string szPath = AppDomain.CurrentDomain.BaseDirectory + @"HSystem\WriterFW\G-ICPB00540\";

            var hexfiles = Directory.GetFiles(szPath, "G-ICPB00540_*.hex");
            List<string> lsHexFile = new List<string>(hexfiles);
            lsHexFile.Sort();
            return lsHexFile;
        }

        public GroupWriter()
        {


        }
    }
}

using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels
{
    /// <summary>
    /// Dialog that lists connected writers, shows each one's firmware version next to the newest
    /// bundled hex file, and flashes that file. UpdateWriter reloads the list through GetWriters
    /// and sets WriterSelectIndex. Its setter calls WriterSelectChange, which calls UpdateFWInfo to
    /// find the newest file for that device type. UpdateWriterFW runs the flash on a background
    /// task and then refreshes the list. While IsBusy is set, refreshing, flashing and closing are
    /// all blocked.
    /// </summary>
    public class InternalUpdateFwViewModel : Screen
    {
        public static bool InternalUpdateFwViewIsOpen = false;

        private BindableCollection<WriterInfoModel> _WriterList;
        private int _WriterSelectIndex = -1;
        /// <summary>
        /// Four characters cut from the newest file name, or empty when no file is found.
        /// </summary>
        public string NewestFWFileVersion = "";
        private string _FWVersionStr = "";
        private string _MessageStr = "";
        private bool _IsBusy;
        /// <summary>
        /// Full path of the newest matching hex file. Flashing is allowed only when it is set and
        /// the file exists.
        /// </summary>
        private string NewestFWFilePath = "";
        /// <summary>
        /// Selects the HT32 or the HT8 firmware for device types that have both.
        /// </summary>
        public bool useHT32 = false;

        public BindableCollection<WriterInfoModel> WriterList
        {
            get
            {
                return _WriterList;
            }
            set
            {
                _WriterList = value;
                NotifyOfPropertyChange(() => WriterList);
            }
        }

        public int WriterSelectIndex
        {
            get
            {
                return _WriterSelectIndex;
            }
            set
            {
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
                // Runs on every assignment, even of the same value, so setting the index again
                // refreshes the version text.
                WriterSelectChange();
            }
        }

        public string FWVersionStr
        {
            get
            {
                return _FWVersionStr;
            }
            set
            {
                _FWVersionStr = value;
                NotifyOfPropertyChange(() => FWVersionStr);
            }
        }

        public string MessageStr
        {
            get
            {
                return _MessageStr;
            }
            set
            {
                _MessageStr = value;
                NotifyOfPropertyChange(() => MessageStr);
            }
        }

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                _IsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        private void WriterSelectChange()
        {
            // An out-of-range index, including -1, shows N/A for both versions.
            if (_WriterList != null && _WriterSelectIndex >= 0 && _WriterList.Count > _WriterSelectIndex)
            {
                string ver = _WriterList[_WriterSelectIndex].GetFWStr();
                UpdateFWInfo(_WriterList[_WriterSelectIndex].writerStruct.DeviceType, _WriterList[_WriterSelectIndex].writerStruct.DeviceName);
                FWVersionStr = string.Format("{0}({1}:{2})", ver, Lang.Newest, NewestFWFileVersion);
            }
            else
            {
                FWVersionStr = string.Format("N/A({0}:N/A)", Lang.Newest);
            }
        }

        /// <summary>
        /// Maps the device type to a firmware folder and file-name pattern, then keeps the last
        /// match by name. Types not listed here leave both empty, which clears the path and
        /// version.
        /// </summary>
        private void UpdateFWInfo(ManagerType.DeviceEnumType t, string name)
        {
            string folder = "";
            string pattern = "";
            switch (t)
            {
                case ManagerType.DeviceEnumType.em_eWriterPro:       // eWriterPro
                case ManagerType.DeviceEnumType.em_eWriterPro_RF:
                    {
                        folder = "e-WriterPro";
                        pattern = "eWriterPro_????.hex";
                    }
                    break;
                case ManagerType.DeviceEnumType.em_eWriterPro2_32:   // eWriterPro2-HT32
                case ManagerType.DeviceEnumType.em_eWriterPro2_8:   // eWriterPro2
                case ManagerType.DeviceEnumType.em_eWriterPro2_RF:
                    {
                        folder = useHT32 ? "e-WriterPro2_32" : "e-WriterPro2_8";
                        pattern = useHT32 ? "e-WriterPro2_HT32_????.hex" : "e-WriterPro2_HT8_????.hex";
                    }
                    break;
                case ManagerType.DeviceEnumType.em_GangWriter00_8:   // G-ICPM00040
                case ManagerType.DeviceEnumType.em_GangWriter00_32:  // G-ICPM00040_ARM_HT32
                case ManagerType.DeviceEnumType.em_GangWriter00_Others:
                    {
                        folder = useHT32 ? "G-ICPM00040_32" : "G-ICPM00040_8";
                        pattern = useHT32 ? "G-ICPM00040_HT32_Master_????.hex" : "G-ICPM00040_HT8_Master_????.hex";
                    }
                    break;
                case ManagerType.DeviceEnumType.em_eLinkPro2:
                case ManagerType.DeviceEnumType.em_eLinkPro2_Others:
                    {
                        folder = "e-LinkPro2_8";
                        pattern = "e-LinkPro2_HT8_????.hex";
                    }
                    break;
                case ManagerType.DeviceEnumType.em_eWriter32:
                    {
                        folder = "e-Writer32";
                        pattern = "eWriter32_????.hex";
                    }
                    break;
            }

            // Cleared first so values from a previously selected writer cannot remain.
            NewestFWFilePath = "";
            NewestFWFileVersion = "";

            if (!string.IsNullOrEmpty(folder) && !string.IsNullOrEmpty(pattern))
            {
                // Firmware files sit under HSystem\WriterFW\<folder>\ next to the executable.
                string infoPath = AppDomain.CurrentDomain.BaseDirectory + "HSystem" + "\\WriterFW\\" + folder + "\\";
                if (Directory.Exists(infoPath))
                {
                    string[] paths = Directory.GetFiles(infoPath, pattern);
                    if (paths.Length > 0)
                    {
                        List<string> filelist = new List<string>(paths);
                        // The version digits have a fixed width, so sorting by name puts the
                        // highest version last. For example, eWriter32_0105.hex sorts after
                        // eWriter32_0102.hex.
                        filelist.Sort();
                        NewestFWFilePath = filelist[filelist.Count - 1];
                        // Every pattern contains an underscore before the version, so the last
                        // underscore in the full path is that one. "..._0105.hex" gives "0105".
                        int s = NewestFWFilePath.LastIndexOf('_');
                        if (s > 0)
                        {
                            NewestFWFileVersion = NewestFWFilePath.Substring(s + 1, 4);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while a flash is running.
        /// </summary>
        public void UpdateWriter()
        {
            if (!IsBusy)
            {
                int oldSelectedIndex = _WriterSelectIndex;
                WriterList = new BindableCollection<WriterInfoModel>(GetWriters());

                int index = -1;
                if (WriterList.Count > 0)
                {
                    index = 0;
                    // The old selection is kept only when it was above 0 and still fits the new
                    // list. Old index 2 with three writers stays 2; with two writers it falls back
                    // to 0.
                    if (oldSelectedIndex != index && oldSelectedIndex > 0 && WriterList.Count > oldSelectedIndex)
                    {
                        index = oldSelectedIndex;
                    }
                }
                // Assigning here also refreshes FWVersionStr through the setter.
                WriterSelectIndex = index;
                Console.WriteLine("select=" + (index >= 0 ? WriterList[index].Name : "None"));
            }
        }

        /// <summary>
        /// Writers that are supported and connected, as returned by the manager. A derived class
        /// can supply another list.
        /// </summary>
        protected virtual List<WriterInfoModel> GetWriters()
        {
            return Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(false);
        }

        /// <summary>
        /// Flashes the newest file into the selected writer. It does nothing while busy, without a
        /// file, or without a valid selection.
        /// </summary>
        public void UpdateWriterFW()
        {
            if (!IsBusy && !string.IsNullOrEmpty(NewestFWFilePath) && File.Exists(NewestFWFilePath))
            {
                if (_WriterList != null && _WriterSelectIndex >= 0 && _WriterList.Count > _WriterSelectIndex)
                {
                    var w = _WriterList[_WriterSelectIndex];
                    try
                    {
                        // The try block covers only starting the task. The flash and the list
                        // refresh run inside the task.
                        Task.Factory.StartNew(() =>
                        {
                            IsBusy = true;
                            int ret = Writer_Manager_Agent.WMD_UpdateFirmwareEx(ref w.writerStruct, NewestFWFilePath, w.writerStruct.DeviceType);
                            if (ret > 0)
                            {
                                // Positive return codes are shown in hex. For example, 18 shows as
                                // 0x12.
                                MessageStr = "Update FW fail, error=0x" + ret.ToString("X");
                            }
                            // IsBusy is cleared before UpdateWriter, because UpdateWriter does
                            // nothing while busy.
                            IsBusy = false;
                            this.UpdateWriter();
                        });
                    }
                    catch (Exception e)
                    {
                        IsBusy = false;
                        Console.WriteLine("UpdateGroupWriterFW-->" + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Sets DialogResult to false only when no flash is running.
        /// </summary>
        public void TryClose()
        {
            if (!IsBusy)
            {
                (this.GetView(null) as Window).DialogResult = false;
            }
        }

        /// <summary>
        /// Keeps the window open until a running flash has finished.
        /// </summary>
        public void WindowClosing(object send, CancelEventArgs e)
        {
            if (IsBusy)
            {
                e.Cancel = true;
            }
        }

    }
}

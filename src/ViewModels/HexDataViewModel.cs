/*
 * Holds the option, program and data ROM images of one chip file for a hex view, with the lock
 * list for the program ROM. UpdateMCUData reads settings from the shared CheckFileInfoModel and
 * has IC_Manager_Agent build a map of ROM images by type. It then publishes Option, the lock list,
 * Program and Data in that order, because the lock list is computed from Option. Each property
 * setter raises a change notification so that bound views refresh.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Data;
using HOPE5000.Model;
using System.Collections.Generic;
using System.Windows.Media;

namespace HOPE5000.ViewModels
{
    public class HexDataViewModel : Screen
    {
        /// <summary>
        /// Supplies mcuInfoNBit.pInfo and Settings; pInfo is passed by reference to HandleROMData,
        /// so that call can change it.
        /// </summary>
        CheckFileInfoModel self;

        public HexDataViewModel(CheckFileInfoModel self)
        {
            this.self = self;
        }

        byte[] _Program;
        public byte[] Program
        {
            get { return _Program; }
            set
            {
                _Program = value;
                NotifyOfPropertyChange(() => Program);
            }
        }

        List<int> _LockList;
        public List<int> LockList
        {
            get { return _LockList; }
            set
            {
                _LockList = value;
                NotifyOfPropertyChange(() => LockList);
            }
        }

        byte[] _Option;
        public byte[] Option
        {
            get { return _Option; }
            set
            {
                _Option = value;
                NotifyOfPropertyChange(() => Option);
            }
        }

        bool _IsDisplayOption = false;
        public bool IsDisplayOption
        {
            get { return _IsDisplayOption; }
            set
            {
                _IsDisplayOption = value;
                NotifyOfPropertyChange(() => IsDisplayOption);
            }
        }

        byte[] _Data;
        public byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                // Hides the data part when the data ROM is absent. For example, a null or
                // zero-length array sets IsShowData to false.
                IsShowData = _Data != null && _Data.Length > 0;
                NotifyOfPropertyChange(() => Data);
            }
        }

        Brush _HexDataColor = Brushes.Red;
        public Brush HexDataColor
        {
            get { return _HexDataColor; }
            set
            {
                _HexDataColor = value;
                NotifyOfPropertyChange(() => HexDataColor);
            }
        }

        string _DataTabHeader = "Data";
        public string DataTabHeader
        {
            get { return _DataTabHeader; }
            set
            {
                _DataTabHeader = value;
                NotifyOfPropertyChange(() => DataTabHeader);
            }
        }

        bool _IsByteData = true;
        public bool IsByteData
        {
            get { return _IsByteData; }
            set
            {
                _IsByteData = value;
                NotifyOfPropertyChange(() => IsByteData);
            }
        }

        bool _IsShowData = true;
        public bool IsShowData
        {
            get { return _IsShowData; }
            set
            {
                _IsShowData = value;
                NotifyOfPropertyChange(() => IsShowData);
            }
        }

        bool _IsShowInfo = false;
        public bool IsShowInfo
        {
            get { return _IsShowInfo; }
            set
            {
                _IsShowInfo = value;
                NotifyOfPropertyChange(() => IsShowInfo);
            }
        }

        bool _IsHideROMData = false;
        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set
            {
                _IsHideROMData = value;
                NotifyOfPropertyChange(() => IsHideROMData);
            }
        }

        /// <summary>
        /// Set only for the 8-bit info type. For other types it keeps its last value, which starts
        /// as an empty string, and is still passed to GetLockForProgramROM.
        /// </summary>
        string partLock = "";
        public void UpdateMCUData(bool isUpdateUI = true)
        {
            var isShowInfoBar = false;

            // The settings read here apply only to 8-bit parts. This method can clear IsByteData
            // but does not set it back to true.
            if (self.mcuInfoNBit.pInfo.InfoType == Core.ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
            {
                isShowInfoBar = !self.Settings.IsGenerateByIDE3000;

                if (self.Settings.EmulatedData)
                {
                    IsByteData = false;
                }

                partLock = self.Settings.PartialLock;
                IsHideROMData = self.Settings.HideROM_Data;
            }

            IsShowInfo = isShowInfoBar;

            Dictionary<MTP_Data_Type, byte[]> map = null;
            // The map starts as null and is filled through the ref argument. ShowROM copes with a
            // map that stays null.
            IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref map);

            // Option has to be assigned before UpdateLockForProgramROM, which reads it to compute
            // the lock list.
            Option = ShowROM(map, MTP_Data_Type.emOptionROM);
            UpdateLockForProgramROM(isUpdateUI);
            Program = ShowROM(map, MTP_Data_Type.emProgramROM);
            Data = ShowROM(map, MTP_Data_Type.emDataROM);
        }

        public void UpdateLockForProgramROM(bool isUpdateUI = true)
        {
            var tmpList = IC_Manager_Agent.GetLockForProgramROM(partLock, Option, 0u);
            // Compares the new list with the old one only when their lengths match. Otherwise the
            // caller's isUpdateUI is kept.
            if (LockList != null && LockList.Count == tmpList.Count)
            {
                var isChanged = 0;
                for (var i = 0; i < LockList.Count; i++)
                {
                    // Despite its name, isChanged counts matching entries. For old [1,2,3] and new
                    // [1,5,3] it reaches 2, so 3 > 2 forces a UI update even if the caller passed
                    // false. If every entry matches, no notification is raised.
                    if (LockList[i] == tmpList[i]) isChanged++;
                }

                isUpdateUI = LockList.Count > isChanged;
            }

            if (isUpdateUI)
                LockList = tmpList;
            else
                _LockList = tmpList;
        }

        /// <summary>
        /// Returns null when the map is null or lacks the key. The setters then treat that as no
        /// data.
        /// </summary>
        byte[] ShowROM(Dictionary<MTP_Data_Type, byte[]> map, MTP_Data_Type key)
        {
            byte[] rom = null;
            if (map != null && map.ContainsKey(key))
            {
                rom = map[key];
            }
            return rom;
        }

        public void CloseInfoBar()
        {
            // Hides the info bar only until the next UpdateMCUData call, which recomputes
            // IsShowInfo.
            IsShowInfo = false;
        }
    }
}

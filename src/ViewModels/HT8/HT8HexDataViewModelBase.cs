/*
 * Holds the ROM contents of 8-bit MCU info: program, data, option and voice byte arrays, with
 * their start addresses and display flags, plus lock ranges over program ROM. The public field
 * self must be set before UpdateMCUData, which reads settings from it and gets the ROM map from
 * IC_Manager_Agent. UpdateMCUData refreshes Option first, then computes the lock sections from the
 * partial-lock string and Option, and then fills the other areas. Clear drops the arrays and self,
 * and CopyTo copies the shown state into another instance.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_8BIT;
using HOPE5000.Langs;
using HOPE5000.Model;
using HOPE5000.ViewModels.HT32;
using Syvadex.Controls;
using DataSection = Syvadex.Controls.DataSection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace HOPE5000.ViewModels.HT8
{
    public class HT8HexDataViewModelBase : Screen
    {
        /// <summary>
        /// Source of the MCU info and settings. UpdateMCUData and ShowOptionToUI dereference it,
        /// and Clear sets it to null.
        /// </summary>
        public CheckFileInfoModel self;

        private byte[] _Program;

        public byte[] Program
        {
            get
            {
                return _Program;
            }
            set
            {
                _Program = value;
                NotifyOfPropertyChange(() => Program);
            }
        }

        private uint _ProgramStartAddress;

        public uint ProgramStartAddress
        {
            get
            {
                return _ProgramStartAddress;
            }
            set
            {
                _ProgramStartAddress = value;
                NotifyOfPropertyChange(() => ProgramStartAddress);
            }
        }

        private ObservableCollection<DataSection> _NewLockList;

        public ObservableCollection<DataSection> NewLockList
        {
            get
            {
                return _NewLockList;
            }
            set
            {
                _NewLockList = value;
                NotifyOfPropertyChange(() => NewLockList);
            }
        }

        private byte[] _Option;

        public byte[] Option
        {
            get
            {
                return _Option;
            }
            set
            {
                _Option = value;
                NotifyOfPropertyChange(() => Option);
            }
        }

        private uint _OptionStartAddress;

        public uint OptionStartAddress
        {
            get
            {
                return _OptionStartAddress;
            }
            set
            {
                _OptionStartAddress = value;
                NotifyOfPropertyChange(() => OptionStartAddress);
            }
        }

        private bool _IsDisplayOption;

        public bool IsDisplayOption
        {
            get
            {
                return _IsDisplayOption;
            }
            set
            {
                _IsDisplayOption = value;
                NotifyOfPropertyChange(() => IsDisplayOption);
            }
        }

        private byte[] _Data;

        public byte[] Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
                NotifyOfPropertyChange(() => Data);
            }
        }

        private uint _DataStartAddress;

        public uint DataStartAddress
        {
            get
            {
                return _DataStartAddress;
            }
            set
            {
                _DataStartAddress = value;
                NotifyOfPropertyChange(() => DataStartAddress);
            }
        }

        private System.Windows.Media.Brush _HexDataColor = System.Windows.Media.Brushes.Red;

        public System.Windows.Media.Brush HexDataColor
        {
            get
            {
                return _HexDataColor;
            }
            set
            {
                _HexDataColor = value;
                NotifyOfPropertyChange(() => HexDataColor);
            }
        }

        /// <summary>
        /// UpdateMCUData only ever sets this to false, for emulated data. Nothing in this class
        /// sets it back to true.
        /// </summary>
        private bool _IsByteData = true;

        public bool IsByteData
        {
            get
            {
                return _IsByteData;
            }
            set
            {
                _IsByteData = value;
                NotifyOfPropertyChange(() => IsByteData);
            }
        }

        private bool _IsShowData;

        public bool IsShowData
        {
            get
            {
                return _IsShowData;
            }
            set
            {
                _IsShowData = value;
                NotifyOfPropertyChange(() => IsShowData);
            }
        }

        private byte[] _Voice;

        public byte[] Voice
        {
            get
            {
                return _Voice;
            }
            set
            {
                _Voice = value;
                NotifyOfPropertyChange(() => Voice);
            }
        }

        private bool _IsDisplayVoice;

        public bool IsDisplayVoice
        {
            get
            {
                return _IsDisplayVoice;
            }
            set
            {
                _IsDisplayVoice = value;
                NotifyOfPropertyChange(() => IsDisplayVoice);
            }
        }

        private uint _VoiceStartAddress;

        public uint VoiceStartAddress
        {
            get
            {
                return _VoiceStartAddress;
            }
            set
            {
                _VoiceStartAddress = value;
                NotifyOfPropertyChange(() => VoiceStartAddress);
            }
        }

        private bool _IsShowInfo;

        public bool IsShowInfo
        {
            get { return _IsShowInfo; }
            set
            {
                _IsShowInfo = value;
                NotifyOfPropertyChange(() => IsShowInfo);
            }
        }

        private bool _IsHideROMData;

        public bool IsHideROMData
        {
            get { return _IsHideROMData; }
            set
            {
                _IsHideROMData = value;
                NotifyOfPropertyChange(() => IsHideROMData);
            }
        }

        public virtual void Clear()
        {
            self = null;
            Program = null;
            Data = null;
            Option = null;
            Voice = null;
            NewLockList = null;
        }

        /// <summary>
        /// Keeps its last value between calls. It is updated only for 8-bit info and read by
        /// UpdateLockForProgramROM.
        /// </summary>
        private string partLock = "";

        public virtual void UpdateMCUData(bool isUpdateUI = true)
        {
            {
                var isShowInfo = false;
                // For info that is not 8-bit, IsShowInfo becomes false, while partLock and
                // IsHideROMData keep their earlier values.
                if (self.mcuInfoNBit.pInfo.InfoType == emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    isShowInfo = !self.Settings.IsGenerateByIDE3000;
                    if (self.Settings.EmulatedData)
                    {
                        IsByteData = false;
                    }

                    partLock = self.Settings.PartialLock;
                    IsHideROMData = self.Settings.HideROM_Data;
                }
                IsShowInfo = isShowInfo;

                {
                    object mcuInfoTemp = null;
                    // This must run before UpdateLockForProgramROM, because the lock sections are
                    // computed from the Option it sets.
                    var map = ShowOptionToUI(out mcuInfoTemp);
                    UpdateLockForProgramROM(isUpdateUI);

                    if (mcuInfoTemp is MCU_Info_8Bit mCU_Info_8b)
                    {
                        ProgramStartAddress = mCU_Info_8b.DataInfo.ProgramStartAddress;
                        IsShowData = mCU_Info_8b.DataInfo.HasData;
                        IsDisplayVoice = mCU_Info_8b.DataInfo.HasVoice;
                        // Addresses at or above 0xF0000000 are rebased by that marker. Lower
                        // addresses are used as is.
                        if (mCU_Info_8b.DataInfo.VoiceStartAddress >= 0xF0000000)
                        {
                            // For example, 0xF0001000 becomes 0x1000.
                            VoiceStartAddress = mCU_Info_8b.DataInfo.VoiceStartAddress - 0xF0000000;
                        }
                        else
                        {
                            VoiceStartAddress = mCU_Info_8b.DataInfo.VoiceStartAddress;
                        }
                    }

                    // A region missing from the map leaves its array null.
                    Program = ShowROM(map, RomDataType.emProgramROM);
                    Data = ShowROM(map, RomDataType.emDataROM);
                    Voice = ShowROM(map, RomDataType.emVoiceROM);
                }
            }
        }
        /// <summary>
        /// HandleROMData fills the map by reference and returns the MCU info object. Option is
        /// replaced only when either side is null or the contents differ, so an equal option block
        /// raises no change notification.
        /// </summary>
        private Dictionary<RomDataType, byte[]> ShowOptionToUI(out object obj)
        {
            Dictionary<RomDataType, byte[]> map = null;
            obj = IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref map);
            var temp = ShowROM(map, RomDataType.emOptionROM);
            if (temp != null && Option != null)
            {
                if (!temp.SequenceEqual(Option))
                {
                    Option = temp;
                }
            }
            else
            {
                Option = temp;
            }
            return map;
        }
        /// <summary>
        /// Same refresh of Option, with the MCU info object discarded.
        /// </summary>
        public virtual Dictionary<RomDataType, byte[]> ShowOptionToUI()
        {
            object mcuInfoTemp = null;
            return ShowOptionToUI(out mcuInfoTemp);
        }

        /// <summary>
        /// The list is flat start/end pairs, [start0, end0, start1, end1, ...]. Integer division
        /// drops a trailing odd entry, so 5 entries give 2 sections. Each call replaces NewLockList
        /// with a new collection whose sections have no Color.
        /// </summary>
        public virtual void UpdateLockForProgramROM(bool isUpdateUI = true)
        {
            var list = IC_Manager_Agent.GetLockForProgramROM(partLock, Option, 0);
            var ds = new ObservableCollection<DataSection>();
            var size = list.Count / 2;
            for (var i = 0; i < size; i++)
            {
                ds.Add(new DataSection
                {
                    StartIndex = list[i * 2],
                    EndIndex = list[i * 2 + 1]
                });
            }

            NewLockList = ds;
        }
        /// <summary>
        /// Returns null when the map is null or lacks the key. Otherwise it returns the map's own
        /// array, not a copy.
        /// </summary>
        public virtual byte[] ShowROM(Dictionary<RomDataType, byte[]> map, RomDataType key)
        {
            byte[] ret = null;
            if (map != null && map.ContainsKey(key))
            {
                ret = map[key];
            }
            return ret;
        }

        public virtual void CloseInfoBar()
        {
            IsShowInfo = false;
        }

        /// <summary>
        /// Does nothing when both objects give the same hash code. The byte arrays are copied with
        /// ToArray, but NewLockList is shared by reference. self, HexDataColor and IsShowInfo are
        /// not copied.
        /// </summary>
        public virtual void CopyTo(HT8HexDataViewModelBase another)
        {
            if (another.GetHashCode() != GetHashCode())
            {
                another.IsHideROMData = IsHideROMData;
                another.ProgramStartAddress = ProgramStartAddress;
                another.Program = Program != null ? Program.ToArray() : null;
                another.IsByteData = IsByteData;
                another.DataStartAddress = DataStartAddress;
                another.IsShowData = IsShowData;
                another.Data = Data != null ? Data.ToArray() : null;
                another.VoiceStartAddress = VoiceStartAddress;
                another.IsDisplayVoice = IsDisplayVoice;
                another.Voice = Voice != null ? Voice.ToArray() : null;
                another.NewLockList = NewLockList;
                another.OptionStartAddress = OptionStartAddress;
                another.IsDisplayOption = IsDisplayOption;
                another.Option = Option != null ? Option.ToArray() : null;
            }
        }
    }
}

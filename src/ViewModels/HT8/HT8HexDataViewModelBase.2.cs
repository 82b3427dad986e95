/*
 * Holds the ROM images of one HT8 check file for display: program, data, option and voice bytes,
 * their start addresses, visibility flags and the program-ROM lock ranges. UpdateMCUData pulls
 * everything from self. It reads the settings flags and asks IC_Manager_Agent.HandleROMData for a
 * map of ROM type to bytes plus an info object. It then refreshes Option, derives lock ranges from
 * Option and the partial-lock string, and sets the addresses and remaining ROM arrays. CopyTo
 * mirrors this state into another instance, and Clear drops it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_8BIT;
using System.Windows.Media;
using Syvadex.Controls;
using HOPE5000.ViewModels;

namespace HOPE5000.ViewModels.HT8
{
    public class HT8HexDataViewModelBase : Screen
    {
        /// <summary>
        /// Must be set before UpdateMCUData or ShowOptionToUI, which dereference it; Clear sets it
        /// to null.
        /// </summary>
        public HOPE5000.Model.CheckFileInfoModel self;

        private byte[] _Program = null;
        public byte[] Program
        {
            get { return _Program; }
            set 
            {
                _Program = value;
                NotifyOfPropertyChange(() => Program);
            }
        }

        private uint _ProgramStartAddress = 0;
        public uint ProgramStartAddress
        {
            get { return _ProgramStartAddress; }
            set 
            {
                _ProgramStartAddress = value;
                NotifyOfPropertyChange(() => ProgramStartAddress);
            }
        }

        private ObservableCollection<DataSection> _NewLockList = null;
        public ObservableCollection<DataSection> NewLockList
        {
            get { return _NewLockList; }
            set 
            {
                _NewLockList = value;
                NotifyOfPropertyChange(() => NewLockList);
            }
        }

        private byte[] _Option = null;
        public byte[] Option
        {
            get { return _Option; }
            set
            {
                _Option = value;
                NotifyOfPropertyChange(() => Option);
            }
        }

        private uint _OptionStartAddress = 0;
        public uint OptionStartAddress
        {
            get { return _OptionStartAddress; }
            set
            {
                _OptionStartAddress = value;
                NotifyOfPropertyChange(() => OptionStartAddress);
            }
        }

        private bool _IsDisplayOption = false;
        public bool IsDisplayOption
        {
            get { return _IsDisplayOption; }
            set 
            {
                _IsDisplayOption = value;
                NotifyOfPropertyChange(() => IsDisplayOption);
            }
        }
        //----data--------
        private byte[] _Data = null;
        public byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                NotifyOfPropertyChange(() => Data);
            }
        }

        private uint _DataStartAddress = 0;
        public uint DataStartAddress
        {
            get { return _DataStartAddress; }
            set
            {
                _DataStartAddress = value;
                NotifyOfPropertyChange(() => DataStartAddress);
            }
        }

        private Brush _HexDataColor = Brushes.Red;
        public Brush HexDataColor
        {
            get { return _HexDataColor; }
            set 
            {
                _HexDataColor = value;
                NotifyOfPropertyChange(() => HexDataColor);
            }
        }

        /// <summary>
        /// UpdateMCUData only switches this to false, when the settings mark emulated data.
        /// </summary>
        private bool _IsByteData = true;
        public bool IsByteData
        {
            get { return _IsByteData; }
            set
            {
                _IsByteData = value;
                NotifyOfPropertyChange(() => IsByteData);
            }
        }

        private bool _IsShowData = false;
        public bool IsShowData
        {
            get { return _IsShowData; }
            set 
            {
                _IsShowData = value;
                NotifyOfPropertyChange(() => IsShowData);
            }
        }


        //-------voice-------------
        private byte[] _Voice = null;
        public byte[] Voice
        {
            get { return _Voice; }
            set
            {
                _Voice = value;
                NotifyOfPropertyChange(() => Voice);
            }
        }

        private bool _IsDisplayVoice = false;
        public bool IsDisplayVoice
        {
            get { return _IsDisplayVoice; }
            set
            {
                _IsDisplayVoice = value;
                NotifyOfPropertyChange(() => IsDisplayVoice);
            }
        }

        private uint _VoiceStartAddress = 0;
        public uint VoiceStartAddress
        {
            get { return _VoiceStartAddress; }
            set
            {
                _VoiceStartAddress = value;
                NotifyOfPropertyChange(() => VoiceStartAddress);
            }
        }

        private bool _IsShowInfo = false;
        public bool IsShowInfo
        {
            get { return _IsShowInfo; }
            set 
            {
                _IsShowInfo = value;
                NotifyOfPropertyChange(() => IsShowInfo);
            }
        }

        private bool _IsHideROMData = false;
        public bool IsHideROMData 
        {
            get
            {
                return _IsHideROMData;
            }
            set 
            {
                _IsHideROMData = value;
                NotifyOfPropertyChange(() => IsHideROMData);
            }
        }

        public virtual void Clear()
        {
            self = null;
            this.Program = null;
            this.Data = null;
            this.Option = null;
            this.Voice = null;
            this.NewLockList = null;
        }

        public virtual void UpdateMCUData(bool isUpdateUI = true)
        {
            bool isNew = false;
            // Settings flags are read only for 8-bit info. For other types isNew stays false, so
            // the info bar is hidden, and partLock keeps its previous value.
            if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
            {
                isNew = !self.Settings.IsGenerateByIDE3000;
                if (self.Settings.EmulatedData)
                {
                    IsByteData = false;
                }
                partLock = self.Settings.PartialLock;
                IsHideROMData = self.Settings.HideROM_Data;
            }

            IsShowInfo = isNew;
            object outInfo = null;
            // ShowOptionToUI must run before UpdateLockForProgramROM, because the lock ranges are
            // computed from the refreshed Option.
            Dictionary<ManagerType.RomDataType, byte[]> map = ShowOptionToUI(out outInfo);
            this.UpdateLockForProgramROM(isUpdateUI);

            // Addresses and the data and voice flags are taken only from an MCU_Info_8Bit;
            // DataStartAddress and OptionStartAddress are not set here.
            if (outInfo is MCU_Info_8Bit)
            {
                MCU_Info_8Bit data = (MCU_Info_8Bit)outInfo;

                ProgramStartAddress = data.DataInfo.ProgramStartAddress;

                IsShowData = data.DataInfo.HasData;

                IsDisplayVoice = data.DataInfo.HasVoice;
                VoiceStartAddress = data.DataInfo.VoiceStartAddress;
            }

            // Each ROM becomes null when the map lacks its type.
            this.Program = ShowROM(map, ManagerType.RomDataType.emProgramROM);
            
            this.Data = ShowROM(map, ManagerType.RomDataType.emDataROM);
            
            this.Voice = ShowROM(map, ManagerType.RomDataType.emVoiceROM);
        }

        /// <summary>
        /// HandleROMData receives pInfo and map by ref and fills map; the returned object carries
        /// the address info. Option is replaced only when the new bytes differ, so an unchanged
        /// image raises no change notification. When either side is null, the new value is assigned
        /// directly.
        /// </summary>
        private Dictionary<ManagerType.RomDataType, byte[]> ShowOptionToUI(out object obj)
        {
            Dictionary<ManagerType.RomDataType, byte[]> map = null;
            obj = IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref map);
           
            byte[] ls = ShowROM(map, ManagerType.RomDataType.emOptionROM);
            if (ls != null && Option != null)
            {
                if (!ls.SequenceEqual(Option))
                {
                    this.Option = ls;
                }
            }
            else
            {
                this.Option = ls;
            }

            return map;
        }

        /// <summary>
        /// Public overload for callers that need only the ROM map and not the info object.
        /// </summary>
        public virtual Dictionary<ManagerType.RomDataType, byte[]> ShowOptionToUI()
        {
            object obj = null;
            return ShowOptionToUI(out obj);
        }

        /// <summary>
        /// The agent returns a flat list that is read in pairs as start and end indices. For
        /// example, [16, 31, 64, 79] yields sections 16–31 and 64–79, and an odd trailing value is
        /// dropped by the integer division. The offset argument is 0, and each call replaces
        /// NewLockList with a new collection.
        /// </summary>
        public virtual void UpdateLockForProgramROM(bool isUpdateUI = true)
        {
            List<int> locaList = IC_Manager_Agent.GetLockForProgramROM(partLock, Option, 0u);
            ObservableCollection<DataSection> sections = new ObservableCollection<DataSection>();
            int num = locaList.Count / 2;
            for (int j = 0; j < num; j++)
            {
                sections.Add(new DataSection() { StartIndex = locaList[j * 2], EndIndex = locaList[j * 2 + 1] });
            }
            NewLockList = sections;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so changes to it show in the map. Returns
        /// null when map is null or lacks key.
        /// </summary>
        public virtual byte[] ShowROM(Dictionary<ManagerType.RomDataType, byte[]> map, ManagerType.RomDataType key)
        {
            byte[] result = null;
            if (map != null && map.ContainsKey(key))
            {
                result = map[key] as byte[];
            }
            return result;
        }

        public virtual void CloseInfoBar()
        {
            IsShowInfo = false;
        }

        /// <summary>
        /// Equal hash codes are treated as the same instance, so nothing is copied. Byte arrays are
        /// cloned with ToArray so the two view models do not share buffers, while NewLockList is
        /// passed by reference. self, partLock, IsShowInfo and HexDataColor are not copied.
        /// </summary>
        public virtual void CopyTo(HT8HexDataViewModelBase another)
        {
            if (another.GetHashCode() == this.GetHashCode())
            {
                return;
            }
            another.IsHideROMData = this.IsHideROMData;

            another.ProgramStartAddress = this.ProgramStartAddress;
            another.Program = this.Program != null ? this.Program.ToArray() : null;

            another.IsByteData = this.IsByteData;

            another.DataStartAddress = this.DataStartAddress;
            another.IsShowData = this.IsShowData;
            another.Data = this.Data != null ? this.Data.ToArray() : null;
            

            another.VoiceStartAddress = this.VoiceStartAddress;
            another.IsDisplayVoice = this.IsDisplayVoice;
            another.Voice = this.Voice != null ? this.Voice.ToArray() : null;

            another.NewLockList = this.NewLockList;

            another.OptionStartAddress = this.OptionStartAddress;
            another.IsDisplayOption = this.IsDisplayOption;
            another.Option = this.Option != null ? this.Option.ToArray() : null;
        }

        /// <summary>
        /// Holds the partial-lock setting from the check file, which is passed to
        /// GetLockForProgramROM; it stays empty until UpdateMCUData reads an 8-bit settings block.
        /// </summary>
        private string partLock = "";
    }
}

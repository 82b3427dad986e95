/*
 * Holds the bytes and start addresses of four ROM regions (code, data, music and boot memory) of a
 * 32-bit chip for a hex view, each as a property that raises Caliburn.Micro change notification.
 * UpdateMCUData has IC_Manager_Agent parse the ROM of the chip info reached through self. When the
 * result is an MCU_Info_32Bit, it takes start addresses and visibility flags from it, recomputes
 * the grid rows with ManageUI, then fills each region from the returned map. CopyTo copies this
 * state into another instance with fresh byte arrays, so the two never share buffers. Clear drops
 * the arrays and self, and the derived class only binds self when it is built.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_32BIT;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// HEX检视界面基类
    /// 变化最大的是HEX检视界面
    /// 将所有可能发生变化的东西放在这个类
    /// </summary>
    public class HT32HexDataViewModelBase : Screen
    {
        #region Self
        /// <summary>
        /// Source of the chip info whose mcuInfoNBit.pInfo UpdateMCUData passes by ref, so it must
        /// be set before that call; Clear sets it back to null.
        /// </summary>
        public CheckFileInfoModel self;
        #endregion

        #region Code

        /// <summary>
        /// Program ROM bytes; null when the parsed map has no program entry.
        /// </summary>
        byte[] _Code;
        public byte[] Code
        {
            get { return _Code; }
            set
            {
                _Code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }
        /// <summary>
        /// Start address shown beside the code region, copied from ProgramStartAddress on each
        /// 32-bit update.
        /// </summary>
        uint _CodeStartAddress;
        public uint CodeStartAddress
        {
            get { return _CodeStartAddress; }
            set
            {
                _CodeStartAddress = value;
                NotifyOfPropertyChange(() => this.CodeStartAddress);
            }
        }
        #endregion


        #region Data
        //是否展示DATA区域
        bool _IsShowData = true;

        /// <summary>
        /// Data ROM bytes taken from the map on each update; null when there is no data entry.
        /// </summary>
        byte[] _Data;
        public byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                NotifyOfPropertyChange(() => this.Data);
            }
        }
        uint _DataStartAddress;
        public uint DataStartAddress
        {
            get { return _DataStartAddress; }
            set
            {
                _DataStartAddress = value;
                NotifyOfPropertyChange(() => this.DataStartAddress);
            }
        }

        public bool IsShowData
        {
            get
            {
                return _IsShowData;
            }
            set
            {
                _IsShowData = value;
                NotifyOfPropertyChange(() => this.IsShowData);
            }
        }
        #endregion

        #region  MUSIC
        /// <summary>
        /// Music visibility defaults to shown; ManageUI does not look at it, so hiding music leaves
        /// the row layout unchanged.
        /// </summary>
        bool _IsShowMusic = true;

        byte[] _Music;
        public byte[] Music
        {
            get { return _Music; }
            set
            {
                _Music = value;
                NotifyOfPropertyChange(() => this.Music);
            }
        }
        /// <summary>
        /// Holds the music address after UpdateMCUData strips the 0xF0000000 marker, so it can
        /// differ from the raw chip value.
        /// </summary>
        uint _MusicStartAddress;
        public uint MusicStartAddress
        {
            get { return _MusicStartAddress; }
            set
            {
                _MusicStartAddress = value;
                NotifyOfPropertyChange(() => this.MusicStartAddress);
            }
        }

        public bool IsShowMusic
        {
            get
            {
                return _IsShowMusic;
            }
            set
            {
                _IsShowMusic = value;
                NotifyOfPropertyChange(() => this.IsShowMusic);
            }
        }
        #endregion

        #region BootMemory
        /// <summary>
        /// 是否展示BootMemory区域
        /// </summary>
        bool _IsShowBootMemory = true;

        /// <summary>
        /// Boot memory ROM bytes, set last in UpdateMCUData.
        /// </summary>
        byte[] _BootMemory;
        public byte[] BootMemory
        {
            get { return _BootMemory; }
            set
            {
                _BootMemory = value;
                NotifyOfPropertyChange(() => this.BootMemory);
            }
        }
        uint _BootMemoryStartAddress;
        public uint BootMemoryStartAddress
        {
            get { return _BootMemoryStartAddress; }
            set
            {
                _BootMemoryStartAddress = value;
                NotifyOfPropertyChange(() => this.BootMemoryStartAddress);
            }
        }

        public bool IsShowBootMemory
        {
            get
            {
                return _IsShowBootMemory;
            }
            set
            {
                _IsShowBootMemory = value;
                NotifyOfPropertyChange(() => this.IsShowBootMemory);
            }
        }
        #endregion

        #region UI Management
        /// <summary>
        /// Row占据数量
        /// </summary>
        int _DataRowSpan = 1;
        /// <summary>
        /// Grid rows the data region spans, either 1 or 2 as set by ManageUI.
        /// </summary>
        public int DataRowSpan
        {
            get { return _DataRowSpan; }
            set
            {
                _DataRowSpan = value;
                NotifyOfPropertyChange(() => this.DataRowSpan);
            }
        }
        /// <summary>
        /// 第几行
        /// </summary>
        int _BootMemoryRow = 1;
        /// <summary>
        /// Grid row of the boot memory region, either 0 or 1 as set by ManageUI.
        /// </summary>
        public int BootMemoryRow
        {
            get { return this._BootMemoryRow; }
            set
            {
                _BootMemoryRow = value;
                NotifyOfPropertyChange(() => this.BootMemoryRow);
            }
        }
        int _BootMemoryRowSpan = 1;
        public int BootMemoryRowSpan
        {
            get { return this._BootMemoryRowSpan; }
            set
            {
                this._BootMemoryRowSpan = value;
                NotifyOfPropertyChange(() => this.BootMemoryRowSpan);
            }
        }
        /// <summary>
        /// Brush for hex bytes, red by default; CopyTo does not carry it over.
        /// </summary>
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
        /// <summary>
        /// 管理UI布局
        /// 根据显示情况动态改变每个组件渲染的行数
        /// </summary>
        public virtual void ManageUI()
        {
            // Row and span values start from the default layout; they change further only when
            // exactly one of BootMemory and Data is shown.
            this.DataRowSpan = 1;
            this.BootMemoryRow = 1;
            this.BootMemoryRowSpan = 1;
            // Worked cases: with both regions shown the defaults hold (data span 1, boot memory
            // row 1 span 1); with only boot memory it moves to row 0 and spans 2; with only data
            // it spans 2; with neither the defaults hold.
            if (this.IsShowBootMemory != this.IsShowData)
            {
                if (this.IsShowBootMemory)//如果Data隐藏了，那么将BootMemory提升到第一行并占两行
                {
                    this.BootMemoryRow = 0;
                    this.BootMemoryRowSpan = 2;
                }
                else //如果BootMemory隐藏了， 那么将Data提升为2行
                {
                    this.DataRowSpan = 2;
                }
            }
        }

        #endregion

        #region Copy To
        /// <summary>
        /// Skips the copy when both objects give the same hash code, which includes copying onto
        /// itself. Row and span values are copied as they are rather than recomputed, and self and
        /// HexDataColor are not copied.
        /// </summary>
        public virtual void CopyTo(HT32HexDataViewModelBase another)
        {
            if (another.GetHashCode() != this.GetHashCode())
            {
                another.CodeStartAddress = this.CodeStartAddress;
                // ToArray gives the target its own array, so later edits to one buffer do not show
                // in the other.
                another.Code = this.Code != null ? this.Code.ToArray() : null;
                another.IsShowData = this.IsShowData;
                another.DataStartAddress = this.DataStartAddress;
                another.DataRowSpan = this.DataRowSpan;
                another.Data = this.Data != null ? this.Data.ToArray() : null;
                another.IsShowBootMemory = this.IsShowBootMemory;
                another.BootMemoryStartAddress = this.BootMemoryStartAddress;
                another.BootMemoryRow = this.BootMemoryRow;
                another.BootMemoryRowSpan = this.BootMemoryRowSpan;
                another.BootMemory = this.BootMemory != null ? this.BootMemory.ToArray() : null;
                another.IsShowMusic = this.IsShowMusic;
                another.MusicStartAddress = this.MusicStartAddress;
                another.Music = this.Music != null ? this.Music.ToArray() : null;
            }
        }
        #endregion


        public HT32HexDataViewModelBase()
            : base()
        {
        }

        /// <summary>
        /// Only the references are reset; addresses, flags and row layout keep their last values
        /// until the next update.
        /// </summary>
        public void Clear()
        {
            self = null;
            Code = null;
            Data = null;
            Music = null;
            BootMemory = null;
        }

        /// <summary>
        /// 重新更新HEX界面数据
        /// 根据最新的MCU_32BIT信息更新HEX界面
        /// </summary>
        public void UpdateMCUData(bool isUpdateUI = true)
        {
            // Stays null if HandleROMData fills nothing, and then ShowROM sets every region to
            // null.
            Dictionary<RomDataType, byte[]> romMap = null;
            //解析芯片的ROM
            object mcuObject = IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref romMap);
            // The is test already rejects null. For any other result type, addresses and flags
            // keep their previous values, yet ManageUI and the region bytes below still refresh.
            if (mcuObject != null && mcuObject is MCU_Info_32Bit)
            {
                var mcu32Info = (MCU_Info_32Bit)mcuObject;
                //UI界面显示的地址
                this.CodeStartAddress = mcu32Info.DataInfo.ProgramStartAddress;
                this.DataStartAddress = mcu32Info.DataInfo.DataStartAddress;
                // Addresses at or above 0xF0000000 are rebased by that marker. Lower
                // addresses are used as is.
                if (mcu32Info.DataInfo.MusicStartAddress >= 0xF0000000)
                {
                    // Example: a raw address of 0xF0001000 is shown as 0x00001000. The check above
                    // keeps this subtraction from wrapping around.
                    this.MusicStartAddress = mcu32Info.DataInfo.MusicStartAddress - 0xF0000000;
                }
                else
                {
                    this.MusicStartAddress = mcu32Info.DataInfo.MusicStartAddress;
                }

                this.BootMemoryStartAddress = mcu32Info.DataInfo.BootMemoryStartAddress;
                this.IsShowData = mcu32Info.DataInfo.HasData;
                this.IsShowBootMemory = mcu32Info.DataInfo.HasBootMemory;
                this.IsShowMusic = mcu32Info.DataInfo.HasMusic;
            }

            // Runs after the flags are set so the layout follows the new visibility, and before
            // the arrays are assigned.
            ManageUI();

            //Code Region
            Code = ShowROM(romMap, RomDataType.emProgramROM);
            //Data Region
            Data = ShowROM(romMap, RomDataType.emDataROM);
            //Music Region
            Music = ShowROM(romMap, RomDataType.emMusicROM);
            //Boot memory
            BootMemory = ShowROM(romMap, RomDataType.emBootMemoryROM);
        }

        /// <summary>
        /// Returns the map's own array, not a copy, or null when the map is null or has no such
        /// key.
        /// </summary>
        byte[] ShowROM(Dictionary<RomDataType, byte[]> map, RomDataType key)
        {
            byte[] bytes = null;
            if (map != null && map.ContainsKey(key))
            {
                bytes = map[key];
            }
            return bytes;
        }
    }
    public class HT32HexDataViewModel : HT32HexDataViewModelBase
    {
        /// <summary>
        /// Binds the chip source only; region data stays null until UpdateMCUData runs.
        /// </summary>
        public HT32HexDataViewModel(CheckFileInfoModel self)
            : base()
        {
            this.self = self;
        }

        /// <summary>
        /// Finalizer that only logs whether the screen still had a parent when it was collected.
        /// </summary>
        ~HT32HexDataViewModel()
        {
            Console.WriteLine("~HT32HexDataViewModel, parent is null= {0}", this.Parent == null);
        }
    }
}

/*
 * Holds the bindable state of a hex view with three ROM regions, code, data and boot memory, each
 * kept as a byte array plus a start address. It also decides the grid rows for data and boot
 * memory. Every setter stores its value and raises a change notice, even when the value is
 * unchanged. ManageUI derives the row properties from the two show flags, so the flags must be set
 * first. CopyTo pushes the whole state, with arrays copied, into another instance.
 */
using HOPE5000.Core;
using System;
using System.Linq;
using Caliburn.Micro;
using HOPE5000.Model;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32HexDataViewModelBase : Screen
    {
        #region ROM Member

        /// <summary>
        /// Both regions start shown and all row values start at 1, matching the values ManageUI
        /// resets to.
        /// </summary>
        private bool _IsShowData                = true;
        private bool _IsShowBootMemory          = true;
        private int _DataRowSpan                = 1;
        private int _BootMemoryRow              = 1;
        private int _BootMemoryRowSpan          = 1;

        /// <summary>
        /// Null means no image for that region; start addresses default to 0.
        /// </summary>
        private byte[] _Code;
        private uint _CodeStartAddress;

        private byte[] _Data;
        private uint _DataStartAddress;

        private byte[] _BootMemory;
        private uint _BootMemoryStartAddress;

        #endregion

        #region ROM Property
        public byte[] Code
        {
            get { return _Code; }
            set
            {
                this._Code  = value;
                this.NotifyOfPropertyChange(() => this.Code);
            }
        }

        /// <summary>
        /// Start addresses are plain numbers copied from chip info; nothing here checks them
        /// against the array lengths.
        /// </summary>
        public uint CodeStartAddress
        {
            get { return _CodeStartAddress; }
            set
            {
                this._CodeStartAddress = value;
                this.NotifyOfPropertyChange(() => this.CodeStartAddress);
            }
        }

        public byte[] Data
        {
            get { return _Data; }
            set
            {
                this._Data = value;
                this.NotifyOfPropertyChange(() => this.Data);
            }
        }

        public uint DataStartAddress
        {
            get { return _DataStartAddress; }
            set
            {
                this._DataStartAddress = value;
                this.NotifyOfPropertyChange(() => this.DataStartAddress);
            }
        }

        /// <summary>
        /// Setting a show flag does not rerun ManageUI; callers must do that themselves.
        /// </summary>
        public bool IsShowData
        {
            get { return _IsShowData; }
            set
            {
                this._IsShowData = value;
                this.NotifyOfPropertyChange(() => this.IsShowData);
            }
        }

        public byte[] BootMemory
        {
            get { return _BootMemory; }
            set
            {
                this._BootMemory = value;
                this.NotifyOfPropertyChange(() => this.BootMemory);
            }
        }

        public uint BootMemoryStartAddress 
        {
            get { return _BootMemoryStartAddress; }
            set
            {
                this._BootMemoryStartAddress = value;
                this.NotifyOfPropertyChange(() => this.BootMemoryStartAddress);
            }
        }

        public bool IsShowBootMemory
        {
            get { return _IsShowBootMemory; }
            set
            {
                this._IsShowBootMemory = value;
                this.NotifyOfPropertyChange(() => this.IsShowBootMemory);
            }
        }

        /// <summary>
        /// 預設值爲一排，用以幫資料Gird排高
        /// 當不顯示 Boot Memory 時，把 RowSpan 變爲 2，使Data Grid變滿整個分頁
        /// </summary>
        public int DataRowSpan
        {
            get { return _DataRowSpan; }
            set 
            {
                this._DataRowSpan = value;
                this.NotifyOfPropertyChange(() => this.DataRowSpan);
            }
        }

        /// <summary>
        /// Grid row index of the boot memory grid: 1 puts it below data, 0 puts it at the top.
        /// </summary>
        public int BootMemoryRow
        {
            get { return _BootMemoryRow; }
            set 
            {
                this._BootMemoryRow = value;
                this.NotifyOfPropertyChange(() => this.BootMemoryRow);
            }
        }

        /// <summary>
        /// Span 2 lets boot memory fill both rows when it is shown alone.
        /// </summary>
        public int BootMemoryRowSpan
        {
            get { return _BootMemoryRowSpan; }
            set 
            {
                this._BootMemoryRowSpan = value;
                this.NotifyOfPropertyChange(() => this.BootMemoryRowSpan);
            }
        }


        #endregion
        
        #region Methods
        /// <summary>
        /// Starts from the default layout, which changes only when exactly one of data and boot
        /// memory is shown. Boot memory alone moves to row 0 with span 2, and data alone gets
        /// span 2.
        /// </summary>
        public virtual void ManageUI()
        {
            // Resets first, so a previous single-region layout never survives a flag change. For
            // example, data false and boot memory false leave 1, 1, 1 because the two flags are
            // equal.
            this.DataRowSpan        = 1;
            this.BootMemoryRow      = 1;
            this.BootMemoryRowSpan  = 1;
            if(this.IsShowBootMemory != this.IsShowData)
            {
                if (this.IsShowBootMemory)
                {
                    this.BootMemoryRow      = 0;

                    this.BootMemoryRowSpan  = 2;
                }
                else
                {
                    this.DataRowSpan        = 2;
                }
            }            
        }

        /// <summary>
        /// Copies the row values directly instead of rerunning ManageUI on the target.
        /// </summary>
        public virtual void CopyTo(HT32HexDataViewModelBase another)
        {
            // Equal hash codes end the copy, so copying an instance onto itself does nothing.
            if (another.GetHashCode() == this.GetHashCode())
                return;

            // Each assignment goes through the target's setter, so the target raises a change
            // notice for each property.
            another.CodeStartAddress        = this.CodeStartAddress;
            // ToArray gives the target its own array, so later edits to one buffer do not reach
            // the other; a null array stays null.
            another.Code                    = Code != null ? Code.ToArray() : null;

            another.IsShowData              = this.IsShowData;
            another.DataStartAddress        = this.DataStartAddress;
            another.DataRowSpan             = this.DataRowSpan;
            another.Data                    = this.Data != null ? this.Data.ToArray() : null;

            another.IsShowBootMemory        = this.IsShowBootMemory;
            another.BootMemoryStartAddress  = this.BootMemoryStartAddress;
            another.BootMemoryRow           = this.BootMemoryRow;
            another.BootMemoryRowSpan       = this.BootMemoryRowSpan;
            another.BootMemory              = this.BootMemory != null ? this.BootMemory.ToArray() : null;

        }
        #endregion
    }
}

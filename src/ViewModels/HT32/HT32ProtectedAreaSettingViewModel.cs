/*
 * Dialog view model that shows the protectable flash blocks of a 32-bit HT32 MCU as checkable
 * items and writes the choices back into its option-byte struct. init fetches the MCU description,
 * minimum page size, block-range list and option-format struct through IC_Manager_Agent, then
 * calls updataBlockView to build the bound collections. A block counts as selected when its stored
 * bit in OB_PP0..OB_PP3 is clear, so selection is the inverse of the bit both on load and in
 * TryClose. OnSelectPageChanged and setSelectAll keep NewSelectPage matching the checked entries
 * of BlockList. TryClose stores flags and bits, pushes the struct back into the MCU info and
 * closes with a true dialog result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using HOPE5000.Model;
using HOPE5000.Core;
using System.Windows.Media;
using System.Windows;
using static HOPE5000.Core.MCU_INFO_32BIT;
using Syvadex.Util;
using System.ComponentModel;
using HOPE5000.Langs;

namespace HOPE5000.ViewModels.HT32
{
    /*
     *@function: 受保护区域设置窗口
     */
    public class HT32ProtectedAreaSettingViewModel:Screen
    {
        //分块列表
        private ObservableCollection<PageModel> _BlockList;
        /// <summary>
        /// One PageModel per block; each one's SectionIdex is its index here and in SelectPage,
        /// since both lists are filled in the same loop.
        /// </summary>
        public ObservableCollection<PageModel> BlockList
        {
            get { return _BlockList; }
            set { _BlockList = value; NotifyOfPropertyChange(() => BlockList); }
        }

        //左右视图绑定，设置为只读视图
        private ObservableCollection<string> _ItemsPageAddres;
        /// <summary>
        /// Hex start-address labels, one for every second or fourth block depending on the layout
        /// chosen in updataBlockView.
        /// </summary>
        public ObservableCollection<string> ItemsPageAddres
        {
            get { return _ItemsPageAddres; }
            set { _ItemsPageAddres = value; NotifyOfPropertyChange(() => ItemsPageAddres); }
        }

        //选择的区域
        private ObservableCollection<DataSection> _SelectPage;
        /// <summary>
        /// Holds one entry per block, checked or not; BlockIsChecked and setSelectAll copy each
        /// block's IsSelected into the entry at the same index.
        /// </summary>
        public ObservableCollection<DataSection> SelectPage
        {
            get { return _SelectPage; }
            set
            {
                _SelectPage = value; NotifyOfPropertyChange(() => SelectPage);
               
            }
        }

        //选择的区域
        private ObservableCollection<Syvadex.Controls.DataSection> _NewSelectPage;
        /// <summary>
        /// Holds only the sections of checked blocks. Each entry is the same object as some
        /// PageModel's _NewDataSection, which lets OnSelectPageChanged find and remove it by
        /// reference.
        /// </summary>
        public ObservableCollection<Syvadex.Controls.DataSection> NewSelectPage
        {
            get { return _NewSelectPage; }
            set
            {
                _NewSelectPage = value; NotifyOfPropertyChange(() => NewSelectPage);

            }
        }

        //数据信息
        private byte[] _MTPData;
        public byte[] MTPData
        {
            get { return _MTPData; }
            set
            {
                _MTPData = value; NotifyOfPropertyChange(() => MTPData);
            }
        }
        /// <summary>
        /// Added to every displayed address; the StartIndex/EndIndex offsets in NewSelectPage leave
        /// it out.
        /// </summary>
        private uint _DataStartAddress;
        public uint DataStartAddress
        {
            get { return _DataStartAddress; }
            set
            {
                _DataStartAddress = value; NotifyOfPropertyChange(() => DataStartAddress);
            }
        }

        //页面大小选择列表、绑定的数据类型要和视图一致
        private ObservableCollection<string> _PageSizeList;
        public ObservableCollection<string> PageSizeList
        {
            get { return _PageSizeList; }
            set { _PageSizeList = value; NotifyOfPropertyChange(() => PageSizeList); }
        }
        /// <summary>
        /// Set to 0 in init once PageSizeList holds its single entry.
        /// </summary>
        private int _PageSizeIndex = -1;
        public int PageSizeIndex
        {
            get { return _PageSizeIndex; }
            set
            {
                _PageSizeIndex = value;
                NotifyOfPropertyChange(() => PageSizeIndex);
              
            }
        }

        /// <summary>
        /// Replaced in init by the MCU's minimum page size; block addresses are page numbers times
        /// this value, counted from DataStartAddress.
        /// </summary>
        private int MinPageSize = 512;

        //在当前选中大小下设置的页面数
        private int PageCount = 0;

        //一块中包含多少页，值从 1,2,4 中选择
        private int PagesInABlock = 0;

        //烧写选项：Option Byte 保护标志
        private bool _OptionByteProtectionFlag = false;
        public bool OptionByteProtectionFlag
        {
            get { return _OptionByteProtectionFlag; }
            set
            {
                _OptionByteProtectionFlag = value;
                NotifyOfPropertyChange(() => OptionByteProtectionFlag);

            }
        }

        //烧写选项：Flash Security 保护标志
        private bool _FlashSecurityProtectionFlag = false;
        public bool FlashSecurityProtectionFlag
        {
            get { return _FlashSecurityProtectionFlag; }
            set
            {
                _FlashSecurityProtectionFlag = value;
                NotifyOfPropertyChange(() => FlashSecurityProtectionFlag);

            }
        }

        //32 bit info
        private MCU_INFO_NBIT _mcuInfo;
        private MCU_Info_32Bit _info;
        private object _optionFormatStruct = null;
        /// <summary>
        /// Bit i is the stored protection bit of block i, read from OB_PP0 through OB_PP3; null
        /// until init finds an OPTION_FORMAT0 struct.
        /// </summary>
        private BitArray _blockBitArray = null;
        /// <summary>
        /// Block ranges as text, each a single page such as "5" or a span such as "4~7"; the
        /// entry's position is the block's bit index.
        /// </summary>
        private List<string> _configList = null;

        #region // init()
        public void init(MCU_INFO_NBIT mcuInfo, byte[] data, uint startAddress = 0)
        {
            this.DataStartAddress = startAddress;
            this.MTPData = data;
            this._mcuInfo = mcuInfo;
            object obj = null;
            // If the lookup fails or the result is not 32-bit info, _configList stays null and
            // updataBlockView returns without building anything.
            if (IC_Manager_Agent.GetMcuInfo(mcuInfo.pInfo, ref obj) && obj!=null && obj is MCU_Info_32Bit)
            {
                this._info = (MCU_Info_32Bit)obj;
                this.MinPageSize = this._info.OptionalItems.MinPageSize;
                // Only the minimum page size is offered, followed by the localized word from
                // Lang.Word.
                this.PageSizeList = new ObservableCollection<string> { this.MinPageSize.ToString()+Lang.Word };
                this.PageSizeIndex = 0;

                this._configList = IC_Manager_Agent.HT32_GetProtectionOrSectorConfigList(this._info.OptionalItems.ProtectionOrSectorConfig);
                this._optionFormatStruct = IC_Manager_Agent.HT32_GetOptionFormatStruct(_info);
                if (this._optionFormatStruct != null && this._optionFormatStruct is OPTION_FORMAT0)
                {
                    OPTION_FORMAT0 format = (OPTION_FORMAT0)this._optionFormatStruct;
                    this.OptionByteProtectionFlag = format.OptionByteProtectionFlag;
                    this.FlashSecurityProtectionFlag = format.FlashSecurityProtectionFlag;
                    // BitArray takes each int least significant bit first, so block 33 reads bit 1
                    // of OB_PP1. For example, OB_PP0 = 0xFFFFFFFE leaves only bit 0 clear, which
                    // marks block 0 as selected.
                    this._blockBitArray = new BitArray(new int[] { (int)format.OB_PP0, (int)format.OB_PP1, (int)format.OB_PP2, (int)format.OB_PP3 });   //设置受保护区域位数组，32*4=128，最大到 Flash Memory Region：Page 127
                }
            }
            this.updataBlockView();
        }
        #endregion

        #region // 初始化(设置页面信息).OK
        /// <summary>
        /// Builds the same collections for blocks of equal size. Only SelectPage, BlockList and
        /// ItemsPageAddres are replaced, with no per-block sections or change handler.
        /// </summary>
        private void updataBlockView(int pageCount, int currentPageSize, int pagesInABlock, BitArray bitArr)
        {
            int nPagesInABlock = pagesInABlock, nBlockCount = this.PageCount / this.PagesInABlock;
            ObservableCollection<PageModel> blockList = new ObservableCollection<PageModel>();
            ObservableCollection<string> itemsPageAddress = new ObservableCollection<string>();
            ObservableCollection<DataSection> selectPage = new ObservableCollection<DataSection>();

            //有不足 nPagesInABlock 块的情况
            int moreThanOne = this.PageCount % this.PagesInABlock;
            bool hasTheLastPage = moreThanOne > 0;
            if (hasTheLastPage)
            {
                nBlockCount++;
            }

            int divCount = (pagesInABlock > 1 ? 2 : 4); //多页一块的情况左右视图文字间距变化，当然除了这个变化外，整个布局肯定是要变化的
            int minWidth = 45; //为了美观，自定义该属性
            if (pagesInABlock > 1)
                minWidth *= 2; //勾选框长度而随之改变

            if (bitArr == null || bitArr.Length < nBlockCount)
            {
                Console.WriteLine("error-->ProtectedArea block not match");
            }

            for (int i = 0; i < nBlockCount; i++)
            {
                // When the pages do not divide evenly, the final block covers only the remainder;
                // e.g. 10 pages at 4 per block gives 0~3, 4~7 and 8~9.
                if (hasTheLastPage && i == nBlockCount - 1)
                {
                    nPagesInABlock = moreThanOne;
                }

                int startAddress = (int)this.DataStartAddress + i * currentPageSize * pagesInABlock;
                int endAddress = startAddress + currentPageSize * nPagesInABlock - 1;
                string strStartAddress = startAddress.ToString("X4");
                // A clear bit means selected, hence the negation; blocks past the end of the bit
                // array show as unselected.
                bool b = (bitArr != null && bitArr.Length > i ? !bitArr[i] : false);
                int nStartPage = i * pagesInABlock;
                int nEndPage = nStartPage + nPagesInABlock - 1;

                //组织显示的文本
                string tagHeader = nStartPage == nEndPage ? nStartPage.ToString() :
                    string.Format("{0}~{1}", nStartPage, nEndPage);

                PageModel pageModel = new PageModel()
                {
                    SectionIdex = selectPage.Count,
                    nStartPage = nStartPage,
                    nEndPage = nEndPage,
                    Header = tagHeader,
                    Tip = string.Format("0x{0}~0x{1}", strStartAddress, endAddress.ToString("X4")),
                    IsSelected = b,
                    BtnWidth = minWidth
                };
                blockList.Add(pageModel);

                selectPage.Add(new DataSection
                {
                    IsSelected = b,
                    dataColor = Brushes.Red,
                    nStartPage = i,
                    nEndPage = i,
                    nStartAddress = startAddress,
                    nEndAddress = endAddress
                });

                if (i % divCount == 0)
                {
                    itemsPageAddress.Add(strStartAddress + ":");
                }
            }

            
            this.SelectPage = selectPage;   //旧命名方式数据与新的双向绑定
            this.BlockList = blockList;
            this.ItemsPageAddres = itemsPageAddress;
        }

        /// <summary>
        /// Adds the block's section to NewSelectPage when its checkbox turns on and removes it when
        /// it turns off. The IndexOf lookup keeps a section from being added twice or removed when
        /// absent. Other property changes, and calls made before NewSelectPage exists, are ignored.
        /// </summary>
        public void OnSelectPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == null || !(sender is PageModel))
            {
                return;
            }
            PageModel model = sender as PageModel;
            if (e.PropertyName == "IsSelected" && NewSelectPage != null)
            {
                int nIndex = NewSelectPage.IndexOf(model._NewDataSection);
                if (model.IsSelected)
                {
                    if (nIndex < 0) NewSelectPage.Add(model._NewDataSection);
                }
                else
                {
                    if (nIndex >= 0) NewSelectPage.RemoveAt(nIndex);
                }


            }
        }
        /// <summary>
        /// Builds one block per _configList entry from the page ranges and the stored protection
        /// bits. The four collections are built locally and then assigned, so each bound property
        /// is replaced once. The method exits with nothing changed if the config list or bit array
        /// is missing or MinPageSize is not positive.
        /// </summary>
        private void updataBlockView()
        {
            if ( this._configList == null || this._blockBitArray == null || this.MinPageSize <=0)
            {
                return;
            }
            ObservableCollection<PageModel> blockList = new ObservableCollection<PageModel>();
            ObservableCollection<string> itemsPageAddress = new ObservableCollection<string>();
            ObservableCollection<DataSection> selectPage = new ObservableCollection<DataSection>();
            ObservableCollection<Syvadex.Controls.DataSection> newSelectPage = new ObservableCollection<Syvadex.Controls.DataSection>();

            // The layout is chosen by whether any block spans several pages ('~' after at least
            // one character); the match counts as found when the returned index is non-negative.
            bool flag = Syvadex.Util.Tool.IndexOf<string>(this._configList, (s) => (s.IndexOf('~') > 0)) >= 0;
            int divCount = (flag ? 2 : 4); //多页一块的情况左右视图文字间距变化，当然除了这个变化外，整个布局肯定是要变化的
            int minWidth = 45; //为了美观，自定义该属性
            if (flag)
                minWidth *= 2; //勾选框长度而随之改变

            // A short bit array is only logged; the loop still runs and treats missing bits as
            // unselected.
            if (this._blockBitArray.Length < this._configList.Count)
            {
                Console.WriteLine("error-->ProtectedArea block not match");
            }

            for (int i = 0; i < this._configList.Count; i++)
            {
                string[] datas = this._configList[i].Split('~');
                int nStartPage = 0;
                // A part that fails to parse becomes 0; a single number gives a one-page block.
                int.TryParse(datas[0], out nStartPage);
                int nEndPage = nStartPage;
                if (datas.Length > 1)
                {
                    int.TryParse(datas[1], out nEndPage);
                }
                int nPagesInABlock = nEndPage - nStartPage + 1;

                // Example: "4~7" with MinPageSize 1024 and DataStartAddress 0 gives start 4096 and
                // end 4096 + 4*1024 - 1 = 8191, shown as "0x1000~0x1FFF".
                int startAddress = (int)this.DataStartAddress + nStartPage * this.MinPageSize;
                int endAddress = startAddress + nPagesInABlock * this.MinPageSize - 1;
                string strStartAddress = startAddress.ToString("X4");
                bool b = (this._blockBitArray != null && this._blockBitArray.Length > i ? !this._blockBitArray[i] : false);
                string tagHeader = this._configList[i];

                PageModel pageModel = new PageModel()
                {
                    SectionIdex = selectPage.Count,
                    nStartPage = nStartPage,
                    nEndPage = nEndPage,
                    Header = tagHeader,
                    Tip = string.Format("0x{0}~0x{1}", strStartAddress, endAddress.ToString("X4")),
                    IsSelected = b,
                    BtnWidth = minWidth
                };
                // Offsets are page numbers times page size without DataStartAddress; for "4~7" at
                // 1024 bytes they run from 4096 to 8191.
                pageModel._NewDataSection = new Syvadex.Controls.DataSection()
                    {
                        Color = Brushes.Red,
                        StartIndex = nStartPage * this.MinPageSize,
                        EndIndex = (nEndPage + 1) * this.MinPageSize - 1
                    };
                // The handler is attached only after IsSelected is set, so initially checked
                // blocks are added here directly instead of through OnSelectPageChanged.
                if(pageModel.IsSelected)
                {
                    newSelectPage.Add(pageModel._NewDataSection);
                }
                pageModel.PropertyChanged += OnSelectPageChanged;

                blockList.Add(pageModel);

                selectPage.Add(new DataSection
                {
                    IsSelected = b,
                    dataColor = Brushes.Red,
                    nStartPage = i,
                    nEndPage = i,
                    nStartAddress = startAddress,
                    nEndAddress = endAddress
                });

                // i % divCount puts one address label at the start of each row of 2 or 4 blocks.
                if (i % divCount == 0)
                {
                    itemsPageAddress.Add(strStartAddress + ":");
                }
            }


            this.SelectPage = selectPage;   //旧命名方式数据与新的双向绑定
            this.BlockList = blockList;
            this.ItemsPageAddres = itemsPageAddress;
            this.NewSelectPage = newSelectPage;
        }
        #endregion

        #region // 点击事件.OK
        /// <summary>
        /// Sets every block and both protection flags to isSelect. The handler is detached around
        /// each IsSelected change so NewSelectPage is not edited entry by entry. Instead, a fresh
        /// list of the checked sections is built and assigned once.
        /// </summary>
        private void setSelectAll(bool isSelect)
        {
            ObservableCollection<Syvadex.Controls.DataSection> newSelectPage = new ObservableCollection<Syvadex.Controls.DataSection>();
            if (this.SelectPage == null || this.BlockList == null)
            {
                return;
            }
            // SelectPage sets the loop bound; a BlockList entry is touched only where its index is
            // also in range.
            for (int i = 0; i < this.SelectPage.Count ; i++)
            {
                this.SelectPage[i].IsSelected = isSelect;
                if (i < this.BlockList.Count)
                {
                    this.BlockList[i].PropertyChanged -= OnSelectPageChanged;
                    this.BlockList[i].IsSelected = isSelect;
                    if (this.BlockList[i].IsSelected && this.BlockList[i]._NewDataSection != null)
                    {
                        newSelectPage.Add(this.BlockList[i]._NewDataSection);
                    }
                    this.BlockList[i].PropertyChanged += OnSelectPageChanged;
                }
            }
            this.NewSelectPage = newSelectPage;
            // Select All and Clear All also switch both option flags, not just the blocks.
            this.OptionByteProtectionFlag = isSelect;
            this.FlashSecurityProtectionFlag = isSelect;
        }

        //选择所有按钮
        public void SelectAll()
        {
            setSelectAll(true);
        }

        //不选择所有按钮
        public void ClearAll()
        {
            setSelectAll(false);
        }

        //主列表项选中复选框
        public void BlockIsChecked(object sender)
        {
            PageModel model = sender as PageModel;
            // SectionIdex equals the block's SelectPage index, so only that entry is updated,
            // after a bounds check.
            if (model != null && model.SectionIdex >= 0 && model.SectionIdex < SelectPage.Count)
            {
                SelectPage[model.SectionIdex].IsSelected = model.IsSelected;
            }
        }
        #endregion

        #region // 关闭对话框.OK
        public void TryClose()
        {
            // Without MCU info, an option struct or a block list, nothing is written back, but the
            // dialog still closes with a true result.
            if (this._mcuInfo != null && this._optionFormatStruct != null && this.BlockList != null)
            {
                Syvadex.Util.Tool.TryUpdateFieldValue(_optionFormatStruct, "OptionByteProtectionFlag", OptionByteProtectionFlag);
                Syvadex.Util.Tool.TryUpdateFieldValue(_optionFormatStruct, "FlashSecurityProtectionFlag", FlashSecurityProtectionFlag);
                if (this._optionFormatStruct is OPTION_FORMAT0)
                {
                    // Starting from all ones leaves every bit past the last block set, which marks
                    // those blocks as not selected.
                    BitArray arrBit = new BitArray(128, true);
                    for (int i = 0; i < this.BlockList.Count ; i++)
                    {
                        if(i < arrBit.Length)
                        arrBit[i] = !this.BlockList[i].IsSelected;
                    }
                    // 128 bits copy into 4 ints, least significant bit first, matching the order
                    // init used to read them.
                    int[] PPBit = new int[arrBit.Length / 32]; //32 bit long data to copy
                    arrBit.CopyTo(PPBit, 0);
                    for (int i = 0; i < PPBit.Length; i++)
                    {
                        uint value = (uint)PPBit[i];
                        // Each int goes into OB_PP0..OB_PP3 as a uint; e.g. only block 0 selected
                        // gives OB_PP0 = 0xFFFFFFFE and the other three 0xFFFFFFFF.
                        Syvadex.Util.Tool.TryUpdateFieldValue(this._optionFormatStruct, "OB_PP" + i, value);
                    }
                }
                // The edited struct is written into _info first, and _info is then stored back
                // into _mcuInfo.pInfo, so this order is required.
                IC_Manager_Agent.HT32_UpdateOptionFormatStruct(_info, _optionFormatStruct);
                IC_Manager_Agent.UpdateMcuInfo<MCU_Info_32Bit>(ref _mcuInfo.pInfo, ref _info, true);
            }
            (GetView() as Window).DialogResult = true;
        }
        #endregion
    }
}

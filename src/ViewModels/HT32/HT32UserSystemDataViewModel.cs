/*
 * Lets a dialog edit the option settings of a 32-bit MCU, built on Caliburn.Micro. init fetches
 * the MCU's 32-bit info and its option format object, which is either OPTION_FORMAT1 or
 * OPTION_FORMAT2. It copies that object's fields into bindable properties and turns the four EPP
 * bytes into a bit array with one button per configured block. SelectAll, ClearAll and
 * BlockIsChecked flip bits in that array and refresh the EPP hex shown in the sector labels.
 * TryClose writes the properties and bits back into the format object, pushes it through
 * IC_Manager_Agent into the MCU info, and then closes the dialog with a true result.
 */
using Caliburn.Micro;
using Syvadex.Util;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_32BIT;
using System.Collections.ObjectModel;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32UserSystemDataViewModel : Screen
    {
        /// <summary>
        /// Holds a copy made with ToArray in init, so edits stay here until TryClose copies them
        /// element by element into the format object's own array.
        /// </summary>
        private byte[] _UserData;

        public string OptionType
        {
            get { return _OptionType; }
            set
            {
                _OptionType = value;
                NotifyOfPropertyChange(() => OptionType);
            }
        }

        public byte[] UserData
        {
            get { return _UserData; }
            set
            {
                _UserData = value;
                NotifyOfPropertyChange(() => UserData);
            }
        }
        public int SramSizeIndex
        {
            get { return _SramSizeIndex; }
            set
            {
                _SramSizeIndex = value;
                NotifyOfPropertyChange(() => SramSizeIndex);
            }
        }
        public bool WDT_ATO_EN
        {
            get { return _WDT_ATO_EN; }
            set
            {
                _WDT_ATO_EN = value;
                NotifyOfPropertyChange(() => WDT_ATO_EN);
            }
        }
        public bool DEPSLP_RST
        {
            get { return _DEPSLP_RST; }
            set
            {
                _DEPSLP_RST = value;
                NotifyOfPropertyChange(() => DEPSLP_RST);
            }
        }
        public bool STDBY_RST
        {
            get { return _STDBY_RST; }
            set
            {
                _STDBY_RST = value;
                NotifyOfPropertyChange(() => STDBY_RST);
            }
        }
        public bool BTOPT
        {
            get { return _BTOPT; }
            set
            {
                _BTOPT = value;
                NotifyOfPropertyChange(() => BTOPT);
            }
        }
        public bool BOOT1
        {
            get { return _BOOT1; }
            set
            {
                _BOOT1 = value;
                NotifyOfPropertyChange(() => BOOT1);
            }
        }
        public bool DEPSLP_WDT
        {
            get { return _DEPSLP_WDT; }
            set
            {
                _DEPSLP_WDT = value;
                NotifyOfPropertyChange(() => DEPSLP_WDT);
            }
        }
        public bool STDBY_WDT
        {
            get { return _STDBY_WDT; }
            set
            {
                _STDBY_WDT = value;
                NotifyOfPropertyChange(() => STDBY_WDT);
            }
        }

        public ObservableCollection<PageModel> BlockList
        {
            get { return _BlockList; }
            set
            {
                _BlockList = value;
                NotifyOfPropertyChange(() => BlockList);
            }
        }

        public ObservableCollection<string> ItemsPageAddres
        {
            get { return _ItemsPageAddres; }
            set
            {
                _ItemsPageAddres = value;
                NotifyOfPropertyChange(() => ItemsPageAddres);
            }
        }





        //-------------------------------
        private string _OptionType = "";
        /// <summary>
        /// Stays -1, meaning no list entry is chosen, unless init finds an OPTION_FORMAT1, which is
        /// the only case that sets it.
        /// </summary>
        private int _SramSizeIndex = -1;
        private bool _WDT_ATO_EN;
        private bool _DEPSLP_RST;
        private bool _STDBY_RST;
        private bool _BTOPT;
        private bool _BOOT1;
        private bool _DEPSLP_WDT;
        private bool _STDBY_WDT;

        private ObservableCollection<PageModel> _BlockList;
        private ObservableCollection<string> _ItemsPageAddres;

        MCU_INFO_NBIT _mcuInfo;
        MCU_Info_32Bit _info;
        object _optionFormatStruct;
        /// <summary>
        /// Built from _blockByteArray, so bit i is bit i%8 of byte i/8, counted from the least
        /// significant bit. A cleared bit is shown as a selected block. This array and the
        /// PageModel list must be kept in step by hand.
        /// </summary>
        BitArray _blockBitArray = null;
        /// <summary>
        /// Holds EPP_0..EPP_3 in order, so byte index n matches field "EPP_" + n when TryClose
        /// writes the bytes back.
        /// </summary>
        byte[] _blockByteArray = null;
        List<string> _configList = null;

        public HT32UserSystemDataViewModel()
        {
            
        }

        /// <summary>
        /// If the info lookup fails or does not give an MCU_Info_32Bit, nothing is set and TryClose
        /// later only closes the dialog. Block buttons appear only when a format object is found
        /// and the config list is not null.
        /// </summary>
        public void init(MCU_INFO_NBIT mcuInfo)
        {
            _mcuInfo = mcuInfo;
            object mcu_Info_32 = null;
            if (IC_Manager_Agent.GetMcuInfo(mcuInfo.pInfo, ref mcu_Info_32))
            {
                if (mcu_Info_32 != null && mcu_Info_32 is MCU_Info_32Bit)
                {
                    _info = (MCU_Info_32Bit)mcu_Info_32;

                    OptionType = _info.OptionType.ToString();
                    _configList = IC_Manager_Agent.HT32_GetProtectionOrSectorConfigList(_info.OptionalItems.ProtectionOrSectorConfig);
                    _optionFormatStruct = IC_Manager_Agent.HT32_GetOptionFormatStruct(_info);

                    if (_optionFormatStruct != null)
                    {
                        if (_optionFormatStruct is OPTION_FORMAT1)
                        {
                            var xx = (OPTION_FORMAT1)_optionFormatStruct;
                            UserData = xx.UserData.ToArray();
                            // Any SRAM size other than em96KB shows as index 1. TryClose maps
                            // index 1 back to em224KB, so another stored size is overwritten on
                            // save.
                            SramSizeIndex = (xx.SRAM_Size == SRAM_MEMORY_SIZE.em96KB ? 0 : 1);
                            WDT_ATO_EN = xx.WDT_ATO_EN;
                            DEPSLP_RST = xx.DEPSLP_RST;
                            STDBY_RST = xx.STDBY_RST;
                            BTOPT = xx.BTOPT;
                            _blockByteArray = new byte[]
                                {
                                    xx.EPP_0,
                                    xx.EPP_1,
                                    xx.EPP_2,
                                    xx.EPP_3
                                };
                        }
                        else if (_optionFormatStruct is OPTION_FORMAT2)
                        {
                            var xx = (OPTION_FORMAT2)_optionFormatStruct;
                            UserData = xx.UserData.ToArray();
                            WDT_ATO_EN = xx.WDT_ATO_EN;
                            DEPSLP_RST = xx.DEPSLP_RST;
                            STDBY_RST = xx.STDBY_RST;
                            BOOT1 = xx.BOOT1;
                            DEPSLP_WDT = xx.DEPSLP_WDT;
                            STDBY_WDT = xx.STDBY_WDT;
                            _blockByteArray = new byte[]
                                {
                                    xx.EPP_0,
                                    xx.EPP_1,
                                    xx.EPP_2,
                                    xx.EPP_3
                                };

                        }

                        if (_blockByteArray != null)
                        {
                            _blockBitArray = new BitArray(_blockByteArray);
                        }
                    }

                    // Called even when no format object was found; it returns at once in that case
                    // because _blockBitArray is still null.
                    updataBlockView();
                }
            }
        }

        void updataBlockView()
        {
            if (_blockBitArray == null || _configList == null)
                return;

            ObservableCollection<PageModel> tmpList = new ObservableCollection<PageModel>();
            ObservableCollection<string> pageAddrStrList = new ObservableCollection<string>();
            int wid = 67;

            // A mismatch is only logged. Blocks past the end of the bit array are still listed,
            // but always as not selected.
            if (_blockBitArray.Length < _configList.Count)
            {
                System.Console.WriteLine("error-->sector block not match");
            }

            string startPageAddr = "";
            for (int i = 0; i < _configList.Count; i++)
            {
                // Inverts the bit, e.g. EPP_0 = 0xFE clears bit 0 only, so block 0 shows as
                // selected and blocks 1 to 7 do not.
                bool isSelect = (_blockBitArray != null && _blockBitArray.Length > i) ? !_blockBitArray[i] : false;
                string title = _configList[i];
                tmpList.Add(new PageModel() { Header = title, IsSelected = isSelect, BtnWidth = wid });
                // Each run of eight blocks gets one label: the start comes from the first title
                // before '~', the end from the last title after '~' (or the whole title if it has
                // no '~'). A final run of fewer than eight blocks gets no label.
                if (i % 8 == 0)
                {
                    startPageAddr = title;
                }
                else if (i % 8 == 7)
                {
                    string stAddr = startPageAddr.Split('~')[0];
                    var strAry = title.Split('~');
                    string endAddr = strAry.Length > 1 ? strAry[1] : strAry[0];
                    int index = i / 8;
                    // Label n covers blocks 8n..8n+7 and so shows EPP byte n, or 0xFF if the byte
                    // array is shorter.
                    int epp = (_blockByteArray != null && index >= 0 && _blockByteArray.Length > index) ? _blockByteArray[index] : 0xff;
                    pageAddrStrList.Add(string.Format("Sector {0}~{1}:\n(EPP{2}: 0x{3})", stAddr, endAddr, index, epp.ToString("X2")));
                }
            }

            BlockList = tmpList;
            ItemsPageAddres = pageAddrStrList;
        }
        /// <summary>
        /// Packs the bits into the bytes, then rewrites everything after the last "0x" in label i
        /// with byte i in two hex digits. This relies on label i belonging to byte i, as set up in
        /// updataBlockView.
        /// </summary>
        void UpdataEPPStr()
        {
            if (_blockBitArray != null && _blockByteArray != null)
            {
                _blockBitArray.CopyTo(_blockByteArray, 0);

                if (ItemsPageAddres != null)
                {
                    for (int i = 0; i < ItemsPageAddres.Count; i++)
                    {
                        if (_blockByteArray.Length <= i)
                        {
                            break;
                        }
                        var strTmp = ItemsPageAddres[i];
                        int j = strTmp.LastIndexOf("0x");
                        // A label with no "0x" (LastIndexOf gives -1) is left unchanged.
                        if (j > 0)
                        {
                            ItemsPageAddres[i] = string.Format("{0}{1})", strTmp.Substring(0, j + 2), _blockByteArray[i].ToString("X2"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the UI flag and the inverted bit together. Blocks with no bit behind them change
        /// only on screen.
        /// </summary>
        void setSelectAll(bool isSelect)
        {
            if (_blockBitArray != null && BlockList != null)
            {
                for (int i = 0; i < BlockList.Count; i++)
                {
                    BlockList[i].IsSelected = isSelect;
                    if (_blockBitArray.Length > i)
                    {
                        _blockBitArray[i] = !isSelect;
                    }
                }

                UpdataEPPStr();
            }
        }
        public void SelectAll()
        {
            setSelectAll(true);
        }
        public void ClearAll()
        {
            setSelectAll(false);
        }

        /// <summary>
        /// Uses md.IsSelected as it is at the time of the call, so the bound checkbox must already
        /// hold its new state when this runs.
        /// </summary>
        public void BlockIsChecked(object sender)
        {
            var md = sender as PageModel;
            if (md != null && BlockList != null)
            {
                int ix = BlockList.IndexOf(md);
                if (ix >= 0 && _blockBitArray != null && _blockBitArray.Length > ix)
                {
                    _blockBitArray[ix] = !md.IsSelected;
                    UpdataEPPStr();
                }
            }
        }

        /// <summary>
        /// The format-specific fields are written first, then the EPP bytes, then the format object
        /// goes into _info and _info into _mcuInfo.pInfo. The dialog result is set to true even
        /// when nothing was written.
        /// </summary>
        public void TryClose()
        {
            if (_mcuInfo != null && _optionFormatStruct != null)
            {
                if (_optionFormatStruct is OPTION_FORMAT1)
                {
                    var dt = (OPTION_FORMAT1)_optionFormatStruct;
                    UserData.CopyTo(dt.UserData, 0);
                    dt.SRAM_Size = SramSizeIndex == 0 ? SRAM_MEMORY_SIZE.em96KB : SRAM_MEMORY_SIZE.em224KB;
                    dt.WDT_ATO_EN = WDT_ATO_EN;
                    dt.DEPSLP_RST = DEPSLP_RST;
                    dt.STDBY_RST = STDBY_RST;
                    dt.BTOPT = BTOPT;

                    // Storing dt back keeps the changes if the format type is a value type, since
                    // the cast then unboxes a copy; for a reference type it is the same object.
                    _optionFormatStruct = dt;
                }
                else if (_optionFormatStruct is OPTION_FORMAT2)
                {
                    var dt = (OPTION_FORMAT2)_optionFormatStruct;

                    UserData.CopyTo(dt.UserData, 0);
                    dt.WDT_ATO_EN = WDT_ATO_EN;
                    dt.DEPSLP_RST = DEPSLP_RST;
                    dt.STDBY_RST = STDBY_RST;
                    dt.BOOT1 = BOOT1;
                    dt.DEPSLP_WDT = DEPSLP_WDT;
                    dt.STDBY_WDT = STDBY_WDT;

                    _optionFormatStruct = dt;
                }


                // Packs the current bits into bytes again so that selection changes made without
                // UpdataEPPStr are also saved.
                if (_blockBitArray != null && _blockByteArray != null)
                {
                    _blockBitArray.CopyTo(_blockByteArray, 0);

                    for (int i = 0; i < _blockByteArray.Length; i++)
                    {
                        var epp_val = _blockByteArray[i];
                        // Each byte is written by field name, so byte 2 goes to EPP_2. This runs
                        // after the reassignment above so it updates the object that is then
                        // passed on.
                        Tool.TryUpdateFieldValue(_optionFormatStruct, "EPP_" + i, epp_val);
                    }
                }

                IC_Manager_Agent.HT32_UpdateOptionFormatStruct(_info, _optionFormatStruct);
                IC_Manager_Agent.UpdateMcuInfo(ref _mcuInfo.pInfo, ref _info, true);
            }

            (this.GetView() as Window).DialogResult = true;
        }
    }
}

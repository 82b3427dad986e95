/*
 * Edits the security library settings of a 32-bit MCU in a dialog. init reads the MCU info, builds
 * a list of sector entries ("SectorN-0xADDR"), and sets PasswordSettingIndex (0 none, 1 enable, 2
 * disable, 3 both) from the stored flags, then the passwords and selected sectors. Each change of
 * PasswordSettingIndex goes through the class's own PropertyChanged handler. It swaps SectorList
 * between the full list and a single "N/A" entry and resets the selections when the list changes.
 * TryClose checks the passwords and sector order, writes everything into the info record, and
 * pushes it back only when no error was found.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_32BIT;
using HOPE5000.Langs;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32sLibSettingViewModel : Screen
    {
        /// <summary>
        /// 0 means neither password, 1 only enable, 2 only disable, 3 both. Only 1 and 3 use
        /// sectors.
        /// </summary>
        private int _PasswordSettingIndex;
        private List<string> _SectorList;
        private int _StartSectorIndex;
        private int _DataStartSectorIndex;
        private int _EndSectorIndex;
        private MCU_INFO_NBIT _mcuInfo;
        private MCU_Info_32Bit _info;
        private string _EnablePassword = "";
        private string _DisablePassword = "";
        /// <summary>
        /// Default label text. init replaces it with the data-start or instruction-start label.
        /// </summary>
        private string _DataOrInstrSectorStr = "指令区:";
        /// <summary>
        /// Filled once by init. SectorList points to this same list whenever sectors apply.
        /// </summary>
        private List<string> _SectorAllList = new List<string>();
        /// <summary>
        /// Shown when no enable password is set, so the sector combo boxes still have an entry.
        /// </summary>
        private List<string> _SectorNAList = new List<string> { "N/A" };

        public HT32sLibSettingViewModel()
        {
            // The constructor subscribes to its own notifications, so setting PasswordSettingIndex
            // anywhere also updates SectorList.
            this.PropertyChanged += HT32sLibSettingViewModel_PropertyChanged;
        }

        private void HT32sLibSettingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs arg)
        {
            if (arg == null)
            {
                return;
            }

            if (arg.PropertyName == "PasswordSettingIndex")
            {
                // Sectors apply only when the enable password is in use (index 1 or 3).
                bool isAllSector = (this.PasswordSettingIndex == 1 || this.PasswordSettingIndex == 3);

                var oldSectorList = SectorList;
                SectorList = (isAllSector) ? _SectorAllList : _SectorNAList;

                // Selections are reset only when an earlier list existed and the new one has a
                // different count. On the first set in init, oldSectorList is null, so the stored
                // sectors are kept. Switching from 1 to 3 keeps the same list and the same
                // selections.
                if (oldSectorList != null && oldSectorList.Count != SectorList.Count)
                {
                    StartSectorIndex = 0;
                    int dataStartSector = StartSectorIndex;
                    // Format 1 needs the data start after the start sector. For example, with a
                    // five-entry list this gives Start 0, DataStart 1, End 1. With the one-entry
                    // "N/A" list all three stay at 0.
                    if (_info.OptionType == emOptionType.emOptionFormat1 && SectorList.Count > dataStartSector + 1)
                    {
                        dataStartSector++;
                    }
                    DataStartSectorIndex = dataStartSector;
                    EndSectorIndex = DataStartSectorIndex;
                }
            }
        }

        public int PasswordSettingIndex
        {
            get
            {
                return this._PasswordSettingIndex;
            }
            set
            {
                this._PasswordSettingIndex = value;
                this.NotifyOfPropertyChange(() => this.PasswordSettingIndex);
            }
        }

        public string EnablePassword
        {
            get
            {
                return this._EnablePassword;
            }
            set
            {
                this._EnablePassword = value;
                this.NotifyOfPropertyChange(() => this.EnablePassword);
            }
        }

        public string DisablePassword
        {
            get
            {
                return this._DisablePassword;
            }
            set
            {
                this._DisablePassword = value;
                this.NotifyOfPropertyChange(() => this.DisablePassword);
            }
        }

        public string DataOrInstrSectorStr
        {
            get
            {
                return this._DataOrInstrSectorStr;
            }
            set
            {
                this._DataOrInstrSectorStr = value;
                this.NotifyOfPropertyChange(() => this.DataOrInstrSectorStr);
            }
        }

        public List<string> SectorList
        {
            get
            {
                return this._SectorList;
            }
            set
            {
                this._SectorList = value;
                this.NotifyOfPropertyChange(() => this.SectorList);
            }
        }

        public int StartSectorIndex
        {
            get
            {
                return this._StartSectorIndex;
            }
            set
            {
                this._StartSectorIndex = value;
                this.NotifyOfPropertyChange(() => this.StartSectorIndex);
            }
        }

        public int DataStartSectorIndex
        {
            get
            {
                return this._DataStartSectorIndex;
            }
            set
            {
                this._DataStartSectorIndex = value;
                this.NotifyOfPropertyChange(() => this.DataStartSectorIndex);
            }
        }

        public int EndSectorIndex
        {
            get
            {
                return this._EndSectorIndex;
            }
            set
            {
                this._EndSectorIndex = value;
                this.NotifyOfPropertyChange(() => this.EndSectorIndex);
            }
        }

        /// <summary>
        /// _info is set before PasswordSettingIndex, because the PropertyChanged handler reads
        /// _info.OptionType.
        /// </summary>
        public void init(MCU_INFO_NBIT mcuInfo)
        {
            _mcuInfo = mcuInfo;

            object infoObj = null;
            if (IC_Manager_Agent.GetMcuInfo(mcuInfo.pInfo, ref infoObj) && infoObj != null && infoObj is MCU_Info_32Bit)
            {
                _info = (MCU_Info_32Bit)infoObj;

                uint programSizeByBytes = _info.DataInfo.ProgramSizeByBytes;
                uint programStartAddress = _info.DataInfo.ProgramStartAddress;
                ushort minPageProgramSize = _info.OptionalItems.MinPageSize;

                // Integer division drops any partial sector: 65536 bytes with a 1024-byte page
                // gives 64. A page size of 0 throws DivideByZeroException.
                uint sectorCount = programSizeByBytes / minPageProgramSize;
                bool isDataStartSector = (_info.OptionType == emOptionType.emOptionFormat1);
                //指令区从第1个Sector算起，Option=1时从第3个Sector算起
                int iStartSector = isDataStartSector ? 2 : 0;

                DataOrInstrSectorStr = isDataStartSector ? Lang.DataStartSector : Lang.INSTRStartSector;

                for (int i = iStartSector; i < sectorCount; i++)
                {
                    // Address of sector i. With start 0 and a 1024-byte page, i = 2 gives
                    // "Sector2-0x800".
                    long size = programStartAddress + (minPageProgramSize * i);
                    string strItem = string.Format("Sector{0}-0x{1}", i.ToString(), size.ToString("X"));
                    _SectorAllList.Add(strItem);
                }

                //检验读取的使能标志和禁用标志
                if (_info.SecurityLibrary.DisableSecurityLibraryFlag && _info.SecurityLibrary.EnableSecurityLibraryFlag)
                {
                    PasswordSettingIndex = 3;
                    EnablePassword = _info.SecurityLibrary.EnablePassword.ToString("X");
                    DisablePassword = _info.SecurityLibrary.DisablePassword.ToString("X");
                }
                else if (_info.SecurityLibrary.DisableSecurityLibraryFlag)
                {
                    PasswordSettingIndex = 2;
                    DisablePassword = _info.SecurityLibrary.DisablePassword.ToString("X");
                }
                else if (_info.SecurityLibrary.EnableSecurityLibraryFlag)
                {
                    PasswordSettingIndex = 1;
                    EnablePassword = _info.SecurityLibrary.EnablePassword.ToString("X");
                }
                else
                {
                    PasswordSettingIndex = 0;
                }

                //根据数据区启始位置Sector寻找相应的下拉选项
                if (PasswordSettingIndex == 1 || PasswordSettingIndex == 3)
                {
                    uint[] ss = {   _info.SecurityLibrary.BeginSector,
                                    _info.SecurityLibrary.DataStartSector,
                                    _info.SecurityLibrary.EndSector};
                    int[] ds = { -1, -1, -1 };
                    for (int i = 0; i < ss.Length; i++)
                    {
                        // The trailing dash keeps sector 1 from matching "Sector10-...", so the
                        // match follows the sector number and not the list position.
                        string findStr = string.Format("Sector{0}-", ss[i].ToString());
                        ds[i] = Tool.IndexOf(SectorList, s => s.StartsWith(findStr));
                    }

                    StartSectorIndex = ds[0];
                    DataStartSectorIndex = ds[1];
                    EndSectorIndex = ds[2];
                }
            }
        }

        /// <summary>
        /// Collects every problem into one message before deciding anything, so the user sees all
        /// errors at once. The dialog closes only when none were found.
        /// </summary>
        public void TryClose()
        {
            //检验各选项正确性
            string errMSG = "";
            if (_mcuInfo != null)
            {
                //Disable
                bool f = (PasswordSettingIndex == 2 || PasswordSettingIndex == 3);
                _info.SecurityLibrary.DisableSecurityLibraryFlag = f;
                uint pwd = 0;
                if (f)
                {
                    string strDisable = Lang.DisablePassword.Replace(":", "");
                    if (!string.IsNullOrEmpty(DisablePassword))
                    {
                        // Text that is not hex makes Convert.ToUInt32 throw FormatException, and
                        // more than 8 hex digits makes it throw OverflowException. Either one
                        // leaves pwd at 0, so the text is rejected below.
                        try
                        {
                            pwd = Convert.ToUInt32(DisablePassword, 16);
                        }
                        catch (Exception)
                        {
                            pwd = 0;
                        }
                        // 0 and 0xFFFFFFFF count as invalid. For example, "FFFFFFFF" parses to
                        // uint.MaxValue and is rejected, as is text that fails to parse.
                        if (pwd == 0 || pwd == uint.MaxValue)
                        {
                            errMSG += string.Format(Lang.sLibTip0, strDisable);
                        }
                    }
                    else
                    {
                        errMSG += string.Format(Lang.sLibTip1, strDisable);
                    }
                }
                // Stays 0 when disabling is off, so an unused password is always cleared.
                _info.SecurityLibrary.DisablePassword = pwd;

                //Enable
                f = (PasswordSettingIndex == 1 || PasswordSettingIndex == 3);
                _info.SecurityLibrary.EnableSecurityLibraryFlag = f;
                pwd = 0;
                if (f)
                {
                    string msg = "";
                    string str = Lang.EnablePassword.Replace(":", "");
                    if (!string.IsNullOrEmpty(EnablePassword))
                    {
                        try
                        {
                            pwd = Convert.ToUInt32(EnablePassword, 16);
                        }
                        catch (Exception)
                        {
                            pwd = 0;
                        }
                        if (pwd == 0 || pwd == uint.MaxValue)
                        {
                            msg = string.Format(Lang.sLibTip0, str);
                        }
                    }
                    else
                    {
                        msg = string.Format(Lang.sLibTip1, str);
                    }

                    // A newline goes in only when both the disable and the enable parts have text.
                    if (errMSG.Length > 0 && msg.Length > 0)
                    {
                        errMSG += "\n";
                    }
                    errMSG += msg;
                }
                _info.SecurityLibrary.EnablePassword = pwd;

                //sector
                uint[] ss = { 0, 0, 0 };
                if (_info.SecurityLibrary.EnableSecurityLibraryFlag)
                {
                    string msg = "";

                    if (_info.OptionType == emOptionType.emOptionFormat1)
                    {
                        // Format 1 needs Start < DataStart <= End, and other formats allow Start
                        // <= DataStart <= End. A negative Start means nothing is selected. Once
                        // the other two tests pass, End is also non-negative.
                        if (StartSectorIndex < 0 || DataStartSectorIndex <= StartSectorIndex || DataStartSectorIndex > EndSectorIndex)
                        {
                            msg = string.Format(Lang.sLibTip2, DataOrInstrSectorStr.Replace(":", ""), ">");
                        }
                    }
                    else
                    {
                        if (StartSectorIndex < 0 || DataStartSectorIndex < StartSectorIndex || DataStartSectorIndex > EndSectorIndex)
                        {
                            msg = string.Format(Lang.sLibTip2, DataOrInstrSectorStr.Replace(":", ""), ">=");
                        }
                    }

                    // The separator is added before msg is appended after this block.
                    if (msg.Length > 0)
                    {
                        if (errMSG.Length > 0)
                        {
                            errMSG += "\n";
                        }
                    }
                    else
                    {
                        // The sector number is parsed back from the entry text, not from the
                        // index, so the format 1 offset of 2 does not matter. For example,
                        // "Sector5-0xA00" gives 5.
                        string[] sss = { SectorList[StartSectorIndex],
                                         SectorList[DataStartSectorIndex],
                                         SectorList[EndSectorIndex] };
                        for (int i = 0; i < sss.Length; i++)
                        {
                            string str = sss[i].Split('-')[0].Replace("Sector", "");
                            uint.TryParse(str, out ss[i]);
                        }
                    }
                    errMSG += msg;
                }
                _info.SecurityLibrary.BeginSector = ss[0];
                _info.SecurityLibrary.DataStartSector = ss[1];
                _info.SecurityLibrary.EndSector = ss[2];
            }

            // On any error the dialog stays open and nothing is sent to the MCU record.
            if (errMSG.Length > 0)
            {
                HandyControl.Controls.MessageBox.Show(errMSG, Lang.error);
                return;
            }

            // The library counts as enabled when either password is in use.
            _info.EnableSecurityLibrary = _info.SecurityLibrary.EnableSecurityLibraryFlag || _info.SecurityLibrary.DisableSecurityLibraryFlag;

            //更新
            IC_Manager_Agent.UpdateMcuInfo(ref _mcuInfo.pInfo, ref _info);
            (this.GetView(null) as Window).DialogResult = true;
        }
    }
}

/*
 * Edits the security-library settings of a 32-bit MCU info object in a dialog. init gets the info
 * through IC_Manager_Agent.GetMcuInfo, builds sector labels of the form Sector{n}-0x{address},
 * maps the two enable and disable flags to PasswordSettingIndex 0 to 3, and selects the saved
 * sectors in the list. A PropertyChanged handler swaps the bound SectorList between the real
 * labels and a single N/A entry whenever PasswordSettingIndex changes, resetting the selections
 * when the list length changes. TryClose checks the passwords and the sector order, writes the
 * results into _info, and then either shows the collected errors or pushes _info back with
 * UpdateMcuInfo and closes the dialog with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_32BIT;
using Syvadex.Util;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32sLibSettingViewModel : Screen
    {
        /// <summary>
        /// 0 means neither flag, 1 enable only, 2 disable only and 3 both; init derives it from the
        /// two flags and TryClose turns it back into them.
        /// </summary>
        private int _PasswordSettingIndex;
        private string _EnablePassword = "";
        private string _DisablePassword = "";

        /// <summary>
        /// Label for the middle sector selector; init replaces it with a data-sector or
        /// instruction-sector text depending on the option format.
        /// </summary>
        private string _DataOrInstrSectorStr = "指令区:";
        //存扇区实际信息；
        private List<string> _SectorAllList = new List<string>();
        //扇区列表可被外部关联
        private List<string> _SectorList;
        //放屏蔽；
        private List<string> _SectorNAList = new List<string>(new[] { "N/A" });

        /// <summary>
        /// These three are positions in SectorList, not sector numbers; TryClose turns them back
        /// into numbers by parsing the selected labels.
        /// </summary>
        private int _StartSectorIndex;
        private int _DataStartSectorIndex;
        private int _EndSectorIndex;

        public HT32sLibSettingViewModel()
        {
            // The handler subscribed here also runs for the index assignments made inside init.
            PropertyChanged += HT32sLibSettingViewModel_PropertyChanged;
        }

        private void HT32sLibSettingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs arg)
        {
            if (arg == null)
                return;

            if (arg.PropertyName == "PasswordSettingIndex")
            {
                //证明我开启验证和屏蔽验证；是我需要显示的可选扇区；
                var operFlag = PasswordSettingIndex == 1 || PasswordSettingIndex == 3;
                // On the first assignment oldList is still null, so the reset below is skipped and
                // the selections that init sets afterwards stay.
                var oldList = SectorList;
                //决定外部是哪一个list作为数据源；
                SectorList = operFlag ? _SectorAllList : _SectorNAList;

                // Moving between the one-item N/A list and the full list changes the count and
                // resets the selections; going from 1 to 3 keeps the full list, so the selections
                // stay.
                if (oldList != null && oldList.Count != SectorList.Count)
                {
                    StartSectorIndex = 0;
                    var l = StartSectorIndex;
                    // Format1 needs the data start strictly after the start sector, so with at
                    // least two entries the defaults become Start 0, DataStart 1, End 1; other
                    // formats get 0, 0, 0.
                    if (_info.OptionType == emOptionType.emOptionFormat1 && SectorList.Count > l + 1)
                        l++;

                    DataStartSectorIndex = l;
                    EndSectorIndex = DataStartSectorIndex;
                }
            }
        }

        #region =================================外部可关联实例化=================================

        public int PasswordSettingIndex
        {
            get => _PasswordSettingIndex;
            set
            {
                _PasswordSettingIndex = value;
                NotifyOfPropertyChange(() => PasswordSettingIndex);
            }
        }

        public string EnablePassword
        {
            get => _EnablePassword;
            set
            {
                _EnablePassword = value;
                NotifyOfPropertyChange(() => EnablePassword);
            }
        }

        public string DisablePassword
        {
            get => _DisablePassword;
            set
            {
                _DisablePassword = value;
                NotifyOfPropertyChange(() => DisablePassword);
            }
        }

        public string DataOrInstrSectorStr
        {
            get => _DataOrInstrSectorStr;
            set
            {
                _DataOrInstrSectorStr = value;
                NotifyOfPropertyChange(() => DataOrInstrSectorStr);
            }
        }

        public List<string> SectorList
        {
            get => _SectorList;
            set
            {
                _SectorList = value;
                NotifyOfPropertyChange(() => SectorList);
            }
        }

        public int StartSectorIndex
        {
            get => _StartSectorIndex;
            set
            {
                _StartSectorIndex = value;
                NotifyOfPropertyChange(() => StartSectorIndex);
            }
        }

        public int DataStartSectorIndex
        {
            get => _DataStartSectorIndex;
            set
            {
                _DataStartSectorIndex = value;
                NotifyOfPropertyChange(() => DataStartSectorIndex);
            }
        }

        public int EndSectorIndex
        {
            get => _EndSectorIndex;
            set
            {
                _EndSectorIndex = value;
                NotifyOfPropertyChange(() => EndSectorIndex);
            }
        }

        #endregion

        #region 数据

        private MCU_INFO_NBIT _mcuInfo;
        private MCU_Info_32Bit _info;

        #endregion

        public void init(MCU_INFO_NBIT mcuInfo)
        {
            _mcuInfo = mcuInfo;
            object o = null;
            // _info is only set when GetMcuInfo succeeds and yields an MCU_Info_32Bit; otherwise
            // the view keeps its defaults.
            if (IC_Manager_Agent.GetMcuInfo(mcuInfo.pInfo, ref o) && o != null && o is MCU_Info_32Bit)
            {
                _info = (MCU_Info_32Bit) o;
                var mainSize = _info.DataInfo.ProgramSizeByBytes;
                var mainStart = _info.DataInfo.ProgramStartAddress;
                var pagesize = _info.OptionalItems.MinPageSize;
                var isformat1 = _info.OptionType == emOptionType.emOptionFormat1;

                // Format1 uses a fixed 64 sectors; other formats divide program size by the
                // minimum page size, so 64 KB with 1 KB pages gives 64.
                var count = isformat1 ? 64 : mainSize / pagesize;
                // format1下是存在4016，4108这样的四个字节被选项区舍弃；选项区是4个字节分8次；所以第一个点是0/▲;另外还有一个0/◆;
                var start = isformat1 ? 2 : 0;

                DataOrInstrSectorStr = isformat1 ? Langs.Lang.DataStartSector : Langs.Lang.INSTRStartSector;

                // In format1 the list begins at sector 2, so list position and sector number
                // differ by 2, which is why lookups go by label text; with mainStart 0 and 0x400
                // pages, i = 5 gives Sector5-0x1400.
                for (var i = start; i < count; i++)
                {
                    long address = mainStart + pagesize * i;
                    var sector = $"Sector{i}-0x{address.ToString("X")}";
                    _SectorAllList.Add(sector);
                }

                //决定显示哪个DataGrid;
                if (_info.SecurityLibrary.DisableSecurityLibraryFlag &&
                    _info.SecurityLibrary.EnableSecurityLibraryFlag)
                {
                    // Both flags map to 3, disable alone to 2, enable alone to 1, neither to 0.
                    PasswordSettingIndex = 3;
                    // Passwords are shown as uppercase hex without leading zeros, the form
                    // TryClose parses with base 16.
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
                }else
                {
                    PasswordSettingIndex = 0;
                }

                //如果是可选验证（PasswordSettingIndex == 1 || PasswordSettingIndex == 3）说明是需要显示扇区，在设定默认值；
                if (PasswordSettingIndex == 1 || PasswordSettingIndex == 3)
                {
                    // Each saved sector number is found by the label prefix Sector{n}-, where the
                    // dash keeps Sector1 from matching Sector12.
                    var sectors = new[] { _info.SecurityLibrary.BeginSector, _info.SecurityLibrary.DataStartSector, _info.SecurityLibrary.EndSector };
                    var ins = new[] { -1, -1, -1 };
                    for (var i = 0; i < sectors.Length; i++)
                    {
                        var a = sectors[i];
                        var str = string.Format("Sector{0}-", a);
                        ins[i] = SectorList.IndexOf(s => s.StartsWith(str));
                    }

                    StartSectorIndex = ins[0];
                    DataStartSectorIndex = ins[1];
                    EndSectorIndex = ins[2];
                }
            }
        }

        public void TryClose()
        {
            // Errors from every check are collected here; any text in msg blocks saving.
            var msg = "";
            if (_mcuInfo != null)
            {
                // The flags and values are written into _info even when a later check fails; _info
                // only reaches the MCU through UpdateMcuInfo when msg stays empty.
                var isSetedDisable = PasswordSettingIndex == 2 || PasswordSettingIndex == 3;
                _info.SecurityLibrary.DisableSecurityLibraryFlag = isSetedDisable;

                uint d1 = 0;
                string temp;
                if (isSetedDisable)
                {
                    temp = Langs.Lang.DisablePassword.Replace(":", "");
                    if (!string.IsNullOrEmpty(DisablePassword))
                    {
                        // Convert.ToUInt32 with base 16 throws on non-hex text or on more than
                        // eight digits; such input leaves 0 and is reported below.
                        try
                        {
                            // Text such as 1A2B parses to 0x1A2B.
                            d1 = Convert.ToUInt32(DisablePassword, 16);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
                        {
                            d1 = 0;
                        }
                        // Zero and 0xFFFFFFFF are rejected, which also reports text that failed to
                        // parse, since that leaves 0.
                        if (d1 == 0 || d1 == 0xFFFFFFFF) //16进制是全0或全f；
                            msg += string.Format(Langs.Lang.sLibTip0, temp);
                    }
                    else
                    {
                        // Empty text gets a different message from an invalid value.
                        msg += string.Format(Langs.Lang.sLibTip1, temp);
                    }
                }

                // When disabling is not selected, the disable password is stored as 0.
                _info.SecurityLibrary.DisablePassword = d1;

                // The same variable is reused here for the enable flag.
                isSetedDisable = PasswordSettingIndex == 1 || PasswordSettingIndex == 3;
                _info.SecurityLibrary.EnableSecurityLibraryFlag = isSetedDisable;

                uint e1 = 0;
                if (isSetedDisable)
                {
                    string msg2 = "";
                    temp = Langs.Lang.EnablePassword.Replace(":", "");
                    if (!string.IsNullOrEmpty(EnablePassword))
                    {
                        try
                        {
                            e1 = Convert.ToUInt32(EnablePassword, 16);
                        }
                        catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
                        {
                            e1 = 0;
                        }
                        if (e1 == 0 || e1 == 0xFFFFFFFF) //16进制是全0或全f；
                            msg2 = string.Format(Langs.Lang.sLibTip0, temp);
                    }
                    else
                    {
                        msg2 = string.Format(Langs.Lang.sLibTip1, temp);
                    }

                    // A newline is added only when both the earlier errors and this one are
                    // present.
                    if (msg.Length > 0 && msg2.Length > 0)
                        msg += "\n";
                    msg += msg2;
                }

                _info.SecurityLibrary.EnablePassword = e1;

                //默认扇区值；
                var usersectors = new uint[3];
                // Sectors are checked only when enabling is selected; otherwise all three are
                // written as 0.
                if (_info.SecurityLibrary.EnableSecurityLibraryFlag)
                {
                    var msg3 = "";
                    //选项区暂时不判断，3步直接执行，其他型号3步骤为n<m或m=n
                    if (_info.OptionType == emOptionType.emOptionFormat1)
                    {
                        // Format1 requires Start < DataStart <= End, other formats Start <=
                        // DataStart <= End; positions 0, 0, 3 pass elsewhere but fail here, and a
                        // negative start covers a saved sector that was not found.
                        if (StartSectorIndex < 0 || DataStartSectorIndex <= StartSectorIndex || DataStartSectorIndex > EndSectorIndex)
                        {
                            msg3 = string.Format(Langs.Lang.sLibTip2,DataOrInstrSectorStr.Replace(":", ""),">");
                        }
                    }
                    else
                    {
                        if (StartSectorIndex < 0 || DataStartSectorIndex < StartSectorIndex || DataStartSectorIndex > EndSectorIndex)
                        {
                            msg3 = string.Format(Langs.Lang.sLibTip2, DataOrInstrSectorStr.Replace(":", ""), ">=");
                        }
                    }

                    // On a sector error only the separator is added here; the message itself is
                    // appended below.
                    if (msg3.Length > 0)
                    {
                        if (msg.Length > 0)
                            msg += "\n";
                    }
                    else
                    {
                        // Enabling means index 1 or 3, so SectorList is the full list here;
                        // Sector5-0x1400 splits to Sector5, then 5, and a failed parse leaves 0.
                        var allfindsectors = new[] { SectorList[StartSectorIndex], SectorList[DataStartSectorIndex], SectorList[EndSectorIndex] };
                        for (var i = 0; i < allfindsectors.Length; i++)
                        {
                            //根据规则这是字符串是S+数字+-+采集地址；切片；
                            var tarr = allfindsectors[i].Split('-')[0].Replace("Sector", "");
                            uint.TryParse(tarr, out usersectors[i]);
                        }
                    }

                    msg += msg3;
                }

                // The sector numbers are written even when msg holds errors, but are only sent on
                // when it is empty.
                _info.SecurityLibrary.BeginSector = usersectors[0];
                _info.SecurityLibrary.DataStartSector = usersectors[1];
                _info.SecurityLibrary.EndSector = usersectors[2];
            }

            if (msg.Length > 0)
            {
                // The dialog stays open so the user can correct the values.
                HandyControl.Controls.MessageBox.Show(msg, Langs.Lang.error, MessageBoxButton.OK, MessageBoxImage.None);
            }
            else
            {
                //这一步是讲修改后的mcu模型数据刷到内部指向的pinfo中（由于pinfo是个指针，所以指到哪更改到哪，而且是统一套路的更新）；
                IC_Manager_Agent.UpdateMcuInfo(ref _mcuInfo.pInfo, ref _info, true);
                var win = GetView() as Window;
                // GetView must return the Window shown as a dialog; setting DialogResult true
                // closes it.
                win.DialogResult = true;
            }
        }
    }
}

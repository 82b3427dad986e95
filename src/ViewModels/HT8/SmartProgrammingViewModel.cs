/*
 * Edits an 8-bit MCU's smart-programming choices for the operations Blank, Program, Verify, Erase,
 * Lock and USD, plus an authorization counter. UpdateSmartInfo loads these from the device info.
 * HandleTask, SelectChangeRange and ClickRange edit them through the per-operation entries in Map
 * and dialogs from the window manager. CheckSmartSetting validates the choices with warnings and
 * confirmations, and SaveSmartSetting writes them back through IC_Manager_Agent. Property-change
 * handlers clear Settings.HasSetWriter and set IsSmartSettingChanged whenever a relevant value
 * changes. Handlers are detached around every programmatic reload so that loading is not counted
 * as a user edit.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using UICoreFramework.Util;
using System.Linq;

namespace HOPE5000.ViewModels.HT8
{
    public class SmartProgrammingViewModel : HT8SmartProgrammingViewModelBase
    {
        /// <summary>
        /// Resolved once from the IoC container in the constructor. Every modal dialog here (range
        /// picker, user-defined editor, typed confirmations) is shown through it.
        /// </summary>
        private readonly IWindowManager windowManager;

        /// <summary>
        /// Set only from the device info in UpdateSmartInfo. It is passed to every
        /// SmartSettingInfoModel.init call, and it decides whether data-ROM parts appear in the
        /// quick settings and the USD DataIndex.
        /// </summary>
        private bool _HasDataROM;
        public bool HasDataROM
        {
            get { return _HasDataROM; }
            set
            {
                _HasDataROM = value;
                NotifyOfPropertyChange(() => HasDataROM);
            }
        }

        /// <summary>
        /// True only when CanSetRange is true and the device reports a non-empty PartialLock
        /// string. It is recomputed on every UpdateSmartInfo.
        /// </summary>
        private bool _CanPartialLock = false;

        public bool CanPartialLock
        {
            get { return _CanPartialLock; }
            set
            {
                _CanPartialLock = value;
                NotifyOfPropertyChange(() => CanPartialLock);
            }
        }

        /// <summary>
        /// Set in UpdateSmartInfo to true only when the device has no bootloader.
        /// </summary>
        private bool _CanSetRange = false;
        public bool CanSetRange
        {
            get { return _CanSetRange; }
            set
            {
                _CanSetRange = value;
                NotifyOfPropertyChange(() => CanSetRange);
            }
        }

        /// <summary>
        /// The order is relied on throughout by index. Indexes 0 to 2 (Blank, Program, Verify)
        /// share the range entry of Map["Program"], index 3 is Erase, index 4 is Lock, and the last
        /// entry, USD, is skipped by loops that run to Length - 1. The device info's five setting
        /// strings line up with indexes 0 to 4.
        /// </summary>
        private readonly String[] Operations = { "Blank", "Program", "Verify", "Erase", "Lock", "USD" };
        /// <summary>
        /// Holds the user-defined groups loaded from SpecialSetting entries with RomIndex above 0.
        /// ClickRange temporarily removes one ROM's groups from this list while its dialog is open.
        /// </summary>
        private BindableCollection<UserDefinedGroupModel> USDdata = new BindableCollection<UserDefinedGroupModel>();
        /// <summary>
        /// Defaults to 100. HandleTask also resets it to 100 whenever the counter option is
        /// toggled.
        /// </summary>
        private uint _AuthorizationCount = 100;

        public uint AuthorizationCount
        {
            get { return _AuthorizationCount; }
            set
            {
                _AuthorizationCount = value;
                NotifyOfPropertyChange(() => AuthorizationCount);
            }
        }

        /// <summary>
        /// Creates one SmartSettingInfoModel per operation, keyed by its name in Map, and
        /// subscribes to each so any edit to their tracked properties reaches
        /// OnSmartSettingChanged. The view model's own PropertyChanged is routed to the same
        /// handler, so changes to IsCounterSel and AuthorizationCount also mark the settings as
        /// changed.
        /// </summary>
        public SmartProgrammingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;
            windowManager = IoC.Get<IWindowManager>();
            for (int i = 0; i < Operations.Length; i++)
            {
                var tmp = new SmartSettingInfoModel(Operations[i]);
                Map.Add(Operations[i], tmp);
                tmp.PropertyChanged += OnSmartSettingChanged;
            }
            Activated += SmartProgrammingView_Activated;
            Deactivated += SmartProgrammingView_Deactivated;
            PropertyChanged += OnSmartSettingChanged;
        }

        /// <summary>
        /// Only logs whether Parent is still set when the object is finalized.
        /// </summary>
        ~SmartProgrammingViewModel()
        {
            Console.WriteLine("~SmartProgrammingViewModel, parent is null= {0}", Parent == null);
        }

        /// <summary>
        /// Detaches every handler attached in the constructor and on activation, then drops self,
        /// Settings and the USD groups. Every other method here dereferences self or Settings, so
        /// nothing else should be called after this.
        /// </summary>
        public override void Clear()
        {
            Activated -= SmartProgrammingView_Activated;
            Deactivated -= SmartProgrammingView_Deactivated;
            PropertyChanged -= OnSmartSettingChanged;
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
            }
            if (self.subBaseSetting is HT8SubBaseSettingViewModel tmp)
            {
                tmp.PropertyChanged -= OnSettingChanged;
            }
            Settings.PropertyChanged -= OnSettingChanged;
            self = null;
            Settings = null;
            USDdata.Clear();
        }

        /// <summary>
        /// While the view is active, changes on Settings and on the HT8 sub-base settings are
        /// watched through OnSettingChanged. Activation also starts with the writer marked as not
        /// set and the smart settings marked as unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task SmartProgrammingView_Activated(object sender, ActivationEventArgs e)
        {
            Settings.HasSetWriter = false;
            if (self.subBaseSetting is HT8SubBaseSettingViewModel tmp)
            {
                tmp.PropertyChanged += OnSettingChanged;
            }
            Settings.PropertyChanged += OnSettingChanged;
            IsSmartSettingChanged = false;
        }

        /// <summary>
        /// Stops watching the settings that activation subscribed to and flags that the smart
        /// settings must be checked before they are used again.
        /// </summary>
        public async System.Threading.Tasks.Task SmartProgrammingView_Deactivated(object sender, DeactivationEventArgs e)
        {
            if (self.subBaseSetting is HT8SubBaseSettingViewModel tmp)
            {
                tmp.PropertyChanged -= OnSettingChanged;
            }
            Settings.PropertyChanged -= OnSettingChanged;
            IsNeedCheckSmartSetting = true;
        }

        /// <summary>
        /// Only the listed setting names matter. A change to one of them clears HasSetWriter,
        /// unless MenuViewModel reports an action in progress, in which case the change is ignored.
        /// </summary>
        public void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string[] tmpstr = { "PackageSelectIndex", "WriterTrimIndex", "DIPCovert", "FileIndex", "CurrentDeviceName", "BuzzerSelectIndex", "DetectVDDIndex", "HasUserCode" };
            if (tmpstr.Contains(e.PropertyName))
            {
                if (!MenuViewModel.IsExecutingAction)
                {
                    Settings.HasSetWriter = false;
                    Console.WriteLine("OnSettingChanged...");
                }
            }
        }

        /// <summary>
        /// Handles changes from both the operation entries and this view model. Selection and
        /// range-index changes, and changes to the counter flag or count, set IsSmartSettingChanged
        /// and clear HasSetWriter. Counter changes also clear HasDownload, but only when
        /// Settings.canUseCounter is true.
        /// </summary>
        public void OnSmartSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            bool b2 = e.PropertyName == "IsCounterSel" || e.PropertyName == "AuthorizationCount";
            string[] tmpstr = { "IsSelect", "ProgramIndex", "DataIndex", "OptionIndex" };
            if (tmpstr.Contains(e.PropertyName) || b2)
            {
                IsSmartSettingChanged = true;
                if (b2 && Settings.canUseCounter)
                {
                    Settings.HasDownload = false;
                }
                Settings.HasSetWriter = false;
                Console.WriteLine("OnSmartSettingChanged...");
            }
        }

        public override void UpdateSmartInfo()
        {
            // Like the items below, the counter is set by a load without marking the settings
            // changed.
            PropertyChanged -= OnSmartSettingChanged;
            // The device info is fetched into an object and is used only when it is non-null and
            // of the 8-bit type. Otherwise the method leaves everything else untouched and only
            // restores the handler and resets the flags at the end.
            Object o = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref o))
            {
                if (o != null && self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_INFO_8BIT.MCU_Info_8Bit tINFO = (MCU_INFO_8BIT.MCU_Info_8Bit)o;

                    CanSetRange = !tINFO.OptionalItems.HasBootloader;
                    CanPartialLock = CanSetRange && !string.IsNullOrEmpty(tINFO.OptionalItems.PartialLock);
                    HasDataROM = tINFO.DataInfo.HasData;

                    // With erasing disabled, Erase loads from an empty string, so it comes back
                    // unselected whatever the device info holds.
                    string eraseSetting = Settings.CanErase ? tINFO.SmartInfo.EraseSetting : "";
                    string[] tmpstr = { tINFO.SmartInfo.BlankSetting, tINFO.SmartInfo.ProgramSetting, tINFO.SmartInfo.VerifySetting, eraseSetting, tINFO.SmartInfo.LockSetting };

                    int tmpCount = 0, tmpCount1 = 0;

                    for (int i = 0; i < tmpstr.Length; i++)
                    {
                        // Each entry is detached while init runs, so loading a saved setting does
                        // not fire OnSmartSettingChanged and mark the settings as edited.
                        Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                        Map[Operations[i]].init(tmpstr[i], HasDataROM);
                        Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
                        if (Map[Operations[i]].IsSelect)
                        {
                            if (i < 3)
                            {
                                tmpCount++;
                            }
                            tmpCount1++;
                        }
                    }

                    // Blank and Verify read their range from the Program entry. So if either is
                    // selected while Program is not, the Program entry is loaded from the first
                    // non-empty of the Blank or Verify strings and then forced unselected. For
                    // example, saved Blank "x" with empty Program leaves Program unselected but
                    // holding Blank's range.
                    if (tmpCount > 0 && !Map["Program"].IsSelect)
                    {
                        string[] arr = { tINFO.SmartInfo.BlankSetting, tINFO.SmartInfo.VerifySetting };
                        foreach (string item in arr)
                        {
                            if (!string.IsNullOrEmpty(item))
                            {
                                Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                                Map["Program"].init(item, HasDataROM);
                                Map["Program"].IsSelect = false;
                                Map["Program"].PropertyChanged += OnSmartSettingChanged;
                                break;
                            }
                        }
                    }

                    //读取范围配置信息
                    string[] tmparr = tINFO.SmartInfo.SmartOtherSetting.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in tmparr)
                    {
                        // Spaces and the text "PageSize" are removed, so an entry
                        // "ProgramPageSize=512", as written by SaveSmartSetting, becomes
                        // "Program=512" and matches the Program key in Map. Entries that do not
                        // name a Map key, or that do not split into exactly two parts, are
                        // skipped.
                        string[] tmparr1 = item.Replace(" ", "").Replace("PageSize", "").Split('=');
                        if (tmparr1.Length == 2 && Map.ContainsKey(tmparr1[0]))
                        {
                            // The page size starts at the device minimum and is raised only by a
                            // parsed value larger than it. With MinPageSize 256, "Program=512"
                            // gives 512, while "Program=128" or an unparsable value leaves 256.
                            Map[tmparr1[0]].PageSize = tINFO.OptionalItems.MinPageSize;
                            int temp = 0;
                            if (int.TryParse(tmparr1[1], out temp) && temp > tINFO.OptionalItems.MinPageSize)
                            {
                                Map[tmparr1[0]].PageSize = temp;
                            }
                        }
                    }

                    //读取自定义区信息
                    USDdata.Clear();
                    int tmpcount = 0;
                    for (int i = 0; i < tINFO.SmartInfo.SpecialSetting.Length; i++)
                    {
                        int romIndex = tINFO.SmartInfo.SpecialSetting[i].RomIndex;

                        // Entries with RomIndex 0 or below are skipped. Those with RomIndex 1 are
                        // counted separately, because that count decides USD's ProgramIndex, and
                        // the remaining entries decide DataIndex. For example, 2 entries with
                        // RomIndex 1 and 1 with RomIndex 2 give ProgramIndex 1, and give DataIndex
                        // 1 only when HasDataROM is true.
                        if (romIndex > 0)
                        {
                            if (romIndex == 1)
                            {
                                tmpcount++;
                            }
                            var usddata = new UserDefinedGroupModel(self.Settings);
                            usddata.init(tINFO.SmartInfo.SpecialSetting[i]);
                            USDdata.Add(usddata);
                        }
                    }

                    Map["USD"].PropertyChanged -= OnSmartSettingChanged;
                    Map["USD"].IsSelect = USDdata.Count > 0;
                    Map["USD"].ProgramIndex = tmpcount > 0 ? 1 : 0;
                    Map["USD"].DataIndex = (HasDataROM && USDdata.Count > tmpcount) ? 1 : 0;
                    Map["USD"].PropertyChanged += OnSmartSettingChanged;

                    //读取授权数目
                    IsCounterSel = tINFO.SmartInfo.AuthorizationCount != 0;
                    if (IsCounterSel)
                    {
                        AuthorizationCount = tINFO.SmartInfo.AuthorizationCount;
                    }
                    UpdateUI();
                }
            }
            PropertyChanged += OnSmartSettingChanged;
            // The check-needed flag follows the counter state, and the load counts as no user
            // change even though the setters above raised PropertyChanged.
            IsNeedCheckSmartSetting = IsCounterSel;
            IsSmartSettingChanged = false;
        }

        /// <summary>
        /// Counts the selected operations, and compares the count with the number of available
        /// operations: all 6, or 5 when erasing is disabled. IsShowPopup is turned off only when
        /// every available operation is selected and the counter is on. The method never turns it
        /// back on.
        /// </summary>
        private void UpdateUI()
        {
            int tmpcount = 0;
            int count = 0;
            for (int i = 0; i < Operations.Length; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    count++;
                    if (i < 3)
                    {
                        tmpcount++;
                    }
                }
            }
            int count1 = Operations.Length;
            if (!Settings.CanErase)
            {
                count1--;
            }
            bool b1 = count == count1 && IsCounterSel;
            if (b1)
            {
                IsShowPopup = false;
            }
        }

        /// <summary>
        /// Returns true when the ROM data dictionary is null, lacks the requested type, holds an
        /// empty array, or holds only zero bytes. It stops and returns false at the first non-zero
        /// byte.
        /// </summary>
        private bool IsEmpty(ManagerType.RomDataType dataType)
        {
            bool b = true;
            Dictionary<ManagerType.RomDataType, byte[]> tmpDict = null;
            IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref tmpDict);
            if (tmpDict != null && tmpDict.ContainsKey(dataType))
            {
                byte[] arr1 = tmpDict[dataType];
                foreach (byte item in arr1)
                {
                    b = item == 0;
                    if (!b)
                    {
                        break;
                    }
                }
            }
            return b;
        }

        public void HandleTask(string operation, bool isSelect)
        {
            // "Counter" is handled apart from Map because it has no entry there. Any other name
            // not in Map, and a null or empty name, is ignored without calling UpdateUI.
            bool b = operation == "Counter";
            if (string.IsNullOrEmpty(operation) || (!Map.ContainsKey(operation) && !b))
            {
                return;
            }
            if (b)
            {
                IsCounterSel = isSelect;
                // Toggling the counter either way resets the count to its default of 100.
                AuthorizationCount = 100;
            }
            else
            {
                // A request to deselect Verify while Program is selected is skipped here, so
                // Verify stays on alongside Program. The clean-up below still runs for it.
                if (operation != "Verify" || isSelect || !Map["Program"].IsSelect)
                {
                    string message = "";
                    bool b1 = true;
                    if (operation == "Lock")
                    {
                        if (isSelect)
                        {
                            // Selecting Lock over an all-zero program ROM needs a Yes in a warning
                            // box. Answering No keeps Lock unselected, and Verify is not forced
                            // on.
                            if (IsEmpty(ManagerType.RomDataType.emProgramROM))
                            {
                                message += Lang.LockTip1;
                            }
                            if (message.Length > 0)
                            {
                                message += Lang.LockTip2;
                                if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, message, Lang.Warning, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                                {
                                    b1 = false;
                                }
                            }
                            if (b1)
                            {
                                if (!Map["Verify"].IsSelect)
                                {
                                    // Lock is only accepted together with Verify, which is
                                    // switched on here.
                                    Map["Verify"].IsSelect = true;
                                }
                            }
                        }
                    }
                    if (b1)
                    {
                        Map[operation].IsSelect = isSelect;
                    }
                    if (operation == "Program")
                    {
                        if (isSelect)
                        {
                            Map["Verify"].IsSelect = true;
                        }
                    }
                }

                // An operation that ends up unselected has its range settings cleared. Program is
                // the exception while Blank or Verify is still selected, because they read their
                // range from Program's entry. Deselecting USD also drops all user-defined groups
                // and its data index.
                if (!Map[operation].IsSelect)
                {
                    bool b1 = true;
                    if (operation == "Program")
                    {
                        if (Map["Verify"].IsSelect || Map["Blank"].IsSelect)
                        {
                            b1 = false;
                        }
                    }
                    if (b1)
                    {
                        Map[operation].PropertyChanged -= OnSmartSettingChanged;
                        Map[operation].init("", HasDataROM);
                        Map[operation].PropertyChanged += OnSmartSettingChanged;
                    }
                    if (operation == "USD")
                    {
                        Map["USD"].DataIndex = 0;
                        USDdata.Clear();
                    }
                }

                // Once none of the three operations that share Program's entry is selected, that
                // entry is cleared as well. This catches a Program range that was kept above for
                // Blank or Verify.
                if (!Map["Verify"].IsSelect && !Map["Blank"].IsSelect && !Map["Program"].IsSelect)
                {
                    Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                    Map["Program"].init("", HasDataROM);
                    Map["Program"].PropertyChanged += OnSmartSettingChanged;
                }
                Settings.HasSetWriter = false;
            }
            UpdateUI();
        }

        /// <summary>
        /// Returns without action for empty arguments, unknown operations, and data-ROM requests
        /// for any operation but USD, since only USD has a data-ROM range.
        /// </summary>
        public void SelectChangeRange(string rom, string operation)
        {
            if (string.IsNullOrEmpty(rom) || string.IsNullOrEmpty(operation))
            {
                return;
            }
            if (!Map.ContainsKey(operation))
            {
                return;
            }
            if (rom.Contains("emDataROM") && operation != "USD")
            {
                return;
            }
            //烧写的时候，用户名下拉框改部分锁范围的时候需要再次确认弹框
            if (rom.Contains("emProgramROM") && operation == "Program" && Map["Program"].IsSelect && Map["Program"].ProgramIndex == 1)
            {
                dynamic settings = new System.Dynamic.ExpandoObject();
                settings.Owner = WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;
                MessageViewModel tmpm = new MessageViewModel();
                tmpm.Tip0 = Lang.PartialTip0;
                tmpm.CompareStr = "Partial";
                tmpm.Tip0 += string.Format(Lang.InputTip0, tmpm.CompareStr);
                if (windowManager.ShowDialog(tmpm, null, settings) != true)
                {
                    Map["Program"].ProgramIndex = 0;
                }
            }
            // By operator precedence this reads as "program ROM with ProgramIndex 1" or "USD on
            // data ROM with DataIndex 1". Only then does ClickRange open the range editor.
            if (rom.Contains("emProgramROM") && Map[operation].ProgramIndex == 1 || (operation == "USD" && rom.Contains("emDataROM") && Map["USD"].DataIndex == 1))
            {
                ClickRange(rom, operation);
            }
        }

        /// <summary>
        /// Each guard returns silently: no HT8 sub-base setting, a non-8-bit device, an unknown
        /// operation, unreadable device info, or no ROM data of the chosen kind. A rom text
        /// containing "emDataROM" selects the data ROM, and any other text selects the program ROM.
        /// </summary>
        public void ClickRange(string rom, string operation)
        {
            if (self.subBaseSetting == null || string.IsNullOrEmpty(rom) ||
                string.IsNullOrEmpty(operation) ||
                self.mcuInfoNBit.pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
            {
                return;
            }
            if (!(self.subBaseSetting is HT8SubBaseSettingViewModel tmpSubsetting))
            {
                return;
            }

            Object o = null;
            if (!Map.ContainsKey(operation)||!IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref o))
            {
                return;
            }
            ManagerType.RomDataType ROM_Type = ManagerType.RomDataType.emProgramROM;
            ManagerType.ROM_Index ROM_IDX = ManagerType.ROM_Index.emProgramROM_Index;
            if (rom.Contains("emDataROM"))
            {
                ROM_IDX = ManagerType.ROM_Index.emEEDataRom_Index;
                ROM_Type = ManagerType.RomDataType.emDataROM;
            }

            MCU_INFO_8BIT.MCU_Info_8Bit tINFO = (MCU_INFO_8BIT.MCU_Info_8Bit)o;
            Dictionary<ManagerType.RomDataType, byte[]> tmpDict = null;
            IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref tmpDict);
            if (!tmpDict.ContainsKey(ROM_Type))
            {
                return;
            }
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Title = "";
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            if (operation == "USD")
            {
                // usdGroup1 holds the groups of this ROM that go to the dialog, renumbered from 1
                // in list order. usdGroup2 holds groups built from each of them before the dialog
                // runs, and these are restored if the user cancels.
                BindableCollection<UserDefinedGroupModel> usdGroup1 = new BindableCollection<UserDefinedGroupModel>();
                BindableCollection<UserDefinedGroupModel> usdGroup2 = new BindableCollection<UserDefinedGroupModel>();
                int order = 1;
                foreach (var item in USDdata)
                {
                    if (item.ROMIndex == (int)ROM_IDX)
                    {
                        item.Order = order++;
                        usdGroup1.Add(item);
                        usdGroup2.Add(new UserDefinedGroupModel(item));
                    }
                }
                USDdata.RemoveRange(usdGroup1);
                // The dialog's room for new groups is the number of SpecialSetting slots not taken
                // by the other ROM's groups, floored at 0. For example, 8 slots with 3 groups left
                // in USDdata give 5.
                int addcount = tINFO.SmartInfo.SpecialSetting.Length - USDdata.Count;
                var tmpm = new UserDefinedViewModel(tmpDict[ROM_Type], ROM_IDX, usdGroup1, USDdata, addcount < 0 ? 0 : addcount, self.Settings);
                tmpm.IsHideROMData = self.Settings.HideROM_Data;
                if (ROM_Type == ManagerType.RomDataType.emDataROM)
                {
                    if (tINFO.OptionalItems.EmulatedData)
                    {
                        tmpm.IsByte = false;
                    }
                    tmpm.StartAddress = tmpSubsetting.hexDataViewModel.DataStartAddress;
                }
                else if (ROM_Type == ManagerType.RomDataType.emProgramROM)
                {
                    tmpm.NewLockList = tmpSubsetting.hexDataViewModel.NewLockList;
                    tmpm.StartAddress = tmpSubsetting.hexDataViewModel.ProgramStartAddress;
                }
                // Confirming puts the edited groups back and marks the settings changed.
                // Cancelling puts back the groups built before the dialog instead.
                if (windowManager.ShowDialog(tmpm, null, settings) == true)
                {
                    if (usdGroup1.Count > 0)
                    {
                        USDdata.AddRange(usdGroup1);
                    }
                    IsSmartSettingChanged = true;
                    Settings.HasSetWriter = false;
                }
                else
                {
                    USDdata.AddRange(usdGroup2);
                }
                int tmpcount = 0;
                foreach (var item in USDdata)
                {
                    if (item.ROMIndex == (int)ROM_IDX)
                    {
                        tmpcount++;
                    }
                }
                // If this ROM has no groups left after the dialog, its USD index (DataIndex for
                // the data ROM, ProgramIndex for the program ROM) returns to 0, so
                // CheckSmartSetting and SaveSmartSetting stop treating it as selected.
                if (tmpcount == 0)
                {
                    if (ROM_IDX == ManagerType.ROM_Index.emEEDataRom_Index)
                    {
                        Map["USD"].DataIndex = 0;
                    }
                    else if (ROM_IDX == ManagerType.ROM_Index.emProgramROM_Index)
                    {
                        Map["USD"].ProgramIndex = 0;
                    }
                }
            }
            else
            {
                // Lock uses the reduced partial-lock text from IC_Manager_Agent with a fixed
                // minimum page size of 256. If that text is empty, no dialog is shown. The other
                // operations use the device's MinPageSize and pass an empty lock text.
                int _minPageSize = 256;
                string nword = "";
                bool b1 = true;
                if ("Lock" == operation)
                {
                    nword = IC_Manager_Agent.GetSimplePartialLock(tINFO.OptionalItems.PartialLock);
                    b1 = !string.IsNullOrEmpty(nword);
                }
                else
                {
                    _minPageSize = tINFO.OptionalItems.MinPageSize;
                }
                if (b1)
                {
                    RangeSelectViewModel tmpm = new RangeSelectViewModel(operation);
                    int index = 0;//0表示页范围的下拉框，1表示字节范围的下拉框。
                    string currentRange = Map[operation].RangeMap.ContainsKey(index) ? Map[operation].RangeMap[index] : "";
                    tmpm.IsHideROMData = self.Settings.HideROM_Data;
                    tmpm.StartAddress = tmpSubsetting.hexDataViewModel.ProgramStartAddress;
                    tmpm.NewLockList = tmpSubsetting.hexDataViewModel.NewLockList;
                    tmpm.init(tmpDict[ROM_Type], currentRange, Map[operation].PageSize, _minPageSize, nword);
                    if (windowManager.ShowDialog(tmpm, null, settings) == true)
                    {
                        if (Map[operation].RangeMap.ContainsKey(index))
                        {
                            Map[operation].RangeMap[index] = tmpm.newRageSetting;
                        }
                        else
                        {
                            Map[operation].RangeMap.Add(index, tmpm.newRageSetting);
                        }
                        // A confirmed dialog stores the new page range under key 0 and the chosen
                        // page size. This size is what SaveSmartSetting writes out for Program and
                        // Erase.
                        Map[operation].PageSize = tmpm.newPageSize;
                        IsSmartSettingChanged = true;
                        Settings.HasSetWriter = false;//范围被改变
                    }

                    // These index updates also run after a cancelled dialog. A missing or empty
                    // range sets ProgramIndex to 2, and the range "-1~-1", compared with spaces
                    // removed, sets it back to 0. Any other range leaves the index as it was.
                    if (!Map[operation].RangeMap.ContainsKey(index) || string.IsNullOrEmpty(Map[operation].RangeMap[index]))
                    {
                        Map[operation].ProgramIndex = 2;
                    }
                    else
                    {
                        if (Map[operation].RangeMap.ContainsKey(index) && Map[operation].RangeMap[index].Replace(" ", "") == "-1~-1")
                        {
                            Map[operation].ProgramIndex = 0;
                        }
                    }
                }
            }
        }

        public override void QuicklySmartSetting()
        {
            //快速设置
            string tmp0 = "0,-1,-1" + (HasDataROM ? ",1,-1,-1" : "");
            // The setting strings are built by concatenation. With HasDataROM true, tmp0 is
            // "0,-1,-1,1,-1,-1", and Program and Verify get tmp0 followed by ",3,-1,-1". Without a
            // data ROM, tmp0 is only "0,-1,-1".
            string tmpstr = tmp0 + ",3,-1,-1";
            // The array follows the order of Operations. Blank, Erase and USD get empty strings,
            // so they come back unselected, and Lock gets tmp0.
            string[] arr = { "", tmpstr, tmpstr, "", tmp0, "" };
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                Map[Operations[i]].init(arr[i], HasDataROM);
                Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
            }
            // Quick setting, like reset below, always leaves USD without groups and the counter
            // off. Entries are loaded with their handlers detached, but the change to IsCounterSel
            // still reaches OnSmartSettingChanged.
            Map["USD"].DataIndex = 0;
            USDdata.Clear();
            IsCounterSel = false;
            UpdateUI();
        }

        public override void ResetSmartSetting()
        {
            //智能化设置页面的重置按钮
            for (int i = 0; i < Operations.Length; i++)
            {
                // Every operation entry is cleared the same way as in HandleTask: detached while
                // init runs so the reset itself is not seen as an edit.
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                Map[Operations[i]].init("", HasDataROM);
                Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
            }
            Map["USD"].DataIndex = 0;
            USDdata.Clear();
            IsCounterSel = false;
            UpdateUI();
        }

        /// <summary>
        /// Returns false after showing a message when the choices are incomplete. It can also
        /// return false after a declined confirmation. isLeaveSmartSettingViewCheck switches some
        /// texts, and lets a completely empty setup pass when the user is leaving the view.
        /// </summary>
        public override bool CheckSmartSetting(bool isLeaveSmartSettingViewCheck = false)
        {
            bool b = true;
            string message = "";
            string[] pNameArr = { Lang.Blank, Lang.Program, Lang.Verify, Lang.Erase, Lang.Lock, Lang.USD };
            int count = Operations.Length;
            int tmpCount = 0;
            int tmpCount1 = 0;
            for (int i = 0; i < count; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    // USD, the last operation, is not range-checked here. For the others, Blank,
                    // Program and Verify are checked against the Program entry's range. A
                    // ProgramIndex of 1 with an empty program-ROM range adds that operation's
                    // localized name, joined by "、".
                    if (i < count - 1)
                    {
                        if (i > 0 && i < 3)
                        {
                            tmpCount1++;
                        }
                        string tmpKey = i < 3 ? "Program" : Operations[i];
                        string arg = Map[tmpKey].ProgramRangeSetting(MCU_INFO_8BIT.emROM_Type_8Bit.emProgramROM_8Bit);

                        int index = Map[tmpKey].ProgramIndex;
                        if (index == 1 && arg.Length == 0)
                        {
                            if (message.Length > 0)
                            {
                                message += "、";
                            }
                            message += pNameArr[i];
                        }
                    }
                    else
                    {
                        tmpCount1++;
                    }
                    tmpCount++;
                }
            }
            if (tmpCount == 0 && !IsCounterSel)
            {
                if (isLeaveSmartSettingViewCheck)
                {
                    return true;
                }
                else
                {
                    message = Lang.SmartSettingTip1;
                }
            }
            else if (tmpCount > 0)
            {
                if (message.Length > 0)
                {
                    // When leaving the view, only the text of SmartSettingTip0 before its first
                    // comma is used, followed by a colon.
                    string skey = isLeaveSmartSettingViewCheck ? Lang.SmartSettingTip0.Substring(0, Lang.SmartSettingTip0.IndexOf(',')) + ":\n" : Lang.SmartSettingTip0 + "\n";
                    message = skey + message;
                }
                else
                {
                    // With no range missing, USD still fails when one of its indexes is 1 but no
                    // user-defined groups exist. The data index only counts when HasDataROM is
                    // true.
                    if (Map["USD"].IsSelect && (Map["USD"].ProgramIndex == 1 || ((HasDataROM && Map["USD"].DataIndex == 1))) && USDdata.Count == 0)
                    {
                        message = Lang.SmartSettingTip2;
                    }
                }
            }
            else if (IsCounterSel)
            {
                message = Lang.SmartSettingTip4;
                if (isLeaveSmartSettingViewCheck)
                {
                    message = Lang.SmartSettingTip12;
                }
            }

            if (message.Length > 0)
            {
                // Only the leave-view counter message offers OK/Cancel, and OK sets
                // IsGotoSmartSettingView. Every message, whatever the answer, makes the check
                // fail.
                if (message == Lang.SmartSettingTip12)
                {
                    if (HandyControl.Controls.MessageBox.Show(message, Lang.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        IsGotoSmartSettingView = true;
                    }
                }
                else
                {
                    HandyControl.Controls.MessageBox.Show(message, Lang.Warning, MessageBoxButton.OK);
                }
                return false;
            }

            if (b)
            {
                // When the counter is selected but cannot be used, the user must accept a warning
                // to proceed. Accepting sets HasSmartSettingWarring, and cancelling fails the
                // check. This step is skipped on the leave-view check.
                if (!Settings.canUseCounter && IsCounterSel && !isLeaveSmartSettingViewCheck)
                {
                    if (HandyControl.Controls.MessageBox.Show(isLeaveSmartSettingViewCheck ? Lang.SmartSettingTip11 : Lang.SmartSettingTip3, Lang.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        HasSmartSettingWarring = true;
                        if (isLeaveSmartSettingViewCheck)
                        {
                            b = false;
                            IsGotoSmartSettingView = true;
                        }
                    }
                    else
                    {
                        b = false;
                    }
                }
                if (Map["Lock"].IsSelect)
                {
                    if (b)
                    {
                        string lockMessage = "";
                        // Lock is expected with Verify and with Program's ProgramIndex at 0 or 1,
                        // and an all-zero program ROM is also warned about. Any warning needs the
                        // typed confirmation "Lock" before the check passes.
                        bool b1 = Map["Verify"].IsSelect && (Map["Program"].ProgramIndex == 0 || Map["Program"].ProgramIndex == 1);
                        if (!b1)
                        {
                            lockMessage += Lang.LockTip3;
                        }
                        if (IsEmpty(ManagerType.RomDataType.emProgramROM))
                        {
                            lockMessage += Lang.LockTip1;
                        }
                        if (!string.IsNullOrEmpty(lockMessage))
                        {

                            dynamic settings = new System.Dynamic.ExpandoObject();
                            settings.Title = Lang.SmartProgrammingSetting;
                            settings.Owner = WindowEx.GetTopWindow();
                            settings.ShowInTaskbar = false;
                            MessageViewModel tmpm = new MessageViewModel();
                            tmpm.Tip0 = lockMessage + Lang.LockTip4;
                            tmpm.CompareStr = "Lock";
                            tmpm.Tip0 += string.Format(Lang.InputTip0, tmpm.CompareStr);
                            if (windowManager.ShowDialog(tmpm, null, settings) == true)
                            {
                                HasSmartSettingWarring = true;
                            }
                            else
                            {
                                b = false;
                            }
                        }
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Returns an empty string on success, and also when the device info cannot be read.
        /// Otherwise it returns an error text carrying the agent's last error code as five hex
        /// digits.
        /// </summary>
        public override string SaveSmartSetting()
        {
            string message = "";
            Object o = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref o) && o != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_INFO_8BIT.MCU_Info_8Bit tINFO = (MCU_INFO_8BIT.MCU_Info_8Bit)o;
                    // USD is left out of this loop. Its groups are written separately into
                    // SpecialSetting below.
                    int count = Operations.Length - 1;
                    List<string> rangeSettingArr = new List<string>(count);
                    for (int i = 0; i < count; i++)
                    {
                        if (Map[Operations[i]].IsSelect)
                        {
                            if (i < 3)
                            {
                                //暂不支持自定义页范围和字节范围，比如3-44/1000-2000
                                rangeSettingArr.Add(Map["Program"].getRangeSetting(true));
                            }
                            else
                            {
                                // Only Erase and Lock reach this branch, and each saves its own
                                // range. Blank, Program and Verify above all save the Program
                                // entry's range with the argument true.
                                rangeSettingArr.Add(Map[Operations[i]].getRangeSetting(false));
                            }
                        }
                        else
                        {
                            rangeSettingArr.Add("");
                        }
                    }
                    tINFO.SmartInfo.BlankSetting = rangeSettingArr[0];
                    tINFO.SmartInfo.ProgramSetting = rangeSettingArr[1];
                    tINFO.SmartInfo.VerifySetting = rangeSettingArr[2];
                    // With erasing disabled, Erase is always saved empty, which matches how
                    // UpdateSmartInfo loads it.
                    tINFO.SmartInfo.EraseSetting = Settings.CanErase ? rangeSettingArr[3] : "";
                    tINFO.SmartInfo.LockSetting = rangeSettingArr[4];

                    string tmpstr1 = "";
                    if (!string.IsNullOrEmpty(tINFO.SmartInfo.BlankSetting) || !string.IsNullOrEmpty(tINFO.SmartInfo.ProgramSetting) || !string.IsNullOrEmpty(tINFO.SmartInfo.VerifySetting))
                    {
                        // Produces text such as "ProgramPageSize=512,ErasePageSize=256", which
                        // UpdateSmartInfo parses back into the page sizes.
                        tmpstr1 += string.Format("ProgramPageSize={0}", Map["Program"].PageSize);
                    }
                    if (tINFO.SmartInfo.EraseSetting.Length > 0)
                    {
                        if (tmpstr1.Length > 0)
                        {
                            tmpstr1 += ",";
                        }
                        tmpstr1 += string.Format("ErasePageSize={0}", Map["Erase"].PageSize);
                    }
                    tINFO.SmartInfo.SmartOtherSetting = tmpstr1;

                    BindableCollection<UserDefinedGroupModel> addUSD = new BindableCollection<UserDefinedGroupModel>();
                    if (Map["USD"].IsSelect && USDdata.Count > 0)
                    {
                        for (int i = 0; i < USDdata.Count; i++)
                        {
                            // A group goes out only when its ROM's USD index is 1: groups with
                            // ROMIndex 1 follow ProgramIndex, and all other groups follow
                            // DataIndex.
                            bool b1 = USDdata[i].ROMIndex == 1;
                            if ((b1 && Map["USD"].ProgramIndex == 1) || (!b1 && Map["USD"].DataIndex == 1))
                            {
                                addUSD.Add(USDdata[i]);
                            }
                        }
                    }
                    // Groups fill SpecialSetting slots in list order and every remaining slot is
                    // cleared. For example, 8 slots with 3 groups update slots 0 to 2 and clear
                    // slots 3 to 7. Groups beyond the slot count are not written.
                    for (int i = 0; i < tINFO.SmartInfo.SpecialSetting.Length; i++)
                    {
                        if (addUSD.Count > 0 && i < addUSD.Count)
                        {
                            addUSD[i].updataTo(ref tINFO.SmartInfo.SpecialSetting[i]);
                        }
                        else
                        {
                            tINFO.SmartInfo.SpecialSetting[i].Clear();
                        }
                    }
                    // A stored count of 0 means the counter is off, which is how UpdateSmartInfo
                    // reads it back.
                    tINFO.SmartInfo.AuthorizationCount = IsCounterSel ? (uint)AuthorizationCount : 0;
                    o = tINFO;
                }
                // The update call runs whenever the device info was read, whether or not it was
                // 8-bit. For non-8-bit info, the object is passed back unchanged.
                if (!IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref o, true))
                {
                    message = "IMD_UpdateCoverData fail,error code:0x" + Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X5");
                }
            }
            return message;
        }
    }
}

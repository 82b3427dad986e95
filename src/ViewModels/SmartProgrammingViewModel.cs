/*
 * Loads, edits, checks and saves the smart programming settings for the selected chip: the Blank,
 * Program, Verify, Erase and Lock operations, user-defined data rows and an authorization counter.
 * UpdateSmartInfo reads the 8-bit chip info from the shared CheckFileInfoModel into Map, USDdata
 * and the counter fields. HandleTask, ClickRange, SelectChangeRange and the quick and reset
 * commands change that state, and UpdateUI recomputes the derived flags after each change.
 * CheckSmartSetting decides whether a write may go ahead, and SaveSmartSetting copies the state
 * back through IC_Manager_Agent. Blank, Program and Verify all use the range stored in the Program
 * entry. While the screen is active, changes to certain left-panel settings clear the write flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows.Input;
using System.ComponentModel;

using Caliburn.Micro;

using UICoreFramework.BaseClass;
using HOPE5000.Common;
using HOPE5000.Core;
using HOPE5000.Convert;
using HOPE5000.Data;
using HOPE5000.Model;
using HOPE5000.Langs;
using UICoreFramework.Util;
using HandyControl.Controls;
using MessageBox = HandyControl.Controls.MessageBox;

namespace HOPE5000.ViewModels
{
    /// <summary>
    /// 智能编程视图模型
    /// </summary>
    public class SmartProgrammingViewModel : Screen
    {

        #region 属性
        /// <summary>
        /// Resolved from IoC in the constructor and used to show every modal dialog this class
        /// opens.
        /// </summary>
        private readonly IWindowManager windowManager;

        /// <summary>
        /// 智能设置是否已写入烧录器
        /// </summary>
        public bool HasSetWriter
        {
            // Set to false after most edits while the counter is off. On activation it is forced
            // to equal IsCounterSel.
            get { return _HasSetWriter; }
            set
            {
                _HasSetWriter = value;
                NotifyOfPropertyChange(() => HasSetWriter);
            }
        }

        /// <summary>
        /// 授权下载开关,下载后不可修改
        /// </summary>
        public bool HasSmartSettingDownload
        {
            // Only OnSettingChanged writes this in this class, and it always sets it to false.
            get { return _HasSmartSettingDownload; }
            set
            {
                _HasSmartSettingDownload = value;
                NotifyOfPropertyChange(() => HasSmartSettingDownload);
            }
        }

        /// <summary>
        /// 是否显示校验移除按钮
        /// </summary>
        public bool IsShowVerifyRemoveButton
        {
            // Set by UpdateUI: true when Verify is selected without Program, since HandleTask
            // ignores removing Verify while Program is selected.
            get { return _IsShowVerifyRemoveButton; }
            set
            {
                _IsShowVerifyRemoveButton = value;
                NotifyOfPropertyChange(() => IsShowVerifyRemoveButton);
            }
        }

        /// <summary>
        /// 计数器开关
        /// </summary>
        public bool IsCounterSel
        {
            // Loaded as true when the chip's AuthorizationCount is nonzero, toggled by the
            // "Counter" tag, and cleared by the quick and reset commands. While it is true, edits
            // leave HasSetWriter unchanged.
            get { return _IsCounterSel; }
            set
            {
                _IsCounterSel = value;
                NotifyOfPropertyChange(() => IsCounterSel);
            }
        }
        /// <summary>
        /// 编程校验操作有一个选中
        /// </summary>
        public bool IsCPVSel
        {
            // Derived in UpdateUI from whether any of Blank, Program or Verify is selected.
            // SaveSmartSetting writes ProgramPageSize only when this is true.
            get { return _IsCPVSel; }
            set
            {
                _IsCPVSel = value;
                NotifyOfPropertyChange(() => IsCPVSel);
            }
        }

        /// <summary>
        /// 全部选中
        /// </summary>
        public bool IsAllSel
        {
            // True only when every available operation and the counter are all selected. UpdateUI
            // closes the add popup in that case.
            get { return _IsAllSel; }
            set
            {
                _IsAllSel = value;
                NotifyOfPropertyChange(() => IsAllSel);
            }
        }

        /// <summary>
        /// 展示设置选择界面
        /// </summary>
        public bool IsShowSetting
        {
            get { return _IsShowSetting; }
            set
            {
                _IsShowSetting = value;
                NotifyOfPropertyChange(() => IsShowSetting);
            }
        }

        /// <summary>
        /// 展示添加项悬浮菜单
        /// </summary>
        public bool IsShowPopup
        {
            get { return _IsShowPopup; }
            set
            {
                _IsShowPopup = value;
                NotifyOfPropertyChange(() => IsShowPopup);
            }
        }

        /// <summary>
        /// 芯片有Data区
        /// </summary>
        public bool HasDataROM
        {
            // Read from the chip's DataInfo.HasData. It is passed to every entry init, and it
            // decides whether USD data rows can be enabled and whether the quick setting adds a
            // data segment.
            get { return _HasDataROM; }
            set
            {
                _HasDataROM = value;
                NotifyOfPropertyChange(() => HasDataROM);
            }
        }

        /// <summary>
        /// 芯片是否支持 Partial Lock 功能
        /// </summary>
        public bool CanPartialLock
        {
            // True only when ranges can be set and the chip reports a non-empty PartialLock
            // string.
            get { return _CanPartialLock; }
            set
            {
                _CanPartialLock = value;
                NotifyOfPropertyChange(() => CanPartialLock);
            }
        }

        /// <summary>
        /// 芯片是否支持 set range功能
        /// </summary>
        public bool CanSetRange
        {
            // False when the chip reports a bootloader.
            get { return _CanSetRange; }
            set
            {
                _CanSetRange = value;
                NotifyOfPropertyChange(() => CanSetRange);
            }
        }

        /// <summary>
        /// USD表名
        /// </summary>
        public string DataTabHeader
        {
            get { return _DataTabHeader; }
            set
            {
                _DataTabHeader = value;
                NotifyOfPropertyChange(() => DataTabHeader);
            }
        }
        /// <summary>
        /// 智能配置信息映射
        /// </summary>
        public Dictionary<string, SmartSettingInfoModel> Map
        {
            // The constructor adds one entry for each name in Operations. The rest of the class
            // looks entries up by those names and re-initializes them in place, so a replacement
            // dictionary without all six keys would make those lookups throw KeyNotFoundException.
            get { return _Map; }
            set
            {
                _Map = value;
                NotifyOfPropertyChange(() => Map);
            }
        }

        /// <summary>
        /// 系统配置
        /// </summary>
        public SettingModel Settings
        {
            // Taken from the shared model in the constructor. CanErase decides whether Erase
            // counts as available, and HideROM_Data is passed to the range dialogs.
            get { return _Settings; }
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }

        /// <summary>
        /// 计数器可执行次数
        /// </summary>
        public uint AuthorizationCount
        {
            // Loaded from the chip when nonzero and reset to 100 whenever the counter is toggled.
            // SaveSmartSetting stores it only while the counter is selected and stores 0
            // otherwise.
            get { return _AuthorizationCount; }
            set
            {
                _AuthorizationCount = value;
                NotifyOfPropertyChange(() => AuthorizationCount);
            }
        }
        #endregion

        #region 纯属性变量

        /// <summary>
        /// The order is relied on by index. Entries 0 to 2 (Blank, Program, Verify) share the
        /// Program range. Index 3 is Erase. The last entry, USD, is left out of the range loops in
        /// CheckSmartSetting and SaveSmartSetting. The infos array in UpdateSmartInfo and the
        /// settings array in QuicklySmartSetting follow this same order.
        /// </summary>
        readonly string[] Operations = new string[]{
            "Blank",
            "Program",
            "Verify",
            "Erase",
            "Lock",
            "USD",
        };

        /// <summary>
        /// User-defined rows loaded from the chip's SpecialSetting entries with RomIndex above 0.
        /// ClickRange takes one ROM's rows out of this list while they are being edited and puts
        /// them back afterward.
        /// </summary>
        private BindableCollection<UserDefinedGroupModel> USDdata = new BindableCollection<UserDefinedGroupModel>();

        # endregion

        /// <summary>
        /// Field initializers run first, so Map already exists and is empty when the loop below
        /// fills it.
        /// </summary>
        public SmartProgrammingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;
            windowManager = IoC.Get<IWindowManager>();
            foreach (var operation in Operations)
            {
                Map.Add(operation, new SmartSettingInfoModel(operation));
            }
            // These handlers attach the settings listener only while the screen is shown.
            Activated += SmartProgrammingView_Activated;
            Deactivated += SmartProgrammingView_Deactivated;
        }

        #region 事件

        /// <summary>
        /// 当界面展示时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SmartProgrammingView_Activated(object sender, ActivationEventArgs e)
        {
            // Brings the write flag back in line with the counter state each time the screen is
            // shown.
            if (HasSetWriter != IsCounterSel)
                HasSetWriter = IsCounterSel;
            // Paired with the unsubscribe in Deactivated. Without it, each activation would add
            // one more OnSettingChanged call per property change.
            self.leftMainViewModel.PropertyChanged += OnSettingChanged;
        }

        /// <summary>
        /// 当界面不再展示时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SmartProgrammingView_Deactivated(object sender, DeactivationEventArgs e)
        {
            self.leftMainViewModel.PropertyChanged -= OnSettingChanged;
        }

        public void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            string name = e.PropertyName;
            // Only these left-panel properties change what would be written, so they invalidate
            // the stored settings. Other property changes are ignored.
            if (name == "PackageSelectIndex" ||
                name == "WriterTrimIndex" ||
                name == "DIPCovert" ||
                name == "FileIndex" ||
                name == "ChecksumModeIndex")
            {
                // Changes that arrive while MenuViewModel.IsExecutingAction is true leave both
                // flags unchanged.
                if (MenuViewModel.IsExecutingAction)
                    return;
                HasSmartSettingDownload = false;
                // HasSetWriter is kept while the counter is selected, the same rule the edit
                // handlers follow.
                if (!IsCounterSel)
                    HasSetWriter = false;
                Console.WriteLine("OnSettingChanged...");
            }
        }
        #endregion

        #region  界面操作

        public void UpdateSmartInfo()
        {
            object info = null;
            // Continues only when the chip info is read and is non-null. Only the 8-bit info type
            // is handled; other types leave the state as it was.
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref info) && info != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_INFO_8BIT.MCU_Info_8Bit mcuInfo = (MCU_INFO_8BIT.MCU_Info_8Bit)info;
                    CanSetRange = !mcuInfo.OptionalItems.HasBootloader;
                    // Partial lock depends on CanSetRange, so a chip with a bootloader never
                    // offers it.
                    CanPartialLock = CanSetRange && !String.IsNullOrEmpty(mcuInfo.OptionalItems.PartialLock);
                    HasDataROM = mcuInfo.DataInfo.HasData;
                    // When erasing is not allowed, the Erase entry is initialized from an empty
                    // string whatever the chip stored.
                    string erase = Settings.CanErase ? mcuInfo.SmartInfo.EraseSetting : "";
                    // Five strings aligned with the first five Operations. USD is not initialized
                    // here; it is set from SpecialSetting further down.
                    string[] infos =
                    {
                        mcuInfo.SmartInfo.BlankSetting,
                        mcuInfo.SmartInfo.ProgramSetting,
                        mcuInfo.SmartInfo.VerifySetting,
                        erase,
                        mcuInfo.SmartInfo.LockSetting,
                    };
                    int cpvCount = 0;
                    int romCount = 0;
                    for (int i = 0; i < infos.Length; i++)
                    {
                        // IsSelect is read only after init, so it reflects what init derived from
                        // the stored string.
                        Map[Operations[i]].init(infos[i], HasDataROM);
                        if (Map[Operations[i]].IsSelect)
                        {
                            if (i < 3)
                                cpvCount++;
                            romCount++;
                        }
                    }

                    // Blank and Verify use the Program entry's range. When either is selected but
                    // Program is not, the Program entry is loaded from the first non-empty of
                    // their strings so that the range is present, then marked unselected again.
                    if (cpvCount > 0 && !Map["Program"].IsSelect)
                    {
                        string[] infos1 = { mcuInfo.SmartInfo.BlankSetting, mcuInfo.SmartInfo.VerifySetting };
                        foreach (var info1 in infos1)
                        {
                            if (!String.IsNullOrEmpty(info1))
                            {
                                Map["Program"].init(info1, HasDataROM);
                                Map["Program"].IsSelect = false;
                                break;
                            }
                        }

                    }
                    // 获取附加设定
                    string[] kvs = mcuInfo.SmartInfo.SmartOtherSetting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Each comma-separated pair names an entry's page size. For example,
                    // "ProgramPageSize=512, ErasePageSize=256" yields "Program=512" and
                    // "Erase=256" after the spaces and "PageSize" are removed, matching the format
                    // SaveSmartSetting writes.
                    foreach (var item in kvs)
                    {
                        var kv = item.Replace(" ", "").Replace("PageSize", "").Split('=');
                        // Pairs without exactly one '=' or with an unknown key are skipped.
                        if (kv.Length == 2 && Map.ContainsKey(kv[0]))
                        {
                            var pageSize = 0;
                            // Non-numeric values are ignored, and values below the chip's minimum
                            // page size keep the entry's current PageSize.
                            if (Int32.TryParse(kv[1], out pageSize))
                            {
                                // 一页不能小于最小页
                                if (pageSize < mcuInfo.OptionalItems.MinPageSize)
                                {
                                    // 不改变
                                    continue;
                                }
                                Map[kv[0]].PageSize = pageSize;
                            }
                        }
                    }
                    // 获取 UD
                    USDdata.Clear();
                    // Counts rows whose RomIndex is 1. These decide ProgramIndex below and are
                    // matched by ROMIndex 1 in SaveSmartSetting.
                    int programCount = 0;
                    for (int i = 0; i < mcuInfo.SmartInfo.SpecialSetting.Length; i++)
                    {
                        int romIndex = mcuInfo.SmartInfo.SpecialSetting[i].RomIndex;
                        // Slots with RomIndex 0 or below are not loaded as rows.
                        if (romIndex > 0)
                        {
                            if (romIndex == 1)
                                programCount++;
                            var usdModel = new UserDefinedGroupModel(self.Settings);
                            usdModel.init(mcuInfo.SmartInfo.SpecialSetting[i]);
                            USDdata.Add(usdModel);
                        }
                    }

                    // For example, with three loaded rows, two of them RomIndex 1, USD is
                    // selected, ProgramIndex becomes 1, and DataIndex becomes 1 only if the chip
                    // has a data ROM (3 > 2). With no rows, USD is unselected and both indexes are
                    // 0.
                    bool USDEnable = USDdata.Count > 0;
                    Map["USD"].IsSelect = USDEnable;
                    Map["USD"].ProgramIndex = programCount > 0 ? 1 : 0;
                    Map["USD"].DataIndex = HasDataROM && USDdata.Count > programCount ? 1 : 0;

                    // authorization counter
                    bool isCounter = mcuInfo.SmartInfo.AuthorizationCount != 0;
                    // A zero count means the counter is off. In that case AuthorizationCount keeps
                    // its previous value, but SaveSmartSetting writes 0 for it.
                    IsCounterSel = isCounter;
                    if (IsCounterSel)
                    {
                        AuthorizationCount = mcuInfo.SmartInfo.AuthorizationCount;
                    }

                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// Recomputes the derived display flags from Map and IsCounterSel. Every path that changes
        /// a selection calls it last.
        /// </summary>
        private void UpdateUI()
        {
            int cpvCount = 0;
            int allCount = 0;
            for (int i = 0; i < Operations.Length; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    allCount++;
                    if (i < 3)
                        cpvCount++;
                }
            }
            IsCPVSel = cpvCount > 0;
            var ops = Operations.Length;
            // Erase is not counted as available when erasing is disabled. For example, with
            // CanErase false, five selected operations plus the counter give IsAllSel true.
            if (!Settings.CanErase)
                ops--;
            IsAllSel = allCount == ops && IsCounterSel;
            // The settings panel shows when at least one operation or the counter is selected.
            IsShowSetting = allCount > 0 || IsCounterSel;

            IsShowVerifyRemoveButton = !Map["Program"].IsSelect && Map["Verify"].IsSelect;
            if (IsAllSel)
                IsShowPopup = false;
        }
        /// <summary>
        /// Returns true when the ROM data is missing or contains only 0x00 bytes, and also for an
        /// empty array. The first nonzero byte ends the scan with false.
        /// </summary>
        private bool IsEmpty(MTP_Data_Type dataType)
        {
            // default depends on the value for read empty ROM
            bool isEmpty = true;
            Dictionary<MTP_Data_Type, byte[]> dic = null;
            // The ROM contents are fetched again on each call rather than cached.
            IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref dic);
            if (dic != null && dic.ContainsKey(dataType))
            {
                byte[] arr = dic[dataType];
                foreach (var item in arr)
                {
                    isEmpty = item == 0x00;
                    if (!isEmpty)
                        break;
                }
            }
            return isEmpty;
        }
        /// <summary>
        /// 点击添加操作
        /// </summary>
        public void OpenPopup()
        {
            // Flips the popup open or closed on each click.
            IsShowPopup = !IsShowPopup;
        }

        /// <summary>
        /// Shared by the add and remove handlers. The sender's string Tag names either "Counter" or
        /// a Map key, and IsSelect says whether the item is being added or removed. Senders that
        /// are not a FrameworkElement, and empty tags, are ignored. Tags that are neither "Counter"
        /// nor a Map key still reach UpdateUI.
        /// </summary>
        private void HandleTask(object sender, bool IsSelect)
        {
            if (sender is FrameworkElement view)
            {
                string tag = view.Tag as string;
                if (String.IsNullOrEmpty(tag))
                    return;
                // Toggling the counter in either direction also resets the count to 100 and sets
                // HasSetWriter to the new state.
                if (tag.Equals("Counter"))
                {
                    HasSetWriter = IsSelect;
                    IsCounterSel = IsSelect;
                    AuthorizationCount = 100;
                }
                else if (Map.ContainsKey(tag))
                {
                    // Removing Verify while Program is selected leaves every selection unchanged.
                    // Verify then stays selected, so the reset further down does not run for it.
                    if (tag.Equals("Verify") && !IsSelect && Map["Program"].IsSelect)
                    {
                    }
                    else
                    {
                        string tip = "";
                        bool bok = true;
                        // Adding Lock warns when there is nothing to write (no Program, no Verify
                        // and no user rows) or when the program ROM reads as empty. Answering No
                        // leaves Lock unselected.
                        if (tag.Equals("Lock") && IsSelect)
                        {
                            if (!Map["Program"].IsSelect && !Map["Verify"].IsSelect && USDdata.Count == 0)
                            {
                                tip += Lang.LockTip0;
                            }
                            if (IsEmpty(MTP_Data_Type.emProgramROM))
                            {
                                tip += Lang.LockTip1;
                            }
                            if (tip.Length > 0)
                            {
                                tip += Lang.LockTip2;
                                if (MessageBox.Show(Application.Current.MainWindow,
                                      tip, Lang.Warning,
                                      MessageBoxButton.YesNo) ==
                                    MessageBoxResult.Yes)
                                {

                                }
                                else
                                {
                                    bok = false;
                                }
                            }
                        }
                        if (bok)
                            Map[tag].IsSelect = IsSelect;
                        // Selecting Program always selects Verify as well.
                        if (tag.Equals("Program") && IsSelect)
                        {
                            Map["Verify"].IsSelect = true;
                        }
                    }
                    // A removed entry has its settings cleared, except Program while Verify or
                    // Blank is still selected, because they read their range from Program.
                    if (!Map[tag].IsSelect)
                    {
                        bool isReset = true;
                        if (tag.Equals("Program") &&
                            (Map["Verify"].IsSelect || Map["Blank"].IsSelect))
                        {
                            isReset = false;
                        }
                        string type = tag;
                        if (isReset)
                        {
                            Map[type].init("", HasDataROM);
                        }

                        // Removing USD also drops all user rows and turns off the data part.
                        if (tag.Equals("USD"))
                        {
                            Map["USD"].DataIndex = 0;
                            USDdata.Clear();
                        }
                    }
                    // Once none of the three range-sharing operations is selected, the shared
                    // Program range is cleared.
                    if (!Map["Verify"].IsSelect && !Map["Blank"].IsSelect && !Map["Program"].IsSelect)
                    {
                        Map["Program"].init("", HasDataROM);
                    }
                    if (!IsCounterSel)
                        HasSetWriter = false;
                }
                UpdateUI();
            }
        }

        /// <summary>
        /// 点击添加操作
        /// </summary>
        /// <param name="sender"></param>
        public void AddTask(object sender)
        {
            HandleTask(sender, true);
        }
        /// <summary>
        /// 点击移除按钮
        /// </summary>
        /// <param name="sender"></param>
        public void RemoveTaskClick(object sender)
        {
            HandleTask(sender, false);
        }
        /// <summary>
        /// 双击项目移除行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RemoveTask(object sender, MouseButtonEventArgs e)
        {
            var b = sender as Button;
            var name = b.Name;
            var clicks = e.ClickCount;
            // Only a double-click removes the row; single clicks return here.
            if (clicks != 2)
            {
                return;
            }
            HandleTask(sender, false);
        }
        /// <summary>
        /// Switching the Program entry to ProgramIndex 1 asks for confirmation in a message dialog
        /// whose comparison string is "Partial". Anything other than a true result switches it back
        /// to 0.
        /// </summary>
        public void SelectChangeRange(object sender)
        {
            if (sender is FrameworkElement view)
            {
                string tag = view.Tag as string;
                if (String.IsNullOrEmpty(tag))
                    return;
                if (Map.ContainsKey(tag))
                {
                    if (tag.Equals("Program") && Map["Program"].ProgramIndex == 1)
                    {
                        dynamic setting = new ExpandoObject();
                        setting.Owner = WindowEx.GetTopWindow();
                        setting.ShowInTaskbar = false;
                        MessageViewModel messageViewModel = new MessageViewModel();
                        // 添加提示
                        messageViewModel.Tip0 = Lang.PartialTip0;
                        messageViewModel.CompareStr = "Partial";
                        messageViewModel.Tip1 = String.Format(Lang.InputTip0, messageViewModel.CompareStr);
                        // ShowDialog returns a nullable bool, so comparing with true treats both
                        // false and null as a cancel.
                        if (!(true == windowManager.ShowDialog(messageViewModel, null, setting)))
                        {
                            Map["Program"].ProgramIndex = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens the range editor for the entry named by the Tag, only for 8-bit chips. Tags
        /// starting with "USD" open the user-defined row dialog; other tags open the range selector
        /// for that operation.
        /// </summary>
        public void ClickRange(object sender)
        {
            if (sender is FrameworkElement view)
            {
                string tag = view.Tag as string;
                if (ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE != self.mcuInfoNBit.pInfo.InfoType)
                    return;
                if (!String.IsNullOrEmpty(tag))
                {
                    // Removing "data" maps both "USD" and "USDdata" to the "USD" key. Only
                    // "USDdata" switches to the data ROM; every other tag edits the program ROM.
                    string key = tag.Replace("data", "");
                    object info = null;
                    if (Map.ContainsKey(key) && IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref info))
                    {
                        MTP_Data_Type data_Type = MTP_Data_Type.emProgramROM;
                        ManagerType.ROM_Index romType = ManagerType.ROM_Index.emProgramROM_Index;
                        MCU_INFO_8BIT.MCU_Info_8Bit mcuInfo = (MCU_INFO_8BIT.MCU_Info_8Bit)info;
                        Dictionary<MTP_Data_Type, byte[]> dictionary = null;
                        IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref dictionary);
                        if (tag.Equals("USDdata"))
                        {
                            romType = ManagerType.ROM_Index.emEEDataRom_Index;
                            data_Type = MTP_Data_Type.emDataROM;
                        }
                        // Nothing opens unless the chosen ROM's bytes are available.
                        if (dictionary != null && dictionary.ContainsKey(data_Type))
                        {
                            dynamic setting = new ExpandoObject();
                            setting.Title = "";
                            setting.Owner = WindowEx.GetTopWindow();
                            setting.ShowInTaskbar = false;
                            if (tag.StartsWith("USD"))
                            {
                                BindableCollection<UserDefinedGroupModel> collection = new BindableCollection<UserDefinedGroupModel>();
                                BindableCollection<UserDefinedGroupModel> backup = new BindableCollection<UserDefinedGroupModel>();
                                int order = 1;
                                // 取出属于该 ROM 的行
                                foreach (var model in USDdata)
                                {
                                    // Rows for the chosen ROM are renumbered from 1 in list order.
                                    // Each backup is built from its row through the row model's
                                    // constructor, so a cancel can restore the rows as they were
                                    // before the dialog.
                                    if (model.ROMIndex == (int)romType)
                                    {
                                        model.Order = order++;
                                        collection.Add(model);
                                        backup.Add(new UserDefinedGroupModel(model));
                                    }
                                }

                                // The dialog receives the chosen rows separately from the rest of
                                // USDdata, which stays in the list.
                                USDdata.RemoveRange(collection);


                                // Free slots for this ROM are the chip's SpecialSetting slots
                                // minus the rows kept for the other ROM, clamped at 0. For
                                // example, 8 slots with 3 other rows give 5.
                                int remnant = mcuInfo.SmartInfo.SpecialSetting.Length - USDdata.Count;
                                UserDefinedViewModel dataModel = new UserDefinedViewModel(dictionary[data_Type],
                                    romType,
                                    collection,
                                    USDdata,
                                    remnant < 0 ? 0 : remnant, self.Settings);
                                dataModel.IsHideROMData = self.Settings.HideROM_Data;
                                // For emulated data ROMs, IsByte is set to false before the dialog
                                // opens.
                                if (data_Type == MTP_Data_Type.emDataROM && mcuInfo.OptionalItems.EmulatedData)
                                {
                                    dataModel.IsByte = false;
                                }
                                if (data_Type == MTP_Data_Type.emProgramROM)
                                {
                                    dataModel.LockList = self.hexDataViewModel.LockList;
                                }
                                // On confirm, the edited rows are appended to USDdata and the
                                // write flag follows the usual counter rule. On cancel, the
                                // backups are appended instead, so the row count for that ROM is
                                // the same as before.
                                if (true == windowManager.ShowDialog(dataModel, null, setting))
                                {
                                    // 确认后加回编辑后的行
                                    if (collection.Count > 0)
                                    {
                                        USDdata.AddRange(collection);
                                    }
                                    if (!IsCounterSel)
                                        HasSetWriter = false;
                                }
                                else
                                {
                                    // 取消时恢复备份
                                    USDdata.AddRange(backup);
                                }
                            }
                            else
                            {
                                // Lock starts from a 256 minimum page size and uses the chip's
                                // simplified partial-lock string. If that string is empty, no
                                // dialog opens. Every other operation uses the chip's MinPageSize.
                                int minPageSize = 256;
                                string lockPartial = "";
                                bool isCanPartial = true;
                                if (tag.Equals("Lock"))
                                {
                                    lockPartial = IC_Manager_Agent.GetSimplePartialLock(mcuInfo.OptionalItems.PartialLock);
                                    isCanPartial = !String.IsNullOrEmpty(lockPartial);
                                }
                                else
                                {
                                    minPageSize = mcuInfo.OptionalItems.MinPageSize;
                                }

                                if (isCanPartial)
                                {
                                    RangeSelectViewModel range = new RangeSelectViewModel(tag);
                                    int index = 0;
                                    // Only range slot 0 is read and written here.
                                    string rangeString = Map[tag].RangeMap.ContainsKey(index) ? Map[tag].RangeMap[index] : "";
                                    range.IsHideROMData = self.Settings.HideROM_Data;
                                    range.LockList = self.hexDataViewModel.LockList;
                                    range.init(dictionary[data_Type], rangeString, Map[tag].PageSize, minPageSize, lockPartial);
                                    // A confirmed dialog stores the new range in slot 0 and the
                                    // new page size. A canceled dialog changes nothing.
                                    if (true == windowManager.ShowDialog(range, null, setting))
                                    {
                                        if (Map[tag].RangeMap.ContainsKey(index))
                                        {
                                            Map[tag].RangeMap[index] = range.newRageSetting;
                                        }
                                        else
                                        {
                                            Map[tag].RangeMap.Add(index, range.newRageSetting);
                                        }
                                        Map[tag].PageSize = range.newPageSize;
                                        if (!IsCounterSel)
                                            HasSetWriter = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void QuicklySmartSetting()
        {
            // Builds fixed range strings and applies them in Operations order. With a data ROM,
            // the Lock string is "0,-1,-1,1,-1,-1" and the Program and Verify string adds
            // ",3,-1,-1". Blank, Erase and USD get empty strings.
            string fuzzyMatch = "0,-1,-1" + (HasDataROM ? ",1,-1,-1" : "");
            string program = fuzzyMatch + ",3,-1,-1";
            string[] settings = { "", program, program, "", fuzzyMatch, "" };
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].init(settings[i], HasDataROM);
            }
            // User rows and the counter are dropped, as in ResetSmartSetting.
            Map["USD"].DataIndex = 0;
            USDdata.Clear();
            IsCounterSel = false;
            UpdateUI();
            // smart setting should send again
            HasSetWriter = false;
        }
        /// <summary>
        /// Initializes every entry from an empty string, drops user rows and turns off the counter.
        /// </summary>
        public void ResetSmartSetting()
        {
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].init("", HasDataROM);
            }
            Map["USD"].DataIndex = 0;
            USDdata.Clear();
            IsCounterSel = false;
            UpdateUI();
            // smart setting should send again
            HasSetWriter = false;
        }
        /// <summary>
        /// 检验是否进行写入
        /// </summary>
        /// <returns></returns>
        public bool CheckSmartSetting(bool canUseCounter = false)
        {
            // Returns whether the write may go ahead. Blocking problems show an OK box and return
            // false. Lock warnings and the counter warning ask for confirmation, and declining
            // returns false. When canUseCounter is true, the counter confirmation is skipped.
            bool isNext = true;
            string tip = "";
            string[] operas =
            {
                Lang.Blank,
                Lang.Program,
                Lang.Verify,
                Lang.Erase,
                Lang.Lock,
                Lang.USD,
            };
            int length = Operations.Length;
            int selCount = 0;
            int selCount1 = 0;
            // For each selected operation except USD, a range is required when its ProgramIndex is
            // 1. Blank, Program and Verify check the Program entry. For example, with Program and
            // Verify selected at ProgramIndex 1 and no range set, the tip lists both names joined
            // by "、".
            for (int i = 0; i < length; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    if (i < length - 1)
                    {
                        // selCount1 counts Program, Verify and USD but not Blank. A zero count
                        // later triggers the "nothing to write" lock warning.
                        if (i > 0 && i < 3)
                            selCount1++;
                        string transValue = i < 3 ? "Program" : Operations[i];
                        string programRange = Map[transValue].ProgramRangeSetting(ManagerType.emROM_Type_8Bit.emProgramROM_8Bit);
                        int programIndex = Map[transValue].ProgramIndex;
                        if (programIndex == 1 && programRange.Length == 0)
                        {
                            if (tip.Length > 0) tip += "、";
                            tip += operas[i];
                        }
                    }
                    else
                    {
                        selCount1++;
                    }

                    selCount++;
                }
            }

            // Selecting nothing at all is rejected.
            bool allNotSelect = selCount == 0 && !IsCounterSel;
            if (allNotSelect)
            {
                tip = Lang.SmartSettingTip1;
            }
            else
            {
                if (selCount > 0)
                {
                    // Missing ranges take priority over the user-row check below.
                    if (tip.Length > 0)
                    {
                        // 提示必须设置范围，否则写入不生效
                        tip = Lang.SmartSettingTip0 + "\n" + tip;
                    }
                    else
                    {
                        // USD enabled for a ROM with no rows is rejected.
                        if (
                            Map["USD"].IsSelect &&
                            (Map["USD"].ProgramIndex == 1 ||
                             (HasDataROM && Map["USD"].DataIndex == 1)) &&
                            USDdata.Count == 0)
                        {
                            tip = Lang.SmartSettingTip2;
                        }
                    }
                }
                else
                {
                    // The counter alone, with no operation selected, is also rejected.
                    if (IsCounterSel)
                    {
                        tip = Lang.SmartSettingTip4;
                    }
                }
            }

            if (tip.Length > 0)
            {
                MessageBox.Show(tip, Lang.Warning, MessageBoxButton.OK);
                isNext = false;
            }
            else
            {
                // The same two lock checks as HandleTask. Here they are confirmed through a
                // message dialog whose comparison string is "Lock".
                if (Map["Lock"].IsSelect)
                {
                    string lockTip = "";
                    if (selCount1 == 0)
                    {
                        lockTip += Lang.LockTip0;
                    }
                    if (IsEmpty(MTP_Data_Type.emProgramROM))
                    {
                        lockTip += Lang.LockTip1;
                    }
                    if (!String.IsNullOrEmpty(lockTip))
                    {
                        dynamic setting = new ExpandoObject();
                        setting.Owner = WindowEx.GetTopWindow();
                        setting.ShowInTaskbar = false;
                        MessageViewModel messageViewModel = new MessageViewModel();
                        // 添加提示
                        messageViewModel.Tip0 = lockTip + Lang.LockTip2;
                        messageViewModel.CompareStr = "Lock";
                        messageViewModel.Tip1 = String.Format(Lang.InputTip0, messageViewModel.CompareStr);
                        if (true == windowManager.ShowDialog(messageViewModel, null, setting))
                        {
                        }
                        else
                        {
                            isNext = false;
                        }
                    }
                }
                // When the counter is selected and canUseCounter is false, the user must confirm
                // with OK.
                if (isNext && !canUseCounter && IsCounterSel)
                {
                    if (MessageBox.Show(Application.Current.MainWindow,
                          Lang.SmartSettingTip3, Lang.Warning,
                          MessageBoxButton.OKCancel) ==
                        MessageBoxResult.OK)
                    {
                    }
                    else
                    {
                        isNext = false;
                    }
                }
            }
            return isNext;
        }

        /// <summary>
        /// 将智能编程设置保存到mcuInfo中去
        /// </summary>
        /// <returns></returns>
        public string SaveSmartSetting()
        {
            // Returns an empty string on success, and also when the chip info cannot be read.
            // Otherwise it returns an error text with the agent's last error code.
            string msg = "";
            object info = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref info) && info != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_INFO_8BIT.MCU_Info_8Bit mcuInfo = (MCU_INFO_8BIT.MCU_Info_8Bit)info;
                    // USD is excluded, so the list holds five strings in Operations order.
                    int length = Operations.Length - 1;
                    List<string> stringList = new List<string>(length);
                    for (int i = 0; i < length; i++)
                    {
                        if (Map[Operations[i]].IsSelect)
                        {
                            // Blank, Program and Verify all write the Program entry's range.
                            if (i < 3)
                            {
                                stringList.Add(Map["Program"].getRangeSetting());
                            }
                            else
                            {
                                stringList.Add(Map[Operations[i]].getRangeSetting(false));
                            }
                        }
                        else
                        {
                            stringList.Add("");
                        }
                    }
                    mcuInfo.SmartInfo.BlankSetting = stringList[0];
                    mcuInfo.SmartInfo.ProgramSetting = stringList[1];
                    mcuInfo.SmartInfo.VerifySetting = stringList[2];
                    // Erase is always saved empty when erasing is disabled.
                    mcuInfo.SmartInfo.EraseSetting = Settings.CanErase ? stringList[3] : "";
                    mcuInfo.SmartInfo.LockSetting = stringList[4];
                    string otherSetting = "";
                    // Writes the "NamePageSize=value" pairs that UpdateSmartInfo parses. For
                    // example, "ProgramPageSize=512,ErasePageSize=256".
                    if (IsCPVSel)
                    {
                        otherSetting += $"ProgramPageSize={Map["Program"].PageSize}";
                    }
                    if (mcuInfo.SmartInfo.EraseSetting.Length > 0)
                    {
                        if (otherSetting.Length > 0)
                            otherSetting += ",";
                        otherSetting += $"ErasePageSize={Map["Erase"].PageSize}";
                    }

                    mcuInfo.SmartInfo.SmartOtherSetting = otherSetting;

                    // 需要过滤不使用的 USDdata ，把使用再拷贝一份
                    BindableCollection<UserDefinedGroupModel> USDConfig = new BindableCollection<UserDefinedGroupModel>();
                    // Only rows for an enabled ROM are saved. Rows with ROMIndex 1 need
                    // ProgramIndex 1, and all other rows need DataIndex 1.
                    if (Map["USD"].IsSelect && USDdata.Count > 0)
                    {
                        for (int i = 0; i < USDdata.Count; i++)
                        {
                            bool programData = USDdata[i].ROMIndex == 1;
                            if ((programData && Map["USD"].ProgramIndex == 1) ||
                                (!programData && Map["USD"].DataIndex == 1)
                            )
                            {
                                USDConfig.Add(USDdata[i]);
                            }
                        }
                    }
                    // try update
                    for (int i = 0; i < mcuInfo.SmartInfo.SpecialSetting.Length; i++)
                    {
                        // Saved rows fill the SpecialSetting slots in order and the remaining
                        // slots are cleared. Rows beyond the slot count are not saved.
                        if (USDConfig.Count > 0 && i < USDConfig.Count)
                        {
                            USDConfig[i].updataTo(ref mcuInfo.SmartInfo.SpecialSetting[i]);
                        }
                        else
                        {
                            mcuInfo.SmartInfo.SpecialSetting[i].Clear();
                        }
                    }
                    // The count is stored only while the counter is selected; otherwise 0 is
                    // stored, which UpdateSmartInfo reads back as counter off.
                    mcuInfo.SmartInfo.AuthorizationCount = (uint)(IsCounterSel ? AuthorizationCount : 0);
                    // The edited value is placed back in info so the object passed to
                    // UpdateMcuInfo carries these settings.
                    info = mcuInfo;
                }

                // For non-8-bit chips this still runs, with the info exactly as read.
                if (!IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref info))
                {
                    // The error code is formatted as five uppercase hex digits; for example, 255
                    // becomes 0x000FF.
                    msg = $"IMD_UpdateCoverData fail,error code:0x{Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X5")}";
                }
            }
            return msg;
        }
        #endregion


        #region 变量

        private CheckFileInfoModel self;

        private bool _IsShowVerifyRemoveButton;
        private bool _HasSetWriter = false;

        private bool _HasSmartSettingDownload = false;
        private bool _IsCounterSel;
        private bool _IsCPVSel;
        private bool _IsAllSel;
        private bool _IsShowSetting;
        private bool _IsShowPopup;

        private bool _HasDataROM;
        private bool _CanPartialLock = false;
        private bool _CanSetRange = false;

        private string _DataTabHeader = "Data";

        /// <summary>
        /// Capacity 6 matches the six Operations names.
        /// </summary>
        private Dictionary<string, SmartSettingInfoModel> _Map = new Dictionary<string, SmartSettingInfoModel>(6);

        private SettingModel _Settings;

        /// <summary>
        /// The same value HandleTask sets when the counter is toggled.
        /// </summary>
        private uint _AuthorizationCount = 100;

        #endregion

    }
}

/*
 * Keeps the smart programming choices for the five operations (Blank, Program, Verify, Erase,
 * Lock) and an authorization counter, loads them from the chip info, applies the user's toggles,
 * validates them and writes them back. The constructor creates one SmartSettingInfoModel per
 * operation in Map. Changes to those items and to this view model go through
 * OnSmartSettingChanged, which marks the settings changed and clears Settings.HasSetWriter.
 * UpdateSmartInfo loads from the chip info with these handlers detached, so a load does not count
 * as a change. HandleTask applies toggles, CheckSmartSetting validates, SaveSmartSetting
 * serializes to SmartInfo strings, and Clear removes every subscription.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_8BIT;
using HOPE5000.Langs;
using HOPE5000.Model;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT8.Voice
{
    public class HT8SmartProgrammingViewModel : HT8SmartProgrammingViewModelBase
    {
        /// <summary>
        /// Set by UpdateSmartInfo from the chip info; HandleTask, QuicklySmartSetting and
        /// ResetSmartSetting branch on it, while SaveSmartSetting works the flag out again from the
        /// fetched info.
        /// </summary>
        private bool _IsOtpVoiceIC;
        /// <summary>
        /// The code here only ever assigns 0 or 1: UpdateSmartInfo sets 0 when a selected item's
        /// range at key 0 is "-1~-1". On an OTP voice chip, SaveSmartSetting treats 1 as the
        /// reduced "2,-1,-1" setting.
        /// </summary>
        private int _ProgramIndex;
        /// <summary>
        /// 0 when Lock's range at key 2 was "-1~-1" on load; on save, 0 with Lock selected appends
        /// "2,-1,-1" to LockSetting.
        /// </summary>
        private int _VoiceIndex;
        private readonly IWindowManager windowManager;

        public bool IsOtpVoiceIC
        {
            get => _IsOtpVoiceIC;
            set
            {
                _IsOtpVoiceIC = value;
                NotifyOfPropertyChange(() => IsOtpVoiceIC);
            }
        }

        public int ProgramIndex
        {
            get => _ProgramIndex;
            set
            {
                _ProgramIndex = value;
                // The constructor subscribes OnSmartSettingChanged to this object's own
                // PropertyChanged, so a change here marks the smart setting changed and clears
                // HasSetWriter; UpdateSmartInfo unsubscribes first so that loading does not do
                // this.
                NotifyOfPropertyChange(() => ProgramIndex);
            }
        }

        public int VoiceIndex
        {
            get => _VoiceIndex;
            set
            {
                _VoiceIndex = value;
                NotifyOfPropertyChange(() => VoiceIndex);
            }
        }

        /// <summary>
        /// It raises no PropertyChanged, so setting it does not reach OnSmartSettingChanged;
        /// ResetCheckProgramRomCode and OpenCheckProgramRomCodeSetting set IsSmartSettingChanged
        /// themselves.
        /// </summary>
        public bool IsCheckProgramRomCode { get; set; }

        // Blank: 空白检查 Program: 烧录 Verify: 校验 Erase: 擦除 Lock: 锁定
        private readonly string[] Operations = { "Blank", "Program", "Verify", "Erase", "Lock" };

        /// <summary>
        /// self must not be null, since its Settings is read at once. Each operation name keys its
        /// own SmartSettingInfoModel in Map, and each item's PropertyChanged is wired to
        /// OnSmartSettingChanged.
        /// </summary>
        public HT8SmartProgrammingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;
            windowManager = IoC.Get<IWindowManager>();
            for (int i = 0; i < Operations.Length; i++)
            {
                SmartSettingInfoModel item = new SmartSettingInfoModel(Operations[i]);
                Map.Add(Operations[i], item);
                item.PropertyChanged += OnSmartSettingChanged;
            }

            // Handlers on Settings and the sub base setting are not attached here but on each
            // activation, and removed on deactivation, so they are live only while the view is
            // active.
            Activated += SmartProgrammingView_Activated;
            Deactivated += SmartProgrammingView_Deactivated;
            PropertyChanged += OnSmartSettingChanged;
        }

        /// <summary>
        /// Only logs whether Parent is null when the object is finalized.
        /// </summary>
        ~HT8SmartProgrammingViewModel()
        {
            Console.WriteLine("~Voice.HT8SmartProgrammingViewModel, parent is null= {0}", Parent == null);
        }

        /// <summary>
        /// Removes the handlers added by the constructor and by activation, then drops self and
        /// Settings; most members dereference these, so the instance cannot be used after this.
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
            if (self.subBaseSetting is HT8SubBaseSettingViewModel subBaseSettingViewModel)
            {
                subBaseSettingViewModel.PropertyChanged -= OnSettingChanged;
            }
            Settings.PropertyChanged -= OnSettingChanged;
            self = null;
            Settings = null;

        }

        /// <summary>
        /// Each activation clears HasSetWriter and resets IsSmartSettingChanged, and attaches
        /// OnSettingChanged, which the deactivation handler removes again.
        /// </summary>
        public async System.Threading.Tasks.Task SmartProgrammingView_Activated(object sender, ActivationEventArgs e)
        {
            Settings.HasSetWriter = false;

            if (self.subBaseSetting is HT8SubBaseSettingViewModel subBaseSettingViewModel)
            {
                subBaseSettingViewModel.PropertyChanged += OnSettingChanged;
            }
            Settings.PropertyChanged += OnSettingChanged;

            IsSmartSettingChanged = false;
        }

        /// <summary>
        /// Leaving the view always sets IsNeedCheckSmartSetting to true, whereas UpdateSmartInfo
        /// sets it from IsCounterSel.
        /// </summary>
        public async System.Threading.Tasks.Task SmartProgrammingView_Deactivated(object sender, DeactivationEventArgs e)
        {
            if (self.subBaseSetting is HT8SubBaseSettingViewModel subBaseSettingViewModel)
            {
                subBaseSettingViewModel.PropertyChanged -= OnSettingChanged;
            }
            Settings.PropertyChanged -= OnSettingChanged;

            IsNeedCheckSmartSetting = true;
        }

        public void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a package or device change invalidates the writer, and only while
            // MenuViewModel.IsExecutingAction is false, so changes made during an executing action
            // leave HasSetWriter as is.
            if (e.PropertyName == "PackageSelectIndex" || e.PropertyName == "CurrentDeviceName")
            {
                if (!MenuViewModel.IsExecutingAction)
                {
                    Settings.HasSetWriter = false;
                    Console.WriteLine("OnSettingChanged...");
                }
            }
        }

        /// <summary>
        /// Receives events from the five item models and from this view model, all through the same
        /// name filter. Counter changes also clear HasDownload, but only when
        /// Settings.canUseCounter is true.
        /// </summary>
        public void OnSmartSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            bool isAuthSettingChanged = e.PropertyName == "IsCounterSel" || e.PropertyName == "AuthorizationCount";
            if (e.PropertyName == "IsSelect" || e.PropertyName == "ProgramIndex" || e.PropertyName == "VoiceIndex" || isAuthSettingChanged)
            {
                IsSmartSettingChanged = true;
                if (isAuthSettingChanged && Settings.canUseCounter)
                {
                    Settings.HasDownload = false;
                }
                Settings.HasSetWriter = false;
                Console.WriteLine("OnSmartSettingChanged...");
            }
        }

        /// <summary>
        /// Loads selections, indices, the ROM check flag and the counter from the chip info for
        /// self.mcuInfoNBit.pInfo. If the lookup fails or the info is not MCU_Info_8Bit, nothing is
        /// loaded, but the two flags at the end are still reset.
        /// </summary>
        public override void UpdateSmartInfo()
        {
            // Like the items below, ProgramIndex, VoiceIndex and the counter are set by a load
            // without marking the settings changed.
            PropertyChanged -= OnSmartSettingChanged;
            object icInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref icInfo) && icInfo != null && icInfo is MCU_Info_8Bit mcuInfo)
            {
                // The OTP voice flag depends only on ProgrammingIndex equalling 21.
                // IsCheckProgramRomCode starts as true and is turned off only by an
                // EnableCheckProgramRom entry ending in "=0".
                IsOtpVoiceIC = mcuInfo.OptionalItems.ProgrammingIndex == 21;
                IsCheckProgramRomCode = true;
                // Listed in the same order as Operations, so strs[i] is the stored setting for
                // Operations[i].
                string[] strs = { mcuInfo.SmartInfo.BlankSetting, mcuInfo.SmartInfo.ProgramSetting, mcuInfo.SmartInfo.VerifySetting, mcuInfo.SmartInfo.EraseSetting, mcuInfo.SmartInfo.LockSetting };

                int countOptSels = 0, countSels = 0;
                for (int i = 0; i < Operations.Length; i++)
                {
                    // The handler is detached around init so that loading a selection does not
                    // fire OnSmartSettingChanged.
                    Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                    Map[Operations[i]].init(strs[i], false, true);
                    Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
                    if (Map[Operations[i]].IsSelect)
                    {
                        // countOptSels counts only selected items among indices 0 to 2.
                        if (i < 3) //共进： "Blank", "Program", "Verify"
                        {
                            countOptSels++;
                        }
                        countSels++;
                    }
                }
                //若没选择空白检查/烧录/校验，则尝试读空白检查/烧录/校验配置恢复
                if (countOptSels > 0 && !Map["Program"].IsSelect)
                {
                    // Program is initialised from the first non-empty string, Blank first and then
                    // Verify (skipped on OTP voice chips), and is then forced back to unselected,
                    // so it takes that configuration without being chosen.
                    string[] array = { mcuInfo.SmartInfo.BlankSetting, IsOtpVoiceIC ? "" : mcuInfo.SmartInfo.VerifySetting };
                    foreach (string setting in array)
                    {
                        if (!string.IsNullOrEmpty(setting))
                        {
                            Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                            Map["Program"].init(setting, false, true);
                            Map["Program"].IsSelect = false;
                            Map["Program"].PropertyChanged += OnSmartSettingChanged;
                            break;
                        }
                    }
                }

                {
                    int index = 2;     // -1 -1
                    // 0 only when Lock's RangeMap has key 2 with the value "-1~-1"; a missing key
                    // or any other value gives 1.
                    VoiceIndex = Map["Lock"].RangeMap.ContainsKey(index) && Map["Lock"].RangeMap[index] == "-1~-1" ? 0 : 1;
                }

                {
                    int index = 0;     // -1 -1
                    if (IsOtpVoiceIC)
                    {
                        // Scans Blank through Erase (Length - 1 leaves out Lock). Each selected
                        // item sets ProgramIndex from its key-0 range, and the first one that
                        // yields 0 stops the loop. If no item is selected, ProgramIndex keeps its
                        // previous value.
                        for (int i = 0; i < strs.Length - 1; i++)
                        {
                            if (Map[Operations[i]].IsSelect)
                            {
                                ProgramIndex = Map[Operations[i]].RangeMap.ContainsKey(index) && Map[Operations[i]].RangeMap[index] == "-1~-1" ? 0 : 1;
                                if (ProgramIndex == 0)
                                {
                                    break;
                                }
                            }
                        }

                        // Spaces are removed before splitting on commas and empty entries are
                        // dropped; only the entry found by Tool.IndexOf is read, and an "=0"
                        // ending turns the check off while any other ending keeps it on.
                        string otherSetting = mcuInfo.SmartInfo.SmartOtherSetting.Replace(" ", "");
                        if (!string.IsNullOrEmpty(otherSetting))
                        {
                            string[] settings = mcuInfo.SmartInfo.SmartOtherSetting.Replace(" ", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            int index1 = Tool.IndexOf(settings, str => str.StartsWith("EnableCheckProgramRom"));
                            if (index1 >= 0)
                            {
                                IsCheckProgramRomCode = settings[index1].ToLower().EndsWith("=0") ? false : true;
                            }
                        }
                    }

                    //Authorization Upcount
                    {
                        // A stored count of zero means no counter; SaveSmartSetting writes 0 back
                        // when the counter is deselected, so the two sides agree.
                        bool hasCounter = mcuInfo.SmartInfo.AuthorizationCount != 0;
                        IsCounterSel = hasCounter;
                        if (IsCounterSel)
                        {
                            AuthorizationCount = mcuInfo.SmartInfo.AuthorizationCount;
                        }

                        UpdateUI();
                    }
                }
            }
            // Re-subscribed only after all the property sets above. A loaded counter leaves
            // IsNeedCheckSmartSetting true.
            PropertyChanged += OnSmartSettingChanged;

            IsNeedCheckSmartSetting = IsCounterSel;
            IsSmartSettingChanged = false;
        }

        /// <summary>
        /// Returns false after showing a warning when the selection is invalid. When leaving the
        /// view with no operation and no counter, it returns true without a message.
        /// </summary>
        public override bool CheckSmartSetting(bool isLeaveSmartSettingViewCheck = false)
        {
            bool result = true;
            string msg = "";

            int n = Operations.Length;
            {
                int countOptSels = 0;
                for (int i = 0; i < n; i++)
                {
                    if (Map[Operations[i]].IsSelect)
                    {
                        countOptSels++;
                    }
                }

                // Example: no operations and counter off gives true when leaving, otherwise
                // SmartSettingTip1 and false. No operations with the counter on gives
                // SmartSettingTip4, or SmartSettingTip12 when leaving, then false.
                if (countOptSels == 0 && !IsCounterSel)
                {
                    if (isLeaveSmartSettingViewCheck)
                    {
                        return true;
                    }
                    msg = Lang.SmartSettingTip1;
                }
                else if (countOptSels <= 0 && IsCounterSel)
                {
                    msg = Lang.SmartSettingTip4;
                    if (isLeaveSmartSettingViewCheck)
                    {
                        msg = Lang.SmartSettingTip12;
                    }
                }
            }

            if (msg.Length > 0)
            {
                HandyControl.Controls.MessageBox.Show(msg, Lang.Warning);
                return false;
            }

            //Authorization Upcount
            if (result && !Settings.canUseCounter && IsCounterSel && !isLeaveSmartSettingViewCheck)
            {
                // Reached only when not leaving the view, with the counter selected but
                // Settings.canUseCounter false. OK records HasSmartSettingWarring and keeps result
                // true; Cancel returns false.
                if (HandyControl.Controls.MessageBox.Show(isLeaveSmartSettingViewCheck ? Lang.SmartSettingTip11 : Lang.SmartSettingTip3, Lang.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    HasSmartSettingWarring = true;
                    if (isLeaveSmartSettingViewCheck)
                    {
                        result = false;
                        IsGotoSmartSettingView = true;
                    }
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Presets Program, Verify and Lock. It clears every item's range string and map, deselects
        /// Blank, Erase and the counter, then refreshes the popup state.
        /// </summary>
        public override void QuicklySmartSetting()
        {
            List<string> sels = new List<string> { "Program", "Verify", "Lock" };
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].RangeSetting = "";
                Map[Operations[i]].RangeMap.Clear();
                Map[Operations[i]].IsSelect = sels.Contains(Operations[i]);
            }

            if (IsOtpVoiceIC)
            {
                // On OTP voice chips the index and the ROM check flag go back to 0 and true.
                ProgramIndex = 0;
                IsCheckProgramRomCode = true;
            }
            IsCounterSel = false;
            UpdateUI();
        }

        /// <summary>
        /// Same as QuicklySmartSetting, except that every operation ends up deselected.
        /// </summary>
        public override void ResetSmartSetting()
        {
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].RangeSetting = "";
                Map[Operations[i]].RangeMap.Clear();
                Map[Operations[i]].IsSelect = false;
            }

            if (IsOtpVoiceIC)
            {
                ProgramIndex = 0;
                IsCheckProgramRomCode = true;
            }

            IsCounterSel = false;
            UpdateUI();
        }

        /// <summary>
        /// Returns an empty string on success or when the info lookup fails. If UpdateMcuInfo
        /// fails, the message carries the last error as five uppercase hex digits.
        /// </summary>
        public override string SaveSmartSetting()
        {
            string errMess = "";
            object icInfo = null;

            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref icInfo) && icInfo != null)
            {
                if (icInfo is MCU_Info_8Bit mcuInfo)
                {
                    // Worked out again from the fetched info rather than read from IsOtpVoiceIC.
                    bool isOtpVoiceIC = mcuInfo.OptionalItems.ProgrammingIndex == 21;

                    {
                        // The interpolation holds only constants, giving
                        // "0,-1,-1,2,-1,-1,3,-1,-1". Every selected Blank, Program and Verify gets
                        // this same string, whatever ranges were loaded into Map.
                        string setting = $"{0},-1,-1,{2},-1,-1,{3},-1,-1";
                        string otherSetting = mcuInfo.SmartInfo.SmartOtherSetting;
                        // With an OTP voice chip and ProgramIndex 1, the string becomes "2,-1,-1"
                        // and SmartOtherSetting is rebuilt. Every existing entry except the
                        // EnableCheckProgramRom one is kept, each followed by a comma, then
                        // EnableCheckProgramRom=1 or =0 is appended. For example, "A=1,
                        // EnableCheckProgramRom=0" with the check on becomes
                        // "A=1,EnableCheckProgramRom=1". In all other cases SmartOtherSetting is
                        // written back unchanged.
                        if (isOtpVoiceIC && ProgramIndex == 1)
                        {
                            setting = $"{2},-1,-1";
                            otherSetting = "";
                            if (!string.IsNullOrEmpty(mcuInfo.SmartInfo.SmartOtherSetting))
                            {
                                string[] settings = mcuInfo.SmartInfo.SmartOtherSetting.Replace(" ", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                int index = Tool.IndexOf(settings, str => str.StartsWith("EnableCheckProgramRom"));
                                if (settings.Length > 0)
                                {
                                    for (int i = 0; i < settings.Count(); i++)
                                    {
                                        if (i != index)
                                        {
                                            otherSetting += settings[i];
                                            otherSetting += ",";
                                        }
                                    }
                                }
                            }
                            otherSetting += $"EnableCheckProgramRom={(IsCheckProgramRomCode ? "1" : "0")}";
                        }
                        mcuInfo.SmartInfo.SmartOtherSetting = otherSetting;
                        mcuInfo.SmartInfo.BlankSetting = Map["Blank"].IsSelect ? setting : "";
                        mcuInfo.SmartInfo.ProgramSetting = Map["Program"].IsSelect ? setting : "";
                        mcuInfo.SmartInfo.VerifySetting = Map["Verify"].IsSelect ? setting : "";
                        // Erase gets "2,-1,-1" on OTP voice chips and the shared string otherwise.
                        mcuInfo.SmartInfo.EraseSetting = Map["Erase"].IsSelect ? (isOtpVoiceIC ? $"{2},-1,-1" : setting) : "";
                        // Lock is built from two parts: "0,-1,-1" when Lock's own item has
                        // ProgramIndex 0, and "2,-1,-1" when VoiceIndex is 0. When both apply they
                        // are joined by a comma, giving "0,-1,-1,2,-1,-1"; when neither applies,
                        // LockSetting is empty even though Lock is selected.
                        mcuInfo.SmartInfo.LockSetting = Map["Lock"].IsSelect && Map["Lock"].ProgramIndex == 0 ? $"{0},-1,-1" : "";
                        string LockSetting = Map["Lock"].IsSelect && VoiceIndex == 0 ? $"{2},-1,-1" : "";
                        if (!string.IsNullOrEmpty(LockSetting))
                        {
                            mcuInfo.SmartInfo.LockSetting = string.IsNullOrEmpty(mcuInfo.SmartInfo.LockSetting) ? LockSetting : mcuInfo.SmartInfo.LockSetting + "," + LockSetting;
                        }

                        mcuInfo.SmartInfo.AuthorizationCount = IsCounterSel ? AuthorizationCount : 0;
                    }

                    icInfo = mcuInfo;
                }

                // Called even when the info is not MCU_Info_8Bit, in which case icInfo is passed
                // back exactly as it was fetched.
                if (!IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref icInfo, true))
                {
                    errMess = "IMD_UpdateCoverData fail,error code:0x" + Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X5");
                }
            }
            return errMess;
        }

        /// <summary>
        /// Marks the settings changed directly because IsCheckProgramRomCode raises no change
        /// event; unlike the dialog path, it leaves HasSetWriter untouched.
        /// </summary>
        public void ResetCheckProgramRomCode()
        {
            IsCheckProgramRomCode = true;
            IsSmartSettingChanged = true;
        }

        /// <summary>
        /// Opens a modal dialog owned by the top window, starting from the current flag. Only a
        /// true result copies the flag back, clears HasSetWriter and marks the settings changed;
        /// Cancel or close changes nothing.
        /// </summary>
        public void OpenCheckProgramRomCodeSetting()
        {
            dynamic settings = new ExpandoObject();
            {
                settings.Title = "Setting";
                settings.Owner = WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;
            }
            var vm = new HT8CheckProgramRomCodeSettingViewModel();
            vm.IsCheckProgramRomCode = IsCheckProgramRomCode;

            if (windowManager.ShowDialog(vm, null, settings) == true)
            {
                IsCheckProgramRomCode = vm.IsCheckProgramRomCode;

                Settings.HasSetWriter = false;
                IsSmartSettingChanged = true;
            }
        }

        /// <summary>
        /// Applies one checkbox toggle. The operation must be a key in Map or "Counter"; anything
        /// else returns without changing anything.
        /// </summary>
        public void HandleTask(string operation, bool isSelect)
        {
            bool isCounterSel = operation == "Counter";
            if (string.IsNullOrEmpty(operation) || !Map.ContainsKey(operation) && !isCounterSel)
            {
                return;
            }

            if (isCounterSel)
            {
                // Selecting and deselecting the counter both reset AuthorizationCount to 100.
                IsCounterSel = isSelect;
                AuthorizationCount = 100;
            }
            else if ("Verify" == operation && !isSelect && Map["Program"].IsSelect)
            {
                // Unchecking Verify while Program is selected is accepted only on OTP voice chips;
                // on other chips Verify stays selected.
                if (IsOtpVoiceIC)
                {
                    Map[operation].IsSelect = isSelect;
                }
            }
            else
            {
                string tip = "";
                bool isOk = true;
                // Selecting Lock asks for confirmation when neither Program nor Verify is selected
                // or the program ROM is all zero. The warnings are joined, and any answer but Yes
                // leaves Lock unselected; deselecting Lock never asks.
                if ("Lock" == operation)
                {
                    if (isSelect)
                    {
                        if (!Map["Program"].IsSelect && !Map["Verify"].IsSelect)
                        {
                            tip += Lang.LockTip0;
                        }
                        //检查是否是empty
                        if (IsEmpty(ManagerType.RomDataType.emProgramROM))
                        {
                            tip += Lang.LockTip1;
                        }
                        if (tip.Length > 0)
                        {
                            tip += Lang.LockTip2;
                            if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, tip, Lang.Warning, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                isOk = false;
                            }
                        }
                    }
                }
                if (isOk)
                {
                    Map[operation].IsSelect = isSelect;
                }

                // Selecting Program on a chip that is not OTP voice also selects Verify, which
                // matches the rule above that keeps Verify selected while Program is.
                if ("Program" == operation)
                {
                    if (isSelect && !IsOtpVoiceIC)
                    {
                        Map["Verify"].IsSelect = true;
                    }
                }
            }


            {
                // On OTP voice chips, ProgramIndex falls back to 0 when none of Blank, Program and
                // Verify is selected after the change. The loop stops at the first selected item,
                // because only whether one exists matters.
                if (IsOtpVoiceIC)
                {
                    int countProgram = 0;
                    for (int i = 0; i < Operations.Length - 2; i++)
                    {
                        if (Map[Operations[i]].IsSelect)
                        {
                            countProgram++;
                            break;
                        }
                    }
                    if (countProgram == 0)
                    {
                        ProgramIndex = 0;
                    }
                }

                UpdateUI();
            }
        }

        /// <summary>
        /// Hides the popup only when all five operations and the counter are selected; in any other
        /// case IsShowPopup keeps its value.
        /// </summary>
        private void UpdateUI()
        {
            int actSels = 0;
            for (int i = 0; i < Operations.Length; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    actSels++;
                }
            }

            int n = Operations.Length;

            bool isAllSel = actSels == n && IsCounterSel;
            if (isAllSel)
            {
                IsShowPopup = false;
            }
        }

        // 判断数据区域是否为空
        private bool IsEmpty(ManagerType.RomDataType dataType)
        {
            // Scans the requested region of the chip's ROM data and returns false at the first
            // non-zero byte. It returns true when every byte is zero, when the region is empty or
            // missing, or when no data comes back.
            bool isEmpty = true;
            Dictionary<ManagerType.RomDataType, byte[]> data = null;
            IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref data);
            if (data != null && data.ContainsKey(dataType))
            {
                foreach (var item in data[dataType])
                {
                    isEmpty = item == 0;
                    if (!isEmpty)
                    {
                        break;
                    }
                }
            }
            return isEmpty;
        }
    }
}

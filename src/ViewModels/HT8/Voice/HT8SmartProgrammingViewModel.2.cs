/*
 * Manages the smart-programming options of an 8-bit voice IC through one SmartSettingInfoModel per
 * operation in Map, plus ProgramIndex, VoiceIndex and IsCheckProgramRomCode. UpdateSmartInfo loads
 * the selections from the MCU info fetched through IC_Manager_Agent. HandleTask applies user
 * toggles along with their dependency rules, and SaveSmartSetting writes the selections back as
 * setting strings. Changes to selections, to the two indexes, to the package or to the device
 * clear Settings.HasSetWriter, and smart-setting changes also set IsSmartSettingChanged. Handlers
 * on the surrounding settings are added on activation and removed on deactivation; Clear detaches
 * the rest and drops self and Settings, after which no member that reads them may run.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using HOPE5000.Langs;
using HOPE5000.Model;
using HOPE5000.Properties;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT8.Voice
{
    public class HT8SmartProgrammingViewModel : HT8SmartProgrammingViewModelBase
    {
        /// <summary>
        /// Set by UpdateSmartInfo when the MCU's programming algorithm index equals
        /// emSomeOtpVoicePrg; HandleTask, QuicklySmartSetting, ResetSmartSetting and
        /// UpdateSmartInfo all branch on it.
        /// </summary>
        public bool IsOtpVoiceIC
        {
            get { return _IsOtpVoiceIC; }
            set
            {
                _IsOtpVoiceIC = value;
                this.NotifyOfPropertyChange(() => IsOtpVoiceIC);
            }
        }

        /// <summary>
        /// Loaded in UpdateSmartInfo as 0 or 1 from the emAll range of the selected operations.
        /// When it is 1 on the OTP voice series, SaveSmartSetting writes a shorter setting plus an
        /// EnableCheckProgramRom entry. Its change notification also reaches OnSmartSettingChanged,
        /// because the instance listens to its own PropertyChanged.
        /// </summary>
        public int ProgramIndex
        {
            get { return _ProgramIndex; }
            set
            {
                _ProgramIndex = value;
                this.NotifyOfPropertyChange(() => ProgramIndex);
            }
        }

        /// <summary>
        /// Holds 0 or 1, read from the Lock entry's emDisable range; with Lock selected, 0 makes
        /// SaveSmartSetting append an acVerify entry to the lock setting.
        /// </summary>
        public int VoiceIndex
        {
            get { return _VoiceIndex; }
            set
            {
                _VoiceIndex = value;
                this.NotifyOfPropertyChange(() => VoiceIndex);
            }
        }

        private bool _IsOtpVoiceIC;
        private int _ProgramIndex;
        private int _VoiceIndex;
        private readonly IWindowManager windowManager;
        /// <summary>
        /// Defaults to true and maps to the EnableCheckProgramRom entry of SmartOtherSetting; as a
        /// plain auto property it raises no change notification.
        /// </summary>
        public bool IsCheckProgramRomCode { get; set; }

        //支援的操作
        private readonly string[] Operations = { "Blank", "Program", "Verify", "Erase", "Lock" };

        /// <summary>
        /// Adds one Map entry per operation and listens to each of them. It also listens to its own
        /// PropertyChanged, so ProgramIndex and VoiceIndex changes take the same path; Clear
        /// removes all of these handlers.
        /// </summary>
        public HT8SmartProgrammingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;
            windowManager = IoC.Get<IWindowManager>();

            // Map keys are the Operations names. Their order matters, because UpdateSmartInfo
            // pairs them by index with the SmartInfo setting strings and its i < 3 test covers
            // only Blank, Program and Verify.
            for (int i = 0; i < Operations.Length; i++)
            {
                var smartSetting = new SmartSettingInfoModel(Operations[i]);
                Map.Add(Operations[i], smartSetting);
                smartSetting.PropertyChanged += OnSmartSettingChanged;
            }
            this.Activated += this.SmartProgrammingView_Activated;
            this.Deactivated += this.SmartProgrammingView_Deactivated;
            this.PropertyChanged += OnSmartSettingChanged;
        }

        ~HT8SmartProgrammingViewModel()
        {
            Console.WriteLine("~Voice.HT8SmartProgrammingViewModel, parent is null= " + (Parent == null));
        }

        /// <summary>
        /// Detaches the constructor's handlers and the one on the sub-base setting, then sets self
        /// and Settings to null.
        /// </summary>
        public override void Clear()
        {
            Activated -= this.SmartProgrammingView_Activated;
            Deactivated -= this.SmartProgrammingView_Deactivated;
            this.PropertyChanged -= OnSmartSettingChanged;

            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
            }

            HT8SubBaseSettingViewModel tmpSubBaseSetting = self.subBaseSetting as HT8SubBaseSettingViewModel;
            if (tmpSubBaseSetting != null)
                tmpSubBaseSetting.PropertyChanged -= OnSettingChanged;

            self = null;
            Settings = null;
        }

        /// <summary>
        /// 载入时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SmartProgrammingView_Activated(object sender, ActivationEventArgs e)
        {
            // Clears HasSetWriter on every entry to the view, then watches package and device
            // changes until deactivation; IsSmartSettingChanged starts each visit as false.
            Settings.HasSetWriter = false;
            HT8SubBaseSettingViewModel tmpSubBaseSetting = self.subBaseSetting as HT8SubBaseSettingViewModel;

            if (tmpSubBaseSetting != null)
                tmpSubBaseSetting.PropertyChanged += OnSettingChanged;

            Settings.PropertyChanged += OnSettingChanged;
            IsSmartSettingChanged = false;
        }

        /// <summary>
        /// 退出时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SmartProgrammingView_Deactivated(object sender, DeactivationEventArgs e)
        {
            // Must mirror the activation handlers; otherwise each visit adds another handler and
            // OnSettingChanged would run once per visit for a single change.
            HT8SubBaseSettingViewModel tmpSubBaseSetting = self.subBaseSetting as HT8SubBaseSettingViewModel;

            if (tmpSubBaseSetting != null)
                tmpSubBaseSetting.PropertyChanged -= OnSettingChanged;

            Settings.PropertyChanged -= OnSettingChanged;
            IsNeedCheckSmartSetting = true;
        }

        /// <summary>
        /// 响应设置变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only package or device changes matter, and they are ignored while
            // MenuViewModel.IsExecutingAction is true, so a running action leaves HasSetWriter as
            // it was.
            if ("PackageSelectIndex" == e.PropertyName ||
                "CurrentDeviceName" == e.PropertyName)
            {
                if (!MenuViewModel.IsExecutingAction)
                {
                    Settings.HasSetWriter = false;
                    Console.WriteLine("OnSettingChanged...");
                }
            }
        }

        /// <summary>
        /// Reached both from the Map entries and from this instance's own PropertyChanged. IsSelect
        /// comes from the entries, ProgramIndex and VoiceIndex come from this class, and any other
        /// property name is ignored.
        /// </summary>
        public void OnSmartSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("IsSelect" == e.PropertyName ||
                "ProgramIndex" == e.PropertyName ||
                "VoiceIndex" == e.PropertyName)
            {
                IsSmartSettingChanged = true;
                Settings.HasSetWriter = false;
                Console.WriteLine("OnSmartSettingChanged...");
            }
        }

        public override void UpdateSmartInfo()
        {
            // The instance's own handler is detached while the indexes load, so the reload itself
            // marks nothing as changed. It is re-attached at the end, even when the MCU info can't
            // be read.
            this.PropertyChanged -= OnSmartSettingChanged;
            object ptr = null;
            // Everything below runs only when GetMcuInfo succeeds and returns an MCU_Info_8Bit;
            // otherwise the selections keep their previous values.
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref ptr) && ptr != null)
            {
                if (ptr is MCU_INFO_8BIT.MCU_Info_8Bit)
                {
                    var mcuInfo = (MCU_INFO_8BIT.MCU_Info_8Bit)ptr;
                    IsOtpVoiceIC = (mcuInfo.OptionalItems.ProgrammingIndex == (int)PrgAlgIndex_8Bit.emSomeOtpVoicePrg);
                    IsCheckProgramRomCode = true;

                    // Same order as Operations, so settings[i] belongs to Map[Operations[i]].
                    string[] settings =
                    {
                        mcuInfo.SmartInfo.BlankSetting ,
                        mcuInfo.SmartInfo.ProgramSetting ,
                        mcuInfo.SmartInfo.VerifySetting ,
                        mcuInfo.SmartInfo.EraseSetting ,
                        mcuInfo.SmartInfo.LockSetting ,
                    };

                    int ProgramCnt = 0;
                    int validCnt = 0;

                    for (int i = 0; i < settings.Length; i++)
                    {
                        // Each entry's handler is detached around init, so loading a stored
                        // setting does not count as a user change.
                        Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                        Map[Operations[i]].init(settings[i], false);
                        Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;

                        if (Map[Operations[i]].IsSelect)
                        {
                            // ProgramCnt counts selections among Blank, Program and Verify only,
                            // while validCnt counts all five.
                            if (i < 3)
                                ProgramCnt++;

                            validCnt++;
                        }
                    }

                    // If Blank or Verify is selected but Program is not, Program's entry is still
                    // filled from the first non-empty of the Blank setting or, on a non-OTP IC,
                    // the Verify setting, and is then left unselected. Example: with Blank "x" and
                    // an empty Program, Program is initialized from "x" with IsSelect false.
                    if (ProgramCnt > 0 && !Map["Program"].IsSelect)
                    {
                        string[] tmpsettings = { mcuInfo.SmartInfo.BlankSetting, IsOtpVoiceIC ? "" : mcuInfo.SmartInfo.VerifySetting };
                        foreach (string setting in tmpsettings)
                        {
                            if (!string.IsNullOrEmpty(setting))
                            {
                                Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                                Map["Program"].init(setting, false);
                                Map["Program"].IsSelect = false;
                                Map["Program"].PropertyChanged += OnSmartSettingChanged;
                                break;
                            }
                        }
                    }

                    {
                        // VoiceIndex is 0 only when Lock has an emDisable range equal to the
                        // literal "-1~-1"; otherwise it is 1, including when Lock has no such
                        // entry.
                        int code = (int)SmartRangeIndex.emDisable;
                        VoiceIndex = ((Map["Lock"].RangeMap.ContainsKey(code) && (Map["Lock"].RangeMap[code] == "-1~-1")) ? 0 : 1);
                        code = (int)SmartRangeIndex.emAll;
                        {
                            // Walks the selected operations in order and stops at the first whose
                            // emAll range equals "-1~-1". ProgramIndex therefore ends as 0 if any
                            // selected operation matches and as 1 if none does. With nothing
                            // selected it keeps its old value.
                            for (int i = 0; i < settings.Length; i++)
                            {
                                if (Map[Operations[i]].IsSelect)
                                {
                                    ProgramIndex = ((Map[Operations[i]].RangeMap.ContainsKey(code) && (Map[Operations[i]].RangeMap[code] == "-1~-1")) ? 0 : 1);
                                    if (ProgramIndex == 0)
                                        break;
                                }
                            }
                            {
                                {
                                    if (IsOtpVoiceIC)
                                    {
                                        // On an OTP voice IC the flag is parsed from a comma list
                                        // with spaces removed, and only an entry ending in "=0"
                                        // turns it off. Example: "A=1, EnableCheckProgramRom=0"
                                        // splits into A=1 and EnableCheckProgramRom=0, so the flag
                                        // becomes false; with no such entry it stays true.
                                        string otherSettings = mcuInfo.SmartInfo.SmartOtherSetting.Replace(" ", "");
                                        if (!string.IsNullOrEmpty(otherSettings))
                                        {
                                            string[] list = mcuInfo.SmartInfo.SmartOtherSetting.Replace(" ", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            int index = Tool.IndexOf(list, str => str.StartsWith("EnableCheckProgramRom"));
                                            if (index >= 0)
                                            {
                                                IsCheckProgramRomCode = list[index].ToLower().EndsWith("=0") ? false : true;
                                            }
                                        }
                                    }
                                    UpdateUI();
                                }
                            }
                        }
                    }
                }
            }
            this.PropertyChanged += OnSmartSettingChanged;
        }

        /// <summary>
        /// 检查智能烧录设置
        /// </summary>
        public override bool CheckSmartSetting(bool isLeaveSmartSettingViewCheck = false)
        {
            // Returns true whatever the argument is.
            return true;
        }

        public override void QuicklySmartSetting()
        {
            // Selects exactly Program, Verify and Lock and wipes every range, so stored ranges are
            // dropped. On an OTP voice IC it also returns to ProgramIndex 0 with the ROM check on.
            var types = new List<String> { "Program", "Verify", "Lock" };

            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].RangeSetting = "";
                Map[Operations[i]].RangeMap.Clear();
                Map[Operations[i]].IsSelect = types.Contains(Operations[i]);
            }

            if (IsOtpVoiceIC)
            {
                ProgramIndex = 0;
                IsCheckProgramRomCode = true;
            }

            UpdateUI();
        }

        public override void ResetSmartSetting()
        {
            // Deselects all five operations and clears their ranges; on an OTP voice IC,
            // ProgramIndex and the ROM check return to 0 and true.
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

            UpdateUI();
        }

        public override string SaveSmartSetting()
        {
            // Returns an empty string on success and also when the MCU info can't be read; only an
            // UpdateMcuInfo failure produces text.
            string err = "";

            object ptr = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref ptr) && ptr != null)
            {
                if (ptr is MCU_INFO_8BIT.MCU_Info_8Bit)
                {
                    var mcuInfo = (MCU_INFO_8BIT.MCU_Info_8Bit)ptr;
                    bool yySeries = mcuInfo.OptionalItems.ProgrammingIndex == (int)PrgAlgIndex_8Bit.emSomeOtpVoicePrg;
                    // The full setting lists three MCUAction codes, each followed by -1,-1.
                    string defaultSetting = string.Format("{0},-1,-1,{1},-1,-1,{2},-1,-1", (int)MCUAction.acBlankCheck, (int)MCUAction.acVerify, (int)MCUAction.acErase);
                    string otherSetting = mcuInfo.SmartInfo.SmartOtherSetting;

                    // On the OTP voice series with ProgramIndex 1, the setting shrinks to the
                    // acVerify entry. SmartOtherSetting is rebuilt from every stored entry except
                    // the old EnableCheckProgramRom, each followed by a comma, and then the
                    // current flag. Example: stored "A=1,EnableCheckProgramRom=0" with the flag on
                    // gives "A=1,EnableCheckProgramRom=1". In every other case the stored string
                    // is written back unchanged.
                    if (yySeries && ProgramIndex == 1)
                    {
                        defaultSetting = string.Format("{0},-1,-1", (int)MCUAction.acVerify);
                        otherSetting = "";
                        // When the stored string has no EnableCheckProgramRom entry, all its
                        // entries are copied before the new entry is written.
                        if (!string.IsNullOrEmpty(mcuInfo.SmartInfo.SmartOtherSetting))
                        {
                            string[] list = mcuInfo.SmartInfo.SmartOtherSetting.Replace(" ", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            int index = Tool.IndexOf(list, str => str.StartsWith("EnableCheckProgramRom"));
                            if (index >= 0)
                            {
                                for (int i = 0; i < list.Count(); i++)
                                {
                                    if (i != index)
                                    {
                                        otherSetting += list[i];
                                        otherSetting += ",";
                                    }
                                }
                            }
                            else
                            {
                                foreach (string item in list)
                                {
                                    otherSetting += item;
                                    otherSetting += ",";
                                }
                            }
                        }
                        otherSetting += string.Format("EnableCheckProgramRom={0}", IsCheckProgramRomCode ? "1" : "0");
                    }

                    mcuInfo.SmartInfo.SmartOtherSetting = otherSetting;
                    // Each selected operation gets the same setting string and each unselected one
                    // an empty string; Erase on the OTP voice series uses only the acVerify entry.
                    mcuInfo.SmartInfo.BlankSetting = Map["Blank"].IsSelect ? defaultSetting : "";
                    mcuInfo.SmartInfo.ProgramSetting = Map["Program"].IsSelect ? defaultSetting : "";
                    mcuInfo.SmartInfo.VerifySetting = Map["Verify"].IsSelect ? defaultSetting : "";
                    mcuInfo.SmartInfo.EraseSetting = Map["Erase"].IsSelect ? (yySeries ? string.Format("{0},-1,-1", (int)MCUAction.acVerify) : defaultSetting) : "";
                    // Lock gets its acBlankCheck entry unless the IC is in the OTP voice series
                    // with ProgramIndex 1.
                    mcuInfo.SmartInfo.LockSetting = (Map["Lock"].IsSelect && (!yySeries || ProgramIndex == 0)) ? string.Format("{0},-1,-1", (int)MCUAction.acBlankCheck) : "";

                    // With Lock selected and VoiceIndex 0, an acVerify entry is added, joined by a
                    // comma to any blank-check entry. Example: a non-OTP IC with Lock selected and
                    // VoiceIndex 0 ends with the acBlankCheck entry, a comma, then the acVerify
                    // entry.
                    string lockVoice = (Map["Lock"].IsSelect && VoiceIndex == 0) ? string.Format("{0},-1,-1", (int)MCUAction.acVerify) : "";
                    if (!string.IsNullOrEmpty(lockVoice))
                    {
                        mcuInfo.SmartInfo.LockSetting = string.IsNullOrEmpty(mcuInfo.SmartInfo.LockSetting)
                            ? lockVoice
                            : mcuInfo.SmartInfo.LockSetting + "," + lockVoice;
                    }

                    ptr = (object)mcuInfo;
                }

                // Runs whenever GetMcuInfo succeeded and writes ptr back into pInfo; a failure is
                // reported with the last error code in five-digit hexadecimal.
                if (!IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref ptr, true))
                {
                    err = "IMD_UpdateCoverData fail,error code:0x" +
                        Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X5");
                }
            }

            return err;
        }

        /// <summary>
        /// Turns the ROM check back on and marks the smart setting as changed; unlike the dialog
        /// path, it leaves HasSetWriter alone.
        /// </summary>
        public void ResetCheckProgramRomCode()
        {
            IsCheckProgramRomCode = true;
            IsSmartSettingChanged = true;
        }

        /// <summary>
        /// Shows the ROM-check dialog modally over the top window, seeded with the current flag.
        /// Only a true result copies the choice back and counts as a change; false or null leave
        /// everything as it was.
        /// </summary>
        public void OpenCheckProgramRomCodeSetting()
        {
            dynamic dy = new ExpandoObject();
            dy.Title = "Setting";
            dy.Owner = WindowEx.GetTopWindow();
            dy.ShowInTaskbar = false;

            var vm = new HT8CheckProgramRomCodeSettingViewModel();
            vm.IsCheckProgramRomCode = IsCheckProgramRomCode;
            if (true == windowManager.ShowDialog(vm, null, dy))
            {
                IsCheckProgramRomCode = vm.IsCheckProgramRomCode;
                Settings.HasSetWriter = false;
                IsSmartSettingChanged = true;
            }
        }

        public void HandleTask(string operation, bool isSelect)
        {
            // Null, empty or unknown operation names are ignored.
            if (string.IsNullOrEmpty(operation) || !Map.ContainsKey(operation))
                return;

            // Unchecking Verify while Program is selected takes effect only on an OTP voice IC; on
            // other ICs the request is dropped and Verify stays selected.
            if ("Verify" == operation && !isSelect && Map["Program"].IsSelect)
            {
                if (IsOtpVoiceIC)
                    Map[operation].IsSelect = isSelect;
            }
            else
            {
                string err = "";
                bool ok = true;
                if ("Lock" == operation)
                {
                    // Selecting Lock collects a warning when neither Program nor Verify is
                    // selected and another when the program ROM is all zero. If any warning
                    // applies, the selection goes through only when the user answers Yes.
                    if (isSelect)
                    {
                        if (!Map["Program"].IsSelect && !Map["Verify"].IsSelect)
                        {
                            err += Lang.LockTip0;
                        }

                        if (IsEmpty(ManagerType.RomDataType.emProgramROM))
                        {
                            err += Lang.LockTip1;
                        }
                        if (err.Length > 0)
                        {
                            err += Lang.LockTip2;
                            if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, err, Lang.Warning, MessageBoxButton.YesNo) !=
                                MessageBoxResult.Yes)
                            {
                                ok = false;
                            }
                        }
                    }
                }

                if (ok)
                    Map[operation].IsSelect = isSelect;

                // On non-OTP ICs, selecting Program also selects Verify, in line with the rule
                // above that keeps Verify on while Program is on.
                if ("Program" == operation)
                {
                    if (isSelect && !IsOtpVoiceIC)
                        Map["Verify"].IsSelect = true;
                }
            }

            // On an OTP voice IC, ProgramIndex falls back to 0 when nothing but Erase, or nothing
            // at all, is selected; the loop stops at the first other selected operation.
            if (IsOtpVoiceIC)
            {
                int cnt = 0;
                for (int i = 0; i < Operations.Length; i++)
                {
                    if ("Erase" != Operations[i] && Map[Operations[i]].IsSelect)
                    {
                        cnt++;
                        break;
                    }
                }
                if (cnt == 0)
                    ProgramIndex = 0;
            }

            UpdateUI();
        }

        /// <summary>
        /// Hides the popup only when all five operations are selected; in every other case
        /// IsShowPopup is left as it was.
        /// </summary>
        private void UpdateUI()
        {
            int validCnt = 0;
            for (int i = 0; i < Operations.Length; i++)
            {
                if (Map[Operations[i]].IsSelect)
                    validCnt++;
            }
            int len = Operations.Length;
            bool check = (validCnt == len);

            if (check)
            {
                IsShowPopup = false;
            }
        }

        // 检测ROM数据是不是 empty
        private bool IsEmpty(ManagerType.RomDataType dataType)
        {
            // Starts as empty, so a missing dictionary, a missing entry or a zero-length array all
            // count as empty. Otherwise the scan stops at the first non-zero byte; for example, 00
            // 00 05 is not empty.
            bool empty = true;

            Dictionary<ManagerType.RomDataType, byte[]> romData = null;
            IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref romData);
            if (romData != null && romData.ContainsKey(dataType))
            {
                foreach (byte b in romData[dataType])
                {
                    empty = (b == 0x00);
                    if (!empty)
                        break;
                }
            }
            return empty;
        }
    }
}

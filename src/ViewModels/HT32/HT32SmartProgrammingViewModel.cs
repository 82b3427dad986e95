/*
 * Keeps the smart-programming steps of a 32-bit file in Map, with one SmartSettingInfoModel32 per
 * name in Operations. It keeps them in step with the file's stored SmartInfo: UpdateSmartInfo
 * reads it through IC_Manager_Agent into Map, USDdata and the counter, and SaveSmartSetting writes
 * them back. While the view is active, step edits and changes to the file's package, file or
 * writer clear Settings.HasSetWriter; step edits also set IsSmartSettingChanged. Notify and
 * ResetSteps detach the handlers so that loading or resetting does not count as an edit.
 * CheckSmartSetting and CheckSmartSetting2 validate the selection, and the Open methods show
 * project dialogs through the window manager. Clear detaches all handlers and sets self and
 * Settings to null.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_32BIT;
using HOPE5000.Langs;
using HOPE5000.Model;
using Syvadex.Util;
using UICoreFramework.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = HandyControl.Controls.MessageBox;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// Smart-programming settings of a plain (non-music) 32-bit file. It works as
    /// HT32MusicSmartProgrammingViewModel does, without the music ROM, and keeps each step's code
    /// range in its SmartSettingInfoModel32 (ProgramIndex 1 = the page ranges of CodeRangeSetting).
    /// It also opens the project dialogs: protected area, user system data, sLib, BDA, advanced
    /// protection and the code range.
    /// </summary>
    public class HT32SmartProgrammingViewModel : HT32SmartProgrammingViewModelBase
    {
        /// <summary>
        /// USDProgramRomIndex value for groups taken from the code ROM; 0 means none.
        /// </summary>
        private const int USDCodeRom = 1;

        private int _USDProgramRomIndex;

        /// <summary>
        /// A change here is raised on this view model's own PropertyChanged, which the constructor
        /// hooks to OnSmartSettingChanged, so it counts as an edit.
        /// </summary>
        public int USDProgramRomIndex
        {
            get { return _USDProgramRomIndex; }
            set
            {
                _USDProgramRomIndex = value;
                NotifyOfPropertyChange(() => USDProgramRomIndex);
            }
        }

        /// <summary>
        /// Same order as the music view model: indexes 0 to 3 are the main tasks, the last one is USD.
        /// </summary>
        readonly string[] Operations = new string[] { "Blank", "Program", "Verify", "Erase", "ProtectionOrBDA", "USD" };
        /// <summary>
        /// Number of USD slots in the file's SpecialSetting array. It is 3 until UpdateSmartInfo
        /// reads the real length, and it bounds how many groups OpenUSDEditView offers.
        /// </summary>
        public int SpecialSettingLength = 3;
        /// <summary>
        /// 0x100 is 256 bytes. UpdateSmartInfo replaces it with the file's MinPageSize; each step's
        /// PageSize starts there and can only be raised above it.
        /// </summary>
        private UInt16 MinPageSize = 0x100;
        /// <summary>
        /// May hold groups of several ROMs; only those with the program ROM index are counted,
        /// edited or saved here.
        /// </summary>
        public BindableCollection<HT32UserDefinedGroupModel> USDdata = new BindableCollection<HT32UserDefinedGroupModel>();

        public HT32SmartProgrammingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;

            // Every name in Operations, including ProtectionOrBDA and USD, gets an entry, and
            // later code indexes Map by these names without checking for them.
            for (int i = 0; i < Operations.Length; i++)
            {
                SmartSettingInfoModel32 info = new SmartSettingInfoModel32(Operations[i]);
                Map.Add(Operations[i], info);
                info.PropertyChanged += OnSmartSettingChanged;
            }

            // The file-setting handlers are attached on activation, not here, so they are present
            // only while the view is shown.
            Activated += SmartProgrammingView_Activated;
            Deactivated += SmartProgrammingView_Deactivated;
            // Hooking its own PropertyChanged makes USDProgramRomIndex and other own properties
            // count as edits, like step changes.
            PropertyChanged += OnSmartSettingChanged;
        }

        public override void Clear()
        {
            // Removes every handler that the constructor and activation attached, so Clear can be
            // called whether or not the view is active.
            Activated -= SmartProgrammingView_Activated;
            Deactivated -= SmartProgrammingView_Deactivated;
            PropertyChanged -= OnSmartSettingChanged;
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
            }
            if (self.subBaseSetting is HT32SubBaseSettingViewModel)
            {
                (self.subBaseSetting as HT32SubBaseSettingViewModel).PropertyChanged -= OnSettingChanged;
            }
            Settings.PropertyChanged -= OnSettingChanged;
            // After this point self and Settings are null, and any later call that reaches them
            // throws.
            self = null;
            Settings = null;
            USDdata.Clear();
        }

        public Task SmartProgrammingView_Activated(object sender, ActivationEventArgs e)
        {
            // Each activation requires the writer to be set again and starts with no pending smart
            // change.
            Settings.HasSetWriter = false;
            if (self.subBaseSetting is HT32SubBaseSettingViewModel)
            {
                (self.subBaseSetting as HT32SubBaseSettingViewModel).PropertyChanged += OnSettingChanged;
            }
            // Attached here and removed in Deactivated, so repeated activation does not attach the
            // handler twice.
            Settings.PropertyChanged += OnSettingChanged;
            IsSmartSettingChanged = false;
            return Task.CompletedTask;
        }

        public Task SmartProgrammingView_Deactivated(object sender, DeactivationEventArgs e)
        {
            if (self.subBaseSetting is HT32SubBaseSettingViewModel)
            {
                (self.subBaseSetting as HT32SubBaseSettingViewModel).PropertyChanged -= OnSettingChanged;
            }
            Settings.PropertyChanged -= OnSettingChanged;
            // Leaving the view asks for the smart setting to be checked before it is used next.
            IsNeedCheckSmartSetting = true;
            return Task.CompletedTask;
        }

        public void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a package, file or writer device change makes the writer setting stale. A
            // change made while MenuViewModel.IsExecutingAction is set is ignored.
            if (e.PropertyName == "PackageSelectIndex" || e.PropertyName == "FileIndex" || e.PropertyName == "CurrentDeviceName")
            {
                if (!MenuViewModel.IsExecutingAction)
                {
                    Settings.HasSetWriter = false;
                }
            }
        }

        public void OnSmartSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Toggling the counter or changing its count also clears HasDownload, but only when
            // Settings.canUseCounter is set.
            bool IsCounterSelChanged = e.PropertyName == "IsCounterSel" || e.PropertyName == "AuthorizationCount";
            if (e.PropertyName == "IsSelect" || e.PropertyName == "ProgramIndex"
                || e.PropertyName == "USDProgramRomIndex" || IsCounterSelChanged)
            {
                IsSmartSettingChanged = true;
                if (IsCounterSelChanged && Settings.canUseCounter)
                    Settings.HasDownload = false;
                Settings.HasSetWriter = false;
            }
        }

        /// <summary>
        /// Detaches (false) or reattaches (true) the change handler, so loading is not an edit.
        /// </summary>
        public void Notify(bool IsAdd)
        {
            // Meant to be called in pairs, false and then true; two calls with true in a row would
            // attach each handler twice.
            if (IsAdd)
                PropertyChanged += OnSmartSettingChanged;
            else
                PropertyChanged -= OnSmartSettingChanged;
            for (int i = 0; i < Operations.Length; i++)
            {
                if (IsAdd)
                    Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
                else
                    Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
            }
        }

        /// <summary>
        /// Loads the file's stored smart info into Map, USDdata and the counter.
        /// </summary>
        public override void UpdateSmartInfo()
        {
            Object obj = null;
            // GetMcuInfo fills obj with the file's info from its block. On failure nothing is
            // loaded and IsNeedCheckSmartSetting keeps its value.
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref obj) && obj != null)
            {
                if (obj is MCU_Info_32Bit)
                {
                    // The handlers are off while Map is filled, so loading neither sets
                    // IsSmartSettingChanged nor clears HasSetWriter; Notify(true) at the end
                    // reattaches them.
                    Notify(false);
                    MCU_Info_32Bit info = (MCU_Info_32Bit)obj;
                    // Only the four main tasks have a stored setting string; ProtectionOrBDA and
                    // USD are rebuilt from LockSetting and SpecialSetting below.
                    string[] Operation = new string[] { "Blank", "Program", "Verify", "Erase" };
                    string[] OperationSetting = new string[]{ info.SmartInfo.BlankSetting,  info.SmartInfo.ProgramSetting
                        ,info.SmartInfo.VerifySetting, info.SmartInfo.EraseSetting};

                    // tmp ends as the index of the last selected step among Blank, Program and
                    // Verify (0..2). Example: Blank and Verify selected and Program not gives tmp
                    // 2, so Program takes Verify's ProgramIndex and range. OpenRangeSelect and
                    // SaveSmartSetting read the range from Program.
                    int tmp = -1;
                    for (int i = 0; i < Operation.Length; i++)
                    {
                        Map[Operation[i]].init(OperationSetting[i]);
                        if (i < 3 && Map[Operation[i]].IsSelect)
                            tmp = i;
                    }

                    // Blank, Program and Verify share one code range, so an unselected Program
                    // takes it from the last selected of the three.
                    if (tmp >= 0 && !Map["Program"].IsSelect)
                    {
                        Map["Program"].ProgramIndex = Map[Operation[tmp]].ProgramIndex;
                        Map["Program"].CodeRangeSetting = Map[Operation[tmp]].CodeRangeSetting;
                    }

                    // Any non-empty lock string selects the protection step; SaveSmartSetting
                    // writes "0,-1,-1" for it.
                    Map["ProtectionOrBDA"].IsSelect = !String.IsNullOrEmpty(info.SmartInfo.LockSetting);

                    SpecialSettingLength = info.SmartInfo.SpecialSetting.Length;
                    MinPageSize = info.OptionalItems.MinPageSize;
                    // Every step first gets the minimum page size, and the loop below can only
                    // raise it.
                    for (int i = 0; i < Operations.Length; i++)
                    {
                        Map[Operations[i]].PageSize = MinPageSize;
                    }
                    // Entries look like "ProgramPageSize=512"; a value above MinPageSize sets that
                    // step's page size.
                    string[] others = info.SmartInfo.SmartOtherSetting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string other in others)
                    {
                        // Example: "Program PageSize = 512" loses its spaces and "PageSize" to
                        // become "Program=512", which splits into "Program" and "512". A name that
                        // is not in Map, a value that is not a number, or a value not above
                        // MinPageSize is skipped.
                        string[] sub = other.Replace(" ", "").Replace("PageSize", "").Split(new char[] { '=' });
                        if (sub.Length == 2 && Map.ContainsKey(sub[0]))
                        {
                            int val = 0;
                            if (int.TryParse(sub[1], out val) && val > MinPageSize)
                            {
                                Map[sub[0]].PageSize = val;
                            }
                        }
                    }

                    // Groups are rebuilt only from slots whose RomIndex is the program ROM;
                    // finding any such slot marks the code ROM as used.
                    USDdata.Clear();
                    USDProgramRomIndex = 0;
                    for (int i = 0; i < SpecialSettingLength; i++)
                    {
                        if (info.SmartInfo.SpecialSetting[i].RomIndex == (byte)ROM_Index.emProgramROM_Index)
                        {
                            USDProgramRomIndex = USDCodeRom;
                            // Each group is created over the code area's size and start address
                            // and then filled from its slot.
                            HT32UserDefinedGroupModel usd = new HT32UserDefinedGroupModel(8, info.DataInfo.ProgramSizeByBytes, info.DataInfo.ProgramStartAddress);
                            usd.init(info.SmartInfo.SpecialSetting[i]);
                            USDdata.Add(usd);
                        }
                    }
                    Map["USD"].IsSelect = USDdata.Count > 0;

                    // A stored count of 0 means no counter; any other count is restored.
                    IsCounterSel = info.SmartInfo.AuthorizationCount != 0;
                    if (IsCounterSel)
                        AuthorizationCount = info.SmartInfo.AuthorizationCount;

                    // Recomputes CanSaveSmartSetting while the handlers are still detached.
                    UpdateUI();

                    Notify(true);
                }
                // This also runs when obj is not 32-bit info: a selected counter always requires a
                // check before the next use.
                IsNeedCheckSmartSetting = IsCounterSel;
            }
        }

        /// <summary>
        /// Selects or clears one step ("Counter" for the counter) with the music view model's rules:
        /// Program turns Verify on, and Verify stays on while Program is selected.
        /// </summary>
        public void HandleTask(string operation, bool isSelect)
        {
            bool IsCounter = operation == "Counter";

            // && binds tighter than ||, so this returns when the name is empty, or when it is
            // neither in Map nor "Counter".
            if (String.IsNullOrEmpty(operation) || !Map.ContainsKey(operation) && !IsCounter)
                return;
            if (IsCounter)
            {
                // Selecting or clearing the counter resets the count to 100.
                IsCounterSel = isSelect;
                AuthorizationCount = 100;
            }
            else
            {
                // Verify cannot be cleared while Program is selected. The request is dropped, and
                // only UpdateUI runs.
                if (operation == "Verify" && !isSelect && Map["Program"].IsSelect)
                {
                    UpdateUI();
                    return;
                }
                // Selecting Program turns Verify on as well.
                if (operation == "Program" && isSelect && !Map["Verify"].IsSelect)
                {
                    Map["Verify"].IsSelect = true;
                }

                Map[operation].IsSelect = isSelect;

                if (!Map[operation].IsSelect)
                {
                    // A cleared step is reset to an empty setting, except Program while Verify or
                    // Blank is still selected, because those two use Program's range.
                    bool canInit = !(operation == "Program" && (Map["Verify"].IsSelect || Map["Blank"].IsSelect));
                    if (canInit)
                    {
                        // Only Program's handler is detached around this reset; when another step
                        // is reset, its init changes still reach OnSmartSettingChanged.
                        Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                        Map[operation].init("");
                        Map["Program"].PropertyChanged += OnSmartSettingChanged;
                    }
                    if (operation == "USD")
                    {
                        // Clearing USD unmarks the code ROM but leaves USDdata as it is, so
                        // CodeUSDCount then gives 0.
                        USDProgramRomIndex = 0;
                    }
                }

                // Once none of the three range-sharing steps is selected, Program's shared range
                // is reset. Example: clearing Verify when Blank and Program were already off.
                if (!Map["Verify"].IsSelect && !Map["Blank"].IsSelect && !Map["Program"].IsSelect)
                {
                    Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                    Map["Program"].init("");
                    Map["Program"].PropertyChanged += OnSmartSettingChanged;
                }
            }

            UpdateUI();
        }

        private void UpdateUI()
        {
            // Any selected step or the counter makes the setting savable. The popup is closed only
            // when all six steps and the counter are selected.
            int count = 0;
            for (int j = 0; j < Operations.Length; j++)
            {
                if (Map[Operations[j]].IsSelect)
                    count++;
            }
            Settings.CanSaveSmartSetting = count > 0 || IsCounterSel;
            if (count >= Operations.Length && IsCounterSel)
            {
                IsShowPopup = false;
            }
        }

        private HT32SubBaseSettingViewModel SubSetting
        {
            // The as-cast gives null when the file's sub setting is of another type.
            get { return self.subBaseSetting as HT32SubBaseSettingViewModel; }
        }

        private static dynamic DialogSettings(string title)
        {
            // An ExpandoObject is also an IDictionary<string, object>, the settings form that
            // Caliburn.Micro's ShowDialog applies to the window. Here it makes the dialog owned by
            // the top window and shown in the taskbar.
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Title = title;
            settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
            settings.ShowInTaskbar = true;
            return settings;
        }

        /// <summary>
        /// After a changed project dialog: CRCs refreshed, download out of date, and from the smart
        /// view the writer setting too.
        /// </summary>
        private void AfterProjectSettingChanged(bool openInSmartView)
        {
            SubSetting.UpdateRangeCRC();
            Settings.HasDownload = false;
            // A project change counts as a smart-setting edit only when it is made from the smart
            // view.
            if (openInSmartView)
            {
                Settings.HasSetWriter = false;
                IsSmartSettingChanged = true;
            }
        }

        public override void OpenProtectedAreaSetting(bool openInSmartView)
        {
            HT32ProtectedAreaSettingViewModel pasvm = new HT32ProtectedAreaSettingViewModel();
            pasvm.init(self.mcuInfoNBit, SubSetting.hexDataViewModel.Code, SubSetting.hexDataViewModel.CodeStartAddress);
            // ShowDialog returns bool?, so comparing it with true treats both false and null as a
            // cancel; the dialog methods below do the same.
            if (true == IoC.Get<IWindowManager>().ShowDialog(pasvm, null, DialogSettings(Lang.ProtectedAreaSetting)))
            {
                AfterProjectSettingChanged(openInSmartView);
            }
        }

        public override void OpenUserSystemDataSetting(bool openInSmartView)
        {
            HT32UserSystemDataViewModel usdvm = new HT32UserSystemDataViewModel();
            usdvm.init(self.mcuInfoNBit);
            if (true == IoC.Get<IWindowManager>().ShowDialog(usdvm, null, DialogSettings("User System Data")))
            {
                AfterProjectSettingChanged(openInSmartView);
            }
        }

        public override void OpensLibSetting()
        {
            HT32sLibSettingViewModel slvm = new HT32sLibSettingViewModel();
            slvm.init(self.mcuInfoNBit);
            if (true == IoC.Get<IWindowManager>().ShowDialog(slvm, null, DialogSettings("sLib")))
            {
                // The sLib dialog is never treated as opened from the smart view, so only the CRCs
                // and the download state are affected.
                AfterProjectSettingChanged(false);
            }
        }

        /// <summary>
        /// BDA seeds of an emOptionFormat3 file (the "ProtectionOrBDA" step of such files).
        /// </summary>
        public void OpenBDASetting()
        {
            HT32BDASettingViewModel bdavm = new HT32BDASettingViewModel();
            bdavm.init(self.mcuInfoNBit);
            if (true == IoC.Get<IWindowManager>().ShowDialog(bdavm, null, DialogSettings("BDA")))
            {
                AfterProjectSettingChanged(true);
            }
        }

        /// <summary>
        /// The file's emOptionFormat2 boot memory protection (false for other formats), shown by the
        /// view's checkBoot.
        /// </summary>
        public bool EnableBootMemoryProtection
        {
            get
            {
                Object obj = null;
                // The self check keeps this property readable after Clear, when it gives false.
                if (self != null && IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref obj) && obj is MCU_Info_32Bit)
                {
                    // The option struct comes back as object, and only a format 2 struct has this
                    // flag.
                    object option = IC_Manager_Agent.HT32_GetOptionFormatStruct((MCU_Info_32Bit)obj);
                    return option is OPTION_FORMAT2 && ((OPTION_FORMAT2)option).EnableBootMemoryProtection;
                }
                return false;
            }
        }

        /// <summary>
        /// The emOptionFormat2 protection flags (the view's checkBoot): advance access and boot
        /// memory protection when the file has advance access, otherwise boot memory protection
        /// alone when it supports boot AP mode. On OK they go into the option struct and the file.
        /// </summary>
        public void OpenAdvancedProtectionSetting()
        {
            Object obj = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref obj) && obj is MCU_Info_32Bit)
            {
                MCU_Info_32Bit info = (MCU_Info_32Bit)obj;
                object option = IC_Manager_Agent.HT32_GetOptionFormatStruct(info);
                // Other option formats have neither flag, so nothing is shown or changed for them.
                if (!(option is OPTION_FORMAT2))
                {
                    return;
                }
                OPTION_FORMAT2 format2 = (OPTION_FORMAT2)option;
                bool isOk = false;
                // With advance access, one dialog sets both flags and offers the boot part only if
                // boot AP mode is supported. Without advance access but with boot AP mode, a
                // dialog sets that flag alone. With neither, no dialog is shown and isOk stays
                // false.
                if (info.OptionalItems.HasAdvanceAccess)
                {
                    HT32AdvancedProtectionSettingsViewModel apvm = new HT32AdvancedProtectionSettingsViewModel();
                    apvm.HasAdvanceAccess = true;
                    apvm.EnableAdvanceAccess = format2.EnableAdvanceAccess;
                    apvm.HasBootMemory = info.OptionalItems.SupportBootAP_MODE;
                    apvm.EnableBootApMode = format2.EnableBootMemoryProtection;
                    isOk = true == IoC.Get<IWindowManager>().ShowDialog(apvm, null, DialogSettings(""));
                    // The dialog values are copied even after a cancel, but format2 reaches the
                    // file only when isOk is true.
                    format2.EnableAdvanceAccess = apvm.EnableAdvanceAccess;
                    format2.EnableBootMemoryProtection = apvm.EnableBootApMode;
                }
                else if (info.OptionalItems.SupportBootAP_MODE)
                {
                    HT32BootMemoryAPModeSettingViewModel bmvm = new HT32BootMemoryAPModeSettingViewModel();
                    bmvm.EnableBootMemoryProtection = format2.EnableBootMemoryProtection;
                    isOk = true == IoC.Get<IWindowManager>().ShowDialog(bmvm, null, DialogSettings(""));
                    format2.EnableBootMemoryProtection = bmvm.EnableBootMemoryProtection;
                }

                if (isOk)
                {
                    // The struct is first put into info, and then info is written to the file's
                    // block; the ref lets UpdateMcuInfo change pInfo.
                    IC_Manager_Agent.HT32_UpdateOptionFormatStruct(info, format2);
                    IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref info, true);
                    AfterProjectSettingChanged(true);
                }
            }
        }

        /// <summary>
        /// Lets the user pick the code pages of one step (ProgramIndex 1). Blank, Program and
        /// Verify share Program's range; Erase has its own.
        /// </summary>
        public void OpenRangeSelect(string operation)
        {
            // Does nothing for an unknown step or when no code is loaded.
            if (String.IsNullOrEmpty(operation) || !Map.ContainsKey(operation) || SubSetting.hexDataViewModel.Code == null)
                return;

            // Example: opening this for Blank or Verify edits Program's range, so all three change
            // together; Erase edits its own.
            string rangeOf = operation == "Erase" ? "Erase" : "Program";
            HT32RangeSelectViewModel rsvm = new HT32RangeSelectViewModel(operation);
            // The dialog starts from the current range string and page size and works with pages
            // no smaller than MinPageSize.
            rsvm.init(SubSetting.hexDataViewModel.Code, Map[rangeOf].CodeRangeSetting, Map[rangeOf].PageSize, MinPageSize, SubSetting.hexDataViewModel.CodeStartAddress);
            if (true == IoC.Get<IWindowManager>().ShowDialog(rsvm, null, DialogSettings(operation)))
            {
                Map[rangeOf].CodeRangeSetting = rsvm.newRageSetting;
                // ProgramIndex 1 switches the step from the whole code area to the chosen pages.
                Map[rangeOf].ProgramIndex = 1;
                IsSmartSettingChanged = true;
                Settings.HasSetWriter = false;
            }
        }

        /// <summary>
        /// Edits the user-defined groups of the code ROM (see the music view model's
        /// OpenUSDEditView): OK keeps the edited groups, Cancel restores copies of the old ones.
        /// </summary>
        public void OpenUSDEditView()
        {
            byte[] romData = SubSetting.hexDataViewModel.Code;
            UInt32 startAddress = SubSetting.hexDataViewModel.CodeStartAddress;
            if (romData == null)
                return;

            int romIndex = (int)ROM_Index.emProgramROM_Index;
            BindableCollection<HT32UserDefinedGroupModel> remove = new BindableCollection<HT32UserDefinedGroupModel>();
            BindableCollection<HT32UserDefinedGroupModel> backup = new BindableCollection<HT32UserDefinedGroupModel>();
            // Code-ROM groups are numbered 1, 2, ... in list order, moved into remove for the
            // dialog to edit, and copied into backup. During the dialog USDdata holds only the
            // groups of other ROMs.
            int orderCount = 1;
            foreach (var usd in USDdata)
            {
                if (usd.ROMIndex == romIndex)
                {
                    usd.Order = orderCount++;
                    remove.Add(usd);
                    backup.Add(new HT32UserDefinedGroupModel(usd));
                }
            }
            USDdata.RemoveRange(remove);

            // The dialog is given the free slot count. Example: with SpecialSettingLength 3 and
            // one group of another ROM, remainder is 2; a negative value becomes 0.
            int remainder = this.SpecialSettingLength - USDdata.Count;
            HT32UserDefinedViewModel vm = new HT32UserDefinedViewModel(remove, USDdata, remainder < 0 ? 0 : remainder);
            vm.Title = "Code";
            vm.DataStartAddress = startAddress;
            vm.RomStartAddress = startAddress;
            vm.MTPData = romData;

            if (true == IoC.Get<IWindowManager>().ShowDialog(vm, null, DialogSettings(Lang.USD)))
            {
                // On OK, remove (the collection the dialog edited) goes back into USDdata. On
                // cancel the copies go back instead, so edits made in the dialog are dropped.
                USDdata.AddRange(remove);
                Settings.HasSetWriter = false;
                IsSmartSettingChanged = true;
            }
            else
            {
                USDdata.AddRange(backup);
            }

            // The code ROM stays marked only if a code-ROM group remains after the dialog.
            USDProgramRomIndex = Tool.IndexOf(USDdata, usd => usd.ROMIndex == romIndex) < 0 ? 0 : USDCodeRom;
        }

        public override void QuicklySmartSetting()
        {
            // The quick setting selects Program and Verify over the whole code area.
            List<string> Select = new List<string>(new string[] { "Program", "Verify" });
            ResetSteps(Select);
        }

        public override void ResetSmartSetting()
        {
            // An empty list clears every step.
            ResetSteps(new List<string>());
        }

        /// <summary>
        /// Selects exactly the given steps, each over the whole code area, and clears the USD groups
        /// and the counter, without raising change events for the steps.
        /// </summary>
        private void ResetSteps(List<string> select)
        {
            for (int i = 0; i < Operations.Length; i++)
            {
                // Each step's handler is off while it is reset, so the reset is not an edit;
                // HasSetWriter is cleared once at the end instead.
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                Map[Operations[i]].IsSelect = select.Contains(Operations[i]);
                // ProgramIndex 0 with an empty range string means the whole code area.
                Map[Operations[i]].ProgramIndex = 0;
                Map[Operations[i]].CodeRangeSetting = "";
                Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
            }
            // The own handler is off too, so resetting USDProgramRomIndex is not an edit.
            PropertyChanged -= OnSmartSettingChanged;
            USDProgramRomIndex = 0;
            PropertyChanged += OnSmartSettingChanged;
            USDdata.Clear();
            if (IsCounterSel)
                IsCounterSel = false;
            UpdateUI();
            Settings.HasSetWriter = false;
        }

        /// <summary>
        /// Writes the steps' range strings (SmartSettingInfoModel32.getRangeSetting over the file's
        /// option, data and boot memory), the lock, the code-ROM USD groups and the counter into
        /// the file. Returns "" on success.
        /// </summary>
        public override string SaveSmartSetting()
        {
            string msg = "";
            Object obj = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref obj) && obj != null)
            {
                if (obj is MCU_Info_32Bit)
                {
                    MCU_Info_32Bit info = (MCU_Info_32Bit)obj;
                    bool hasOption = info.DataInfo.HasOption;
                    bool hasData = info.DataInfo.HasData;
                    bool hasBoot = info.DataInfo.HasBootMemory;

                    // Blank and Verify use Program's code range, which the three share.
                    Func<string, string, string> range = (op, rangeOf) => Map[op].IsSelect
                        ? Map[rangeOf].getRangeSetting(hasOption, hasData, false, hasBoot, true) ?? "" : "";
                    // An unselected step stores "", and a null range string is also stored as "".
                    // Example: Verify selected while Program has ProgramIndex 1 gives
                    // VerifySetting Program's page range.
                    info.SmartInfo.BlankSetting = range("Blank", "Program");
                    info.SmartInfo.ProgramSetting = range("Program", "Program");
                    info.SmartInfo.VerifySetting = range("Verify", "Program");
                    info.SmartInfo.EraseSetting = range("Erase", "Erase");
                    // Protection is stored as the fixed string "0,-1,-1"; UpdateSmartInfo only
                    // tests whether LockSetting is empty.
                    info.SmartInfo.LockSetting = Map["ProtectionOrBDA"].IsSelect ? String.Format("{0},-1,-1", 0) : "";

                    BindableCollection<HT32UserDefinedGroupModel> usd = new BindableCollection<HT32UserDefinedGroupModel>();
                    // Groups are saved only when USD is selected and the code ROM is marked.
                    if (Map["USD"].IsSelect && USDProgramRomIndex == USDCodeRom)
                    {
                        foreach (var group in USDdata)
                        {
                            if (group.ROMIndex == (int)ROM_Index.emProgramROM_Index)
                                usd.Add(group);
                        }
                    }
                    // Slots are filled from the groups in order and every remaining slot is
                    // cleared. Groups beyond the slot count are not written, and slots from a
                    // previous save are not kept.
                    for (int i = 0; i < info.SmartInfo.SpecialSetting.Length; i++)
                    {
                        if (i < usd.Count)
                        {
                            usd[i].updataTo(ref info.SmartInfo.SpecialSetting[i]);
                        }
                        else
                        {
                            info.SmartInfo.SpecialSetting[i].Clear();
                        }
                    }

                    info.SmartInfo.AuthorizationCount = IsCounterSel ? AuthorizationCount : 0;
                    // obj is given the edited info for the write below.
                    obj = info;
                }
                // When obj is not 32-bit info, it is still written back unchanged. A failed write
                // returns the manager's last error as at least five hex digits, such as 0x00012;
                // on success the message stays "".
                if (!IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref obj, true))
                {
                    msg = "IMD_UpdateCoverData fail,error code:0x" + (Singleton<IC_Manager_Agent>.Instance.GetLastError()).ToString("X5");
                }
            }
            return msg;
        }

        private int CodeUSDCount()
        {
            int usdCount = 0;
            foreach (var group in USDdata)
            {
                // Counts code-ROM groups only while the code ROM is marked; with
                // USDProgramRomIndex 0 the result is 0 even if groups remain.
                if (group.ROMIndex == (int)ROM_Index.emProgramROM_Index && USDProgramRomIndex == USDCodeRom)
                    usdCount++;
            }
            return usdCount;
        }

        /// <summary>
        /// 1 when nothing is selected, 2 when USD is the only step and has no code-ROM group, else 0.
        /// </summary>
        public override int CheckSmartSetting2()
        {
            int opCount = 0;
            for (int i = 0; i < Operations.Length; i++)
            {
                if (Map[Operations[i]].IsSelect)
                    opCount++;
            }
            // The counter alone is enough to avoid result 1.
            if (opCount == 0 && !IsCounterSel)
                return 1;
            // Example: USD as the only step with no code-ROM group gives 2. USD with another step
            // gives 0 here, and CheckSmartSetting reports that case.
            if (opCount == 1 && Map["USD"].IsSelect && CodeUSDCount() == 0)
                return 2;
            return 0;
        }

        private bool HasProtectionSettingData()
        {
            Object obj = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref obj) && obj is MCU_Info_32Bit)
            {
                Object option = IC_Manager_Agent.HT32_GetOptionFormatStruct((MCU_Info_32Bit)obj);
                // Only format 0 is checked. Any other format, or info that cannot be read, gives
                // false.
                if (option is OPTION_FORMAT0)
                {
                    OPTION_FORMAT0 option0 = (OPTION_FORMAT0)option;
                    return option0.FlashSecurityProtectionFlag || option0.OptionByteProtectionFlag;
                }
            }
            return false;
        }

        /// <summary>
        /// The music view model's checks; a step set to its code pages (ProgramIndex 1) needs at
        /// least one page (SmartSettingTip0 names the steps without one).
        /// </summary>
        public override bool CheckSmartSetting(bool isLeaveSmartSettingViewCheck = false)
        {
            bool result = true;
            string err = "";
            int opCount = 0;
            int selectMainTask = 0;
            bool hasPartial = false;
            string noRange = "";
            for (int i = 0; i < Operations.Length; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    // Indexes below Operations.Length - 2 are the four main tasks; ProtectionOrBDA
                    // and USD are only counted.
                    if (i < Operations.Length - 2)
                    {
                        selectMainTask++;
                        // Blank and Verify are judged by Program's shared range and Erase by its
                        // own. Example: Verify selected while Program has ProgramIndex 1 and an
                        // empty range adds "Verify" to noRange.
                        SmartSettingInfoModel32 info = Map[Operations[i] == "Erase" ? "Erase" : "Program"];
                        hasPartial |= info.ProgramIndex == 1;
                        if (info.ProgramIndex == 1 && String.IsNullOrEmpty(info.CodeRangeSetting))
                        {
                            noRange += (noRange.Length > 0 ? ", " : "") + Operations[i];
                        }
                    }
                    opCount++;
                }
            }

            if (opCount == 0 && !IsCounterSel)
            {
                // An empty selection passes when the user is leaving the smart view and is an
                // error otherwise.
                if (isLeaveSmartSettingViewCheck)
                    return true;
                err = Lang.SmartSettingTip1;
            }
            else if (opCount > 0)
            {
                if (noRange.Length > 0)
                {
                    // The errors are joined with line breaks so that all of them appear in one
                    // message box.
                    err = Lang.SmartSettingTip0 + "\n" + noRange;
                }
                if (Map["USD"].IsSelect && CodeUSDCount() == 0)
                {
                    if (err.Length > 0)
                        err += "\n";
                    err += Lang.SmartSettingTip2;
                }
                // With option format 0, protection requires the file to have its flash security or
                // option byte protection flag set.
                if (Settings.OptionType == emOptionType.emOptionFormat0.ToString()
                    && Map["ProtectionOrBDA"].IsSelect && !HasProtectionSettingData())
                {
                    if (err.Length > 0)
                        err += "\n";
                    err += Lang.SmartSettingTip8;
                }
            }
            else if (IsCounterSel)
            {
                // For the counter alone: on leaving the view, Tip12 is shown, and its OK returns
                // the user to the smart view; otherwise Tip4 is shown as a plain warning.
                err = isLeaveSmartSettingViewCheck ? Lang.SmartSettingTip12 : Lang.SmartSettingTip4;
            }

            if (err.Length > 0)
            {
                // Every error returns false. Only Tip12 offers OK and Cancel, and its OK sets
                // IsGotoSmartSettingView.
                if (err == Lang.SmartSettingTip12)
                {
                    if (MessageBox.Show(err, Lang.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        IsGotoSmartSettingView = true;
                    }
                }
                else
                {
                    MessageBox.Show(err, Lang.Warning, MessageBoxButton.OK);
                }
                return false;
            }

            if (!this.Settings.canUseCounter && IsCounterSel)
            {
                // For a counter the writer cannot use, OK accepts it and sets
                // HasSmartSettingWarring. On leaving the view, though, OK still fails and returns
                // the user to the smart view; Cancel always fails.
                if (MessageBox.Show(isLeaveSmartSettingViewCheck ? Lang.SmartSettingTip11 : Lang.SmartSettingTip3,
                           Lang.Warning, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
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

            // As in the music view model: with option format 0 a partial range cannot be combined
            // with protection or USD.
            if (result && hasPartial && selectMainTask > 0
                && Settings.OptionType == emOptionType.emOptionFormat0.ToString()
                && (Map["ProtectionOrBDA"].IsSelect || Map["USD"].IsSelect))
            {
                // Reached only while result is still true, so a counter prompt that failed hides
                // this error.
                MessageBox.Show(Application.Current.MainWindow, Lang.SmartSettingTip15, Lang.error, MessageBoxButton.OK);
                result = false;
            }
            return result;
        }
    }
}

/*
 * Backs the smart-programming settings view for a 32-bit MCU with a music ROM. It keeps one
 * SmartSettingInfoModel32 per operation in Map, plus a program range choice, user-defined (USD)
 * data groups and an authorization counter. UpdateSmartInfo loads these from the MCU info read
 * through IC_Manager_Agent, and HandleTask, SelectChangeRange and OpenUSDEditView change them from
 * the UI. SaveSmartSetting writes them back into the info's SmartInfo and stores it with
 * UpdateMcuInfo. OnSmartSettingChanged watches this view model and every Map entry to mark edits
 * and clear Settings.HasSetWriter, while loading and reset code detaches it first; activation
 * subscribes OnSettingChanged to the shared settings and Clear drops every subscription and
 * reference.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_32BIT;
using HOPE5000.Langs;
using HOPE5000.Model;
using Syvadex.Util;
using UICoreFramework.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MessageBox = HandyControl.Controls.MessageBox;

namespace HOPE5000.ViewModels.HT32.Music
{
    /// <summary>
    /// Map, Settings, self and the counter, popup and navigation flags used below are not declared
    /// here and come from the base class.
    /// </summary>
    public class HT32MusicSmartProgrammingViewModel : HT32SmartProgrammingViewModelBase
    {
        private int _ProgramIndex;

        /// <summary>
        /// Program range choice, 0 or 1. init sets 0 when a stored range contains a 0,-1,-1 triple
        /// and 1 otherwise; SaveSmartSetting writes the single-triple form only when it is 1, and
        /// CheckSmartSetting treats values above 0 as that form.
        /// </summary>
        public int ProgramIndex
        {
            get { return _ProgramIndex; }
            set
            {
                _ProgramIndex = value;
                NotifyOfPropertyChange(() => ProgramIndex);
            }
        }

        private int _MusicIndex;

        /// <summary>
        /// Set only in the constructor: 0 when the device reports a music ROM size above zero, 1
        /// otherwise.
        /// </summary>
        public int MusicIndex
        {
            get { return _MusicIndex; }
            set
            {
                _MusicIndex = value;
                NotifyOfPropertyChange(() => MusicIndex);
            }
        }

        private int _USDProgramRomIndex;

        /// <summary>
        /// Holds emMusicCodeRom when the user-defined data targets the code ROM and emNone
        /// otherwise; saving and both checks count program-ROM groups only while it is
        /// emMusicCodeRom.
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
        /// Order matters: these names are the Map keys, and code below selects by position, such as
        /// the first three in UpdateUI, the first four in CheckSmartSetting and the last one in
        /// CheckSmartSetting2.
        /// </summary>
        readonly string[] Operations = new string[] { "Blank", "Program", "Verify", "Erase", "ProtectionOrBDA", "USD" };
        /// <summary>
        /// Slot count for user-defined groups; it starts at 3, is replaced by the device's
        /// SpecialSetting length in UpdateSmartInfo and bounds how many groups the USD editor may
        /// add.
        /// </summary>
        public int SpecialSettingLength = 3;
        /// <summary>
        /// Floor for per-operation page sizes, 0x100 = 256 bytes until UpdateSmartInfo reads the
        /// device's minimum.
        /// </summary>
        private UInt16 MinPageSize = 0x100;
        /// <summary>
        /// User-defined data groups loaded from SpecialSetting and edited through OpenUSDEditView;
        /// only program-ROM groups are ever saved.
        /// </summary>
        public BindableCollection<HT32UserDefinedGroupModel> USDdata = new BindableCollection<HT32UserDefinedGroupModel>();

        public HT32MusicSmartProgrammingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;

            MusicIndex = Settings.MusicROMSize > 0 ? 0 : 1;

            // One settings model per operation, each observed by OnSmartSettingChanged so that
            // changing its selection or range marks the smart settings as edited.
            for (int i = 0; i < Operations.Length; i++)
            {
                SmartSettingInfoModel32 info = new SmartSettingInfoModel32(Operations[i]);
                Map.Add(Operations[i], info);
                info.PropertyChanged += OnSmartSettingChanged;

            }

            Activated += new AsyncEventHandler<ActivationEventArgs>(SmartProgrammingView_Activated);
            Deactivated += new AsyncEventHandler<DeactivationEventArgs>(SmartProgrammingView_Deactivated);

            // The view model also observes itself, so its own ProgramIndex and USDProgramRomIndex
            // changes reach the same handler.
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSmartSettingChanged);
        }

        /// <summary>
        /// Finalizer only logs whether Parent was still set when the object was collected.
        /// </summary>
        ~HT32MusicSmartProgrammingViewModel()
        {
            Console.WriteLine("~HT32MusicSmartProgrammingViewModel, parent is null= {0}", Parent == null);
        }

        /// <summary>
        /// Undoes every subscription made by the constructor and by activation, then drops self,
        /// Settings and the USD groups; every method reading self or Settings depends on them, so
        /// this must be the last call.
        /// </summary>
        public override void Clear()
        {
            Activated -= new AsyncEventHandler<ActivationEventArgs>(SmartProgrammingView_Activated);
            Deactivated -= new AsyncEventHandler<DeactivationEventArgs>(SmartProgrammingView_Deactivated);
            PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnSmartSettingChanged);
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
            }
            if (self.subBaseSetting is HT32SubBaseSettingViewModel)
            {
                HT32SubBaseSettingViewModel subSetting = self.subBaseSetting as HT32SubBaseSettingViewModel;
                subSetting.PropertyChanged -= OnSettingChanged;

            }
            Settings.PropertyChanged -= OnSettingChanged;
            self = null;
            Settings = null;
            USDdata.Clear();
        }

        /// <summary>
        /// Each activation starts with the writer marked as not set and no pending edits, and
        /// listens to the shared settings and the HT32 sub-setting view model for device or file
        /// changes.
        /// </summary>
        public System.Threading.Tasks.Task SmartProgrammingView_Activated(object sender, ActivationEventArgs e)
        {
            Settings.HasSetWriter = false;
            if (self.subBaseSetting is HT32SubBaseSettingViewModel)
            {
                HT32SubBaseSettingViewModel subSetting = self.subBaseSetting as HT32SubBaseSettingViewModel;
                subSetting.PropertyChanged += OnSettingChanged;
            }
            Settings.PropertyChanged += OnSettingChanged;
            IsSmartSettingChanged = false;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Removes the listeners added on activation and raises IsNeedCheckSmartSetting so the
        /// settings get checked again.
        /// </summary>
        public System.Threading.Tasks.Task SmartProgrammingView_Deactivated(object sender, DeactivationEventArgs e)
        {
            if (self.subBaseSetting is HT32SubBaseSettingViewModel)
            {
                HT32SubBaseSettingViewModel subSetting = self.subBaseSetting as HT32SubBaseSettingViewModel;
                subSetting.PropertyChanged -= OnSettingChanged;
            }

            Settings.PropertyChanged -= OnSettingChanged;
            IsNeedCheckSmartSetting = true;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// A package, file or device change invalidates the writer setup, except while a menu
        /// action is running, when HasSetWriter is left as it is.
        /// </summary>
        public void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PackageSelectIndex" || e.PropertyName == "FileIndex" || e.PropertyName == "CurrentDeviceName")
            {
                if (!MenuViewModel.IsExecutingAction)
                {
                    Settings.HasSetWriter = false;
                    Console.WriteLine("OnSettingChanged...");
                }

            }
        }

        /// <summary>
        /// Serves both the Map entries and this view model: a change of selection, range choice,
        /// USD target or counter marks the settings edited and clears HasSetWriter, and counter
        /// changes also clear HasDownload when the device can use a counter. Other property names
        /// are ignored.
        /// </summary>
        public void OnSmartSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            bool IsCounterSelChanged = e.PropertyName == "IsCounterSel" || e.PropertyName == "AuthorizationCount";
            if (e.PropertyName == "IsSelect" || e.PropertyName == "ProgramIndex"
                || e.PropertyName == "USDProgramRomIndex" || IsCounterSelChanged)
            {
                IsSmartSettingChanged = true;
                if (IsCounterSelChanged && Settings.canUseCounter)
                    Settings.HasDownload = false;
                Settings.HasSetWriter = false;
                Console.WriteLine("OnSmartSettingChanged...");
            }
        }

        /// <summary>
        /// Attaches (true) or detaches (false) OnSmartSettingChanged on this view model and on
        /// every Map entry. UpdateSmartInfo pairs a false with a later true so a bulk load is not
        /// reported as edits; a true without a prior false adds the handler a second time, and it
        /// then runs twice per change.
        /// </summary>
        public void Notify(bool IsAdd)
        {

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
        /// Derives ProgramIndex from a stored range string of comma-separated (start, end, size)
        /// triples. Example: "0,-1,-1, 3,-1,-1, 4,-1,-1" loses its spaces, splits into 9 entries
        /// and 3 triples, and the first triple sets 0; "3,-1,-1" leaves 1. Null or empty input also
        /// leaves 1.
        /// </summary>
        public void init(string rangeSetting)
        {
            bool isBlank = !String.IsNullOrEmpty(rangeSetting);

            ProgramIndex = 1;
            if (isBlank)
            {
                string DefaultStartAddr = (0).ToString();

                string defaultSetting = rangeSetting.Replace(" ", "");
                string[] ranges = defaultSetting.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
                // Integer division drops a trailing incomplete triple: 7 entries give 2 triples.
                int rangeCount = ranges.Length / 3;
                for (int i = 0; i < rangeCount; i++)
                {
                    // Start is compared as text against "0", so "00" does not match.
                    if (ranges[(i * 3)] == DefaultStartAddr)
                    {
                        int End = -1;
                        int Size = -1;
                        // End and size must both parse and both equal -1.
                        if (int.TryParse(ranges[(i * 3) + 1], out End) && int.TryParse(ranges[(i * 3) + 2], out Size)
                            && Size == -1 && End == -1)
                        {
                            ProgramIndex = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the smart settings from the MCU info with the change handlers detached, so loading
        /// marks nothing as edited. Nothing happens when the info cannot be read, and operations,
        /// lock, page sizes, USD and counter are touched only when it is an MCU_Info_32Bit.
        /// </summary>
        public override void UpdateSmartInfo()
        {
            Object obj = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref obj) && obj != null
                )
            {
                if (obj is MCU_Info_32Bit)
                {
                    Notify(false);
                    MCU_Info_32Bit info = (MCU_Info_32Bit)obj;
                    /*Operation*/
                    string[] Operation = new string[] { "Blank", "Program", "Verify", "Erase" };
                    string[] OperationSetting = new string[]{ info.SmartInfo.BlankSetting,  info.SmartInfo.ProgramSetting
                        ,info.SmartInfo.VerifySetting, info.SmartInfo.EraseSetting};

                    int tmp = -1;
                    // tmp ends on the last selected of Blank, Program and Verify (index below 3),
                    // so Verify outranks Program and Program outranks Blank; Erase never counts.
                    for (int i = 0; i < Operation.Length; i++)
                    {
                        string op = Operation[i];
                        if (Map.ContainsKey(op))
                        {
                            Map[op].init(OperationSetting[i]);
                            if (i < 3 && Map[op].IsSelect)
                                tmp = i;
                        }
                    }

                    // When Program is not selected but one of the first three is, Program copies
                    // that operation's range choice and code range.
                    if (tmp >= 0 && !Map["Program"].IsSelect)
                    {
                        string op = Operation[tmp];
                        Map["Program"].ProgramIndex = Map[op].ProgramIndex;
                        Map["Program"].CodeRangeSetting = Map[op].CodeRangeSetting;
                    }

                    // The first selected operation, in Blank, Program, Verify, Erase order, sets
                    // this view model's ProgramIndex; with none selected, ProgramIndex keeps its
                    // earlier value.
                    for (int i = 0; i < Operation.Length; i++)
                    {
                        string op = Operation[i];
                        if (Map[op].IsSelect)
                        {
                            init(OperationSetting[i]);
                            break;
                        }
                    }

                    //LockSetting
                    Map["ProtectionOrBDA"].IsSelect = !String.IsNullOrEmpty(info.SmartInfo.LockSetting);

                    //SpecialSetting
                    SpecialSettingLength = info.SmartInfo.SpecialSetting.Length;
                    // The page-size floor comes from the device before the other-setting entries
                    // below are applied.
                    MinPageSize = info.OptionalItems.MinPageSize;
                    //SmartOtherSetting
                    string[] others = info.SmartInfo.SmartOtherSetting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Each entry such as "ProgramPageSize=512" becomes "Program=512" once spaces
                    // and "PageSize" are removed. A known operation gets the floor, raised only by
                    // a larger parsed value: with a 256 floor, 512 is kept and 128 gives 256.
                    // Unknown names or a missing '=' are skipped, and an unparsable number leaves
                    // the floor.
                    foreach (string other in others)
                    {
                        string[] sub = other.Replace(" ", "").Replace("PageSize", "").Split(new char[] { '=' });
                        if (sub.Length == 2 && Map.ContainsKey(sub[0]))
                        {
                            Map[sub[0]].PageSize = MinPageSize;
                            int val = 0;
                            if (int.TryParse(sub[1], out val) && val > MinPageSize)
                            {
                                Map[sub[0]].PageSize = val;
                            }
                        }
                    }

                    USDdata.Clear();

                    // Only SpecialSetting entries for the program ROM become groups, each covering
                    // the whole program ROM from address 0; reaching one also aims
                    // USDProgramRomIndex at the music code ROM, and other ROM indexes are skipped.
                    for (int i = 0; i < SpecialSettingLength; i++)
                    {
                        byte ROMIndex = (byte)info.SmartInfo.SpecialSetting[i].RomIndex;
                        UInt32 ROMLength = 0;
                        UInt32 StartAddress = 0;

                        if (ROMIndex == (byte)ROM_Index.emProgramROM_Index)
                        {
                            ROMLength = info.DataInfo.ProgramSizeByBytes;
                            StartAddress = 0;
                            USDProgramRomIndex = (int)emMusicUSDIndex.emMusicCodeRom;
                        }

                        // No group is made when the program size is 0.
                        if (ROMLength > 0)
                        {
                            HT32UserDefinedGroupModel usd = new HT32UserDefinedGroupModel(8, ROMLength, StartAddress);
                            usd.init(info.SmartInfo.SpecialSetting[i]);
                            USDdata.Add(usd);
                        }
                    }

                    // USD counts as selected only when at least one group was loaded.
                    Map["USD"].IsSelect = USDdata.Count > 0;

                    // A nonzero authorization count turns the counter on and keeps its value; zero
                    // turns it off and leaves AuthorizationCount as it was.
                    bool counter = info.SmartInfo.AuthorizationCount != 0;
                    IsCounterSel = counter;
                    if (IsCounterSel)
                        AuthorizationCount = info.SmartInfo.AuthorizationCount;

                    UpdateUI();

                    Notify(true);
                }
                // IsNeedCheckSmartSetting follows the counter state whenever the info was read,
                // whether or not it is 32-bit.
                IsNeedCheckSmartSetting = IsCounterSel;
            }
        }

        /// <summary>
        /// Applies a checkbox change from the view. "Counter" switches the counter and resets its
        /// count to 100; any other name must be a Map key or the call is ignored. Selecting Program
        /// also selects Verify, and deselecting Verify while Program is selected is refused.
        /// </summary>
        public void HandleTask(string operation, bool isSelect)
        {
            bool IsCounter = operation == "Counter";

            // && binds tighter than ||: null or empty always returns, and an unknown name returns
            // unless it is "Counter".
            if (String.IsNullOrEmpty(operation) || !Map.ContainsKey(operation) && !IsCounter)
                return;
            if (IsCounter)
            {
                IsCounterSel = isSelect;
                AuthorizationCount = 100;
            }
            else
            {
                // Verify stays selected while Program is; the Map is left unchanged and only
                // UpdateUI runs.
                if (operation == "Verify" && !isSelect && Map["Program"].IsSelect)
                {
                    UpdateUI();
                    return;
                }
                if (operation == "Lock")
                {
                    if (isSelect && !Map["Verify"].IsSelect)
                    {
                        Map["Verify"].IsSelect = true;
                    }
                }
                if (operation == "Program")
                {
                    if (isSelect && !Map["Verify"].IsSelect)
                    {
                        Map["Verify"].IsSelect = true;
                    }
                }

                Map[operation].IsSelect = isSelect;

                // A deselected operation has its settings reset with init(""), except Program
                // while Verify or Blank is still selected, which keeps Program's range.
                if (!Map[operation].IsSelect)
                {
                    bool canInit = true;
                    if (operation == "Program")
                    {
                        if (Map["Verify"].IsSelect || Map["Blank"].IsSelect)
                        {
                            canInit = false;
                        }
                    }

                    if (canInit)
                    {
                        // Only Program's handler is detached around the reset, so resetting
                        // Program is not reported as a further edit.
                        Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                        Map[operation].init("");
                        Map["Program"].PropertyChanged += OnSmartSettingChanged;
                    }

                    // Dropping USD also clears the USD target.
                    if (operation == "USD")
                    {
                        USDProgramRomIndex = (int)emMusicUSDIndex.emNone;
                    }
                }

                // With none of Verify, Blank or Program left selected, Program's range is reset
                // too, again without raising an edit.
                if (!Map["Verify"].IsSelect
                   && !Map["Blank"].IsSelect &&
                                !Map["Program"].IsSelect)
                {
                    Map["Program"].PropertyChanged -= OnSmartSettingChanged;
                    Map["Program"].init("");
                    Map["Program"].PropertyChanged += OnSmartSettingChanged;
                }
            }

            UpdateUI();
        }

        /// <summary>
        /// Enables saving whenever any operation or the counter is selected, and hides the popup
        /// only when all six operations and the counter are selected; otherwise IsShowPopup is left
        /// as it is.
        /// </summary>
        private void UpdateUI()
        {
            int selectMainTask = 0;
            int count = 0;
            for (int j = 0; j < Operations.Length; j++)
            {
                if (Map[Operations[j]].IsSelect)
                {
                    count++;
                    if (j < 3)
                        selectMainTask++;
                }
            }

            int total = Operations.Length;
            bool IsEnableSmartSetting = (count > 0 || IsCounterSel);

            bool readyToSave = count >= total && IsCounterSel;

            Settings.CanSaveSmartSetting = IsEnableSmartSetting;
            if (readyToSave)
            {
                IsShowPopup = false;
            }
        }

        /// <summary>
        /// Opens the protected-area dialog over the top window with the current code image.
        /// self.subBaseSetting must be an HT32SubBaseSettingViewModel here, as the as-cast result
        /// is used without a null check.
        /// </summary>
        public override void OpenProtectedAreaSetting(Boolean openInSmartView)
        {
            HT32SubBaseSettingViewModel subSetting = self.subBaseSetting as HT32SubBaseSettingViewModel;
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Title = Lang.ProtectedAreaSetting;
            settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
            settings.ShowInTaskbar = true;
            HT32ProtectedAreaSettingViewModel pasvm = new HT32ProtectedAreaSettingViewModel();
            pasvm.init(self.mcuInfoNBit, subSetting.hexDataViewModel.Code, subSetting.hexDataViewModel.CodeStartAddress);

            // ShowDialog returns bool?; comparing with true treats a null result like Cancel. OK
            // updates the range CRC and clears HasDownload, and from the smart view also marks the
            // settings edited.
            if (true == IoC.Get<IWindowManager>().ShowDialog(pasvm, null, settings))
            {
                /*Protected Update Range */
                subSetting.UpdateRangeCRC();
                Settings.HasDownload = false;
                if (openInSmartView)
                {
                    Settings.HasSetWriter = false;
                    IsSmartSettingChanged = true;
                }
            }
        }

        /// <summary>
        /// Handles a range change on the Code ROM only. For USD it opens the USD editor when the
        /// target is the music code ROM and otherwise drops every program-ROM group; for any other
        /// operation it clears the stored code range.
        /// </summary>
        public void SelectChangeRange(string romName, string operation)
        {
            if (String.IsNullOrEmpty(romName) ||
                String.IsNullOrEmpty(operation) ||
                        !Map.ContainsKey(operation)
                   || "Code" != romName)
                return;

            bool isCode = "Code" == romName;
            if (null != operation && operation == "USD")
            {
                if (isCode && USDProgramRomIndex == (int)emMusicUSDIndex.emMusicCodeRom)
                {
                    OpenUSDEditView(romName);
                    return;
                }
                /*user defined*/
                if (USDdata.Count > 0)
                {
                    ROM_Index index = ROM_Index.emProgramROM_Index;
                    BindableCollection<HT32UserDefinedGroupModel> remove = new BindableCollection<HT32UserDefinedGroupModel>();
                    foreach (var usd in USDdata)
                    {
                        if (usd.ROMIndex == (int)index)
                        {
                            remove.Add(usd);
                        }
                    }

                    // Groups of other ROMs stay in USDdata.
                    USDdata.RemoveRange(remove);
                }
            }
            else if (isCode)
            {
                if (!String.IsNullOrEmpty(Map[operation].CodeRangeSetting))
                    Map[operation].CodeRangeSetting = "";
            }
        }

        /// <summary>
        /// Lets the user edit the program-ROM USD groups over the current code image. Those groups
        /// are numbered, taken out of USDdata and backed up; the editor gets them, the remaining
        /// groups and the count of free slots. OK puts the edited list back and marks the settings
        /// edited, and Cancel restores the backup.
        /// </summary>
        public void OpenUSDEditView(string romName)
        {
            if (String.IsNullOrEmpty(romName) ||
                "Code" != romName)
                return;

            HT32SubBaseSettingViewModel subSetting = self.subBaseSetting as HT32SubBaseSettingViewModel;
            byte[] romData = null;
            UInt32 startAddress = 0;

            if ("Code" == romName)
            {
                romData = subSetting.hexDataViewModel.Code;
                startAddress = subSetting.hexDataViewModel.CodeStartAddress;
            }

            // With no code image loaded, no editor is opened.
            if (romData != null)
            {
                int romIndex = (int)ROM_Index.emProgramROM_Index;
                BindableCollection<HT32UserDefinedGroupModel> remove = new BindableCollection<HT32UserDefinedGroupModel>();
                BindableCollection<HT32UserDefinedGroupModel> backup = new BindableCollection<HT32UserDefinedGroupModel>();

                int orderCount = 1;
                foreach (var usd in USDdata)
                {
                    if (usd.ROMIndex == romIndex)
                    {
                        // Order numbers follow USDdata order: the first program-ROM group gets 1,
                        // the next 2.
                        usd.Order = orderCount++;
                        remove.Add(usd);
                        backup.Add(new HT32UserDefinedGroupModel(usd));
                    }
                }
                //Remove usd data
                USDdata.RemoveRange(remove);

                // Free slots are SpecialSettingLength minus the groups left in USDdata, not below
                // 0: 3 slots with 0 other groups give 3, while 2 slots with 3 others give 0.
                int remainder = this.SpecialSettingLength - USDdata.Count;
                HT32UserDefinedViewModel vm = new HT32UserDefinedViewModel(remove, USDdata,
                                  remainder < 0 ? 0 : remainder);

                vm.Title = romName;
                vm.DataStartAddress = startAddress;
                vm.RomStartAddress = startAddress;
                vm.MTPData = romData;

                dynamic settings = new System.Dynamic.ExpandoObject();
                settings.Title = Lang.USD;
                settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
                settings.ShowInTaskbar = true;
                if (true == IoC.Get<IWindowManager>().ShowDialog(vm, null, settings))
                {
                    // Whatever the editor left in the list handed to it is put back into USDdata.
                    if (remove.Count > 0)
                    {
                        USDdata.AddRange(remove);
                    }
                    Settings.HasSetWriter = false;
                    IsSmartSettingChanged = true;
                }
                else
                {
                    // Cancel restores the copies taken before the dialog, not the objects the
                    // editor was given.
                    USDdata.AddRange(backup);
                }

                // If no program-ROM group remains, a nonzero USD target is set back to emNone.
                int ans = Tool.IndexOf(USDdata, usd => usd.ROMIndex == romIndex);
                if (ans < 0 && USDProgramRomIndex != 0)
                {
                    USDProgramRomIndex = (int)emMusicUSDIndex.emNone;
                }
            }
        }

        /// <summary>
        /// Applies the quick preset: only Program and Verify selected, every range reset, no USD
        /// groups and no counter. Handlers are detached while Map entries and this view model's own
        /// properties change, so the preset is not counted as an edit, but HasSetWriter is still
        /// cleared at the end.
        /// </summary>
        public override void QuicklySmartSetting()
        {
            List<string> Select = new List<string>(new string[] { "Program", "Verify" });

            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                Map[Operations[i]].IsSelect = Select.Contains(Operations[i]);
                Map[Operations[i]].ProgramIndex = 0;
                Map[Operations[i]].CodeRangeSetting = "";
                Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
            }
            PropertyChanged -= OnSmartSettingChanged;
            USDProgramRomIndex = (int)emMusicUSDIndex.emNone;
            ProgramIndex = 0;
            PropertyChanged += OnSmartSettingChanged;
            USDdata.Clear();
            if (IsCounterSel)
                IsCounterSel = false;
            UpdateUI();
            Settings.HasSetWriter = false;
        }

        /// <summary>
        /// Same as QuicklySmartSetting, except that every operation ends up deselected.
        /// </summary>
        public override void ResetSmartSetting()
        {
            for (int i = 0; i < Operations.Length; i++)
            {
                Map[Operations[i]].PropertyChanged -= OnSmartSettingChanged;
                Map[Operations[i]].IsSelect = false;
                Map[Operations[i]].ProgramIndex = 0;
                Map[Operations[i]].CodeRangeSetting = "";
                Map[Operations[i]].PropertyChanged += OnSmartSettingChanged;
            }
            PropertyChanged -= OnSmartSettingChanged;
            USDProgramRomIndex = (int)emMusicUSDIndex.emNone;
            ProgramIndex = 0;
            PropertyChanged += OnSmartSettingChanged;
            USDdata.Clear();
            if (IsCounterSel)
                IsCounterSel = false;
            UpdateUI();
            Settings.HasSetWriter = false;
        }

        /// <summary>
        /// Writes the current choices into the device's SmartInfo and stores it with UpdateMcuInfo.
        /// Returns an empty string on success or when the MCU info cannot be read, otherwise a
        /// message with the last error code in five hex digits.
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

                    // Every selected operation gets the same range string: triples starting at 0,
                    // 3 and 4, or with ProgramIndex 1 only the triple starting at 3. init reads
                    // the first form back as ProgramIndex 0 and the second as 1, so the choice
                    // survives a reload.
                    string op = String.Format("{0},-1,-1, {1},-1,-1, {2},-1,-1", 0, 3, 4);

                    if (ProgramIndex == 1)
                    {
                        op = String.Format("{0},-1,-1", 3);
                    }

                    info.SmartInfo.BlankSetting = Map["Blank"].IsSelect ? op : "";
                    info.SmartInfo.ProgramSetting = Map["Program"].IsSelect ? op : "";
                    info.SmartInfo.VerifySetting = Map["Verify"].IsSelect ? op : "";
                    info.SmartInfo.EraseSetting = Map["Erase"].IsSelect ? op : "";
                    info.SmartInfo.LockSetting = Map["ProtectionOrBDA"].IsSelect ? String.Format("{0},-1,-1", 0) : "";

                    BindableCollection<HT32UserDefinedGroupModel> usd = new BindableCollection<HT32UserDefinedGroupModel>();

                    // Only program-ROM groups are saved, and only while USD is selected and aimed
                    // at the music code ROM.
                    if (Map["USD"].IsSelect && USDdata.Count > 0)
                    {
                        for (int i = 0; i < USDdata.Count; i++)
                        {
                            HT32UserDefinedGroupModel select = null;
                            if (USDdata[i].ROMIndex == (int)ROM_Index.emProgramROM_Index
                                && USDProgramRomIndex == (int)emMusicUSDIndex.emMusicCodeRom)
                            {
                                select = USDdata[i];
                            }
                            if (select != null)
                            {
                                usd.Add(select);
                            }
                        }
                    }

                    // Groups fill SpecialSetting slots in order and the rest are cleared: with 3
                    // slots and 1 group, slot 0 is written and slots 1 and 2 cleared. Groups
                    // beyond the slot count are not written.
                    for (int i = 0; i < info.SmartInfo.SpecialSetting.Length; i++)
                    {
                        if (usd.Count > 0 && i < usd.Count)
                        {
                            usd[i].updataTo(ref info.SmartInfo.SpecialSetting[i]);
                        }
                        else
                        {
                            info.SmartInfo.SpecialSetting[i].Clear();
                        }
                    }

                    // A deselected counter is stored as 0, which UpdateSmartInfo reads back as
                    // counter off.
                    info.SmartInfo.AuthorizationCount = IsCounterSel ? AuthorizationCount : 0;
                    obj = info;
                }
                // UpdateMcuInfo runs whenever the info was read, even when it was not 32-bit and
                // nothing above changed it.
                if (!IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref obj, true))
                {
                    msg = "IMD_UpdateCoverData fail,error code:0x" + (Singleton<IC_Manager_Agent>.Instance.GetLastError()).ToString("X5");
                }
            }
            return msg;
        }

        /// <summary>
        /// Check without dialogs, returning a status: 1 when no operation and no counter is
        /// selected, 2 when USD is the only selected operation and no program-ROM group is aimed at
        /// the music code ROM, 0 otherwise.
        /// </summary>
        public override int CheckSmartSetting2()
        {
            int status = 0;
            int Count = Operations.Length;
            int opCount = 0;
            int selectMainTask = 0;
            for (int i = 0; i < Count; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    if (i < Count - 1)
                    {
                        if (i > 0 && i < 3)
                            selectMainTask++;
                    }
                    else
                    {
                        selectMainTask++;
                    }
                    opCount++;
                }
            }

            bool readyToUpdate = opCount == 0 && !IsCounterSel;

            if (readyToUpdate)
            {
                status = 1;
            }

            if (!readyToUpdate && opCount > 0 && Map["USD"].IsSelect && opCount == 1)
            {
                int usdCount = 0;
                for (int j = 0; j < USDdata.Count; j++)
                {
                    if (USDdata[j].ROMIndex == (int)ROM_Index.emProgramROM_Index
                        && USDProgramRomIndex == (int)emMusicUSDIndex.emMusicCodeRom)
                        usdCount++;
                }
                if (usdCount == 0)
                {
                    status = 2;
                }
            }
            return status;
        }

        /// <summary>
        /// True when the format-0 option data has flash security protection or option byte
        /// protection turned on.
        /// </summary>
        private bool HasProtectionSettingData()
        {
            OPTION_FORMAT0 option0 = this.GetOptionFormat0();
            return option0.FlashSecurityProtectionFlag || option0.OptionByteProtectionFlag;
        }

        /// <summary>
        /// Reads the format-0 option structure from the MCU info and returns a newly constructed
        /// OPTION_FORMAT0 when the info cannot be read or is in another format.
        /// </summary>
        private OPTION_FORMAT0 GetOptionFormat0()
        {
            OPTION_FORMAT0 option0 = new OPTION_FORMAT0();
            Object id_info = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref id_info)
                && id_info != null && id_info is MCU_Info_32Bit)
            {
                MCU_Info_32Bit mcu = (MCU_Info_32Bit)id_info;
                Object settingObj = IC_Manager_Agent.HT32_GetOptionFormatStruct(mcu);
                if (settingObj != null && settingObj is OPTION_FORMAT0)
                {
                    option0 = (OPTION_FORMAT0)settingObj;
                }
            }
            return option0;
        }

        /// <summary>
        /// Checks the selection, shows at most one error box and returns false to block the action.
        /// With isLeaveSmartSettingViewCheck set it runs as the check on leaving the smart view: an
        /// empty selection passes and some messages change. IsGotoSmartSettingView is set when the
        /// user agrees to go back to the smart settings.
        /// </summary>
        public override bool CheckSmartSetting(Boolean isLeaveSmartSettingViewCheck = false)
        {
            bool result = true;
            string err = "";

            /*CheckSetting*/
            int Count = Operations.Length;
            int opCount = 0;
            int selectMainTask = 0;
            for (int i = 0; i < Count; i++)
            {
                if (Map[Operations[i]].IsSelect)
                {
                    // Main tasks here are the first four operations (Count - 2 = 4): Blank,
                    // Program, Verify and Erase.
                    if (i < Count - 2)
                    {
                        selectMainTask++;
                    }
                    opCount++;
                }
            }

            // True when no operation is selected and the counter is off.
            Boolean readyToUpdate = opCount == 0 && !IsCounterSel;

            if (readyToUpdate)
            {
                if (isLeaveSmartSettingViewCheck)
                    return true;
                else
                    err = Lang.SmartSettingTip1;
            }
            else if (opCount > 0)
            {
                if (err.Length > 0)
                {
                    var tip = isLeaveSmartSettingViewCheck ? (Lang.SmartSettingTip0.Substring(0, Lang.SmartSettingTip0.IndexOf(',')) + ":\n")
                                : Lang.SmartSettingTip0 + "\n";
                    err = tip + err;
                }

                /*检查uds是否存在有效数据*/
                if (Map["USD"].IsSelect && USDProgramRomIndex == (int)emMusicUSDIndex.emMusicCodeRom)
                {
                    int usdCount = 0;
                    for (int j = 0; j < USDdata.Count; j++)
                    {
                        if (USDdata[j].ROMIndex == (int)ROM_Index.emProgramROM_Index
                            && USDProgramRomIndex == (int)emMusicUSDIndex.emMusicCodeRom)
                            usdCount++;
                    }
                    // USD aimed at the music code ROM without any program-ROM group adds
                    // SmartSettingTip2; each further message goes on a new line.
                    if (usdCount == 0)
                    {
                        if (err.Length > 0)
                            err += "\n";
                        err += Lang.SmartSettingTip2;
                    }
                }

                /*保护码相关没有数据需提示*/
                if (this.Settings.OptionType == MCU_INFO_32BIT.emOptionType.emOptionFormat0.ToString())
                {
                    // Protection only needs data when the device uses format-0 options; selecting
                    // it with neither protection flag set adds SmartSettingTip8.
                    if (Map["ProtectionOrBDA"].IsSelect && !this.HasProtectionSettingData())
                    {
                        if (err.Length > 0)
                            err += "\n";
                        err += Lang.SmartSettingTip8;
                    }
                }
            }
            else if (IsCounterSel)
            {
                // Only the counter is selected: an error, or on leaving the view the Tip12 prompt
                // that offers a return to the smart settings.
                err = Lang.SmartSettingTip4;
                if (isLeaveSmartSettingViewCheck)
                {
                    err = Lang.SmartSettingTip12;
                }
            }

            // Any message fails the check; Tip12 alone is shown with OK/Cancel, and OK asks to go
            // back to the smart view.
            if (err.Length > 0)
            {
                if (err == Lang.SmartSettingTip12)
                {
                    if (MessageBox.Show(err,
                            Lang.Warning, System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                    {
                        IsGotoSmartSettingView = true;
                    }
                }
                else
                {
                    MessageBox.Show(err,
                        Lang.Warning, System.Windows.MessageBoxButton.OK);
                }
                return false;
            }
            else if (result)
            {
                // A counter the device cannot use needs confirmation: Cancel fails the check,
                // while OK records the warning and, when leaving the view, still fails and asks to
                // go back to the smart view.
                if (!this.Settings.canUseCounter && IsCounterSel)
                {
                    if (MessageBox.Show(isLeaveSmartSettingViewCheck ? Lang.SmartSettingTip11 : Lang.SmartSettingTip3,
                               Lang.Warning, System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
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

                // ProgramIndex 1 (the single-triple range) with any of Blank, Program, Verify or
                // Erase, format-0 options and protection or USD also selected is refused with
                // SmartSettingTip15.
                if (result && ProgramIndex > 0 && selectMainTask > 0
                    && Settings.OptionType == MCU_INFO_32BIT.emOptionType.emOptionFormat0.ToString())/*cksum多总线不支持，弹出提示*/
                {
                    if (Map["ProtectionOrBDA"].IsSelect || Map["USD"].IsSelect)
                    {
                        OPTION_FORMAT0 option0 = GetOptionFormat0();
                        MessageBox.Show(Application.Current.MainWindow, Lang.SmartSettingTip15,/*SmartSetting Tips*/
                            Lang.error, System.Windows.MessageBoxButton.OK);
                        result = false;
                    }
                }
            }
            return result;
        }
    }
}

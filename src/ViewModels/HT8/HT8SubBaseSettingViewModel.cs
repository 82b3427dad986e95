/*
 * Backs the 8-bit device settings screen: it keeps the selected writer, package, trim voltage,
 * file position and checksum range as bindable properties, and writes each user change back into
 * the MCU information and writer parameter structures through IC_Manager_Agent. Two child view
 * models, one for hex data and one for smart programming, are built from the same
 * CheckFileInfoModel and shown as tabs. User edits travel through PropertyChanged handlers
 * (OnDeviceChanged, OnParamFieldValueChanged, OnDIPCovertChanged, OnRangeChanged). These handlers
 * are detached while the code itself rewrites properties, so loading values into the UI does not
 * write them straight back. ExecuteAction runs writer operations on a pool thread and then
 * refreshes writers, checksums and packages from the result.
 */
using HandyControl.Controls;
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_8BIT;
using HOPE5000.Langs;
using HOPE5000.Message;
using HOPE5000.Model;
using HOPE5000.ViewModels.HT8.Voice;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT8
{
    /// <summary>
    /// Conductor whose active item is either the hex data or the smart programming child; it also
    /// receives MyActionMessage from the event aggregator it subscribes to in the constructor.
    /// </summary>
    public class HT8SubBaseSettingViewModel : ConductorViewModelBase, IHandle<MyActionMessage>
    {
        private SettingModel _Settings;
        private BindableCollection<PackageModel> _PackageCol;
        public SettingModel Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }

        /// <summary>
        /// -1 means no package is selected. The setter notifies only on a real change, so assigning
        /// the current index again never reaches OnParamFieldValueChanged.
        /// </summary>
        private int _PackageSelectIndex = -1;
        public int PackageSelectIndex
        {
            get { return _PackageSelectIndex; }
            set
            {
                if (_PackageSelectIndex != value)
                {
                    _PackageSelectIndex = value;
                    NotifyOfPropertyChange(() => PackageSelectIndex);
                }
            }
        }
        public BindableCollection<PackageModel> PackageCol
        {
            get => _PackageCol;
            set
            {
                _PackageCol = value;
                NotifyOfPropertyChange(() => PackageCol);
            }
        }

        private bool _HasData;
        public bool HasData
        {
            get { return _HasData; }
            set
            {
                _HasData = value;
                NotifyOfPropertyChange(() => HasData);
            }
        }

        private bool _HasBootloader;

        public bool HasBootloader
        {
            get => _HasBootloader;
            set
            {
                _HasBootloader = value;
                NotifyOfPropertyChange(() => HasBootloader);
            }
        }

        private bool _RangeIncludeBootloader;
        public bool RangeIncludeBootloader
        {
            get => _RangeIncludeBootloader;
            set
            {
                _RangeIncludeBootloader = value;
                NotifyOfPropertyChange(() => RangeIncludeBootloader);
            }

        }

        /// <summary>
        /// Unlike most index setters here, this one notifies on every assignment, so
        /// UpdateWriterInfo re-runs OnDeviceChanged even when the selected index stays the same
        /// after the list is rebuilt.
        /// </summary>
        private int _WriterSelectIndex = -1;
        public int WriterSelectIndex
        {
            get
            {
                return _WriterSelectIndex;
            }
            set
            {
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
            }
        }

        /// <summary>
        /// Sent to the writer parameter field FilePos as a byte by OnParamFieldValueChanged; it
        /// notifies only when the value differs, so the reset to 0 in UpdateMCUInfo is silent when
        /// it is already 0.
        /// </summary>
        private int _FileIndex = 0;
        public int FileIndex
        {
            get
            {
                return _FileIndex;
            }
            set
            {
                if (_FileIndex != value)
                {
                    _FileIndex = value;
                    NotifyOfPropertyChange(() => FileIndex);
                }
            }
        }
        private BindableCollection<WriterInfoModel> _WriterList;
        public BindableCollection<WriterInfoModel> WriterList
        {
            get => _WriterList;
            set
            {
                _WriterList = value;
                NotifyOfPropertyChange(() => WriterList);
            }
        }
        private bool _Select3VProgramFlag;
        public bool Select3VProgramFlag
        {
            get
            {
                return _Select3VProgramFlag;
            }
            set
            {
                _Select3VProgramFlag = value;
                NotifyOfPropertyChange(() => Select3VProgramFlag);
            }
        }

        private bool _SupportWriterTrim;
        public bool SupportWriterTrim
        {
            get
            {
                return _SupportWriterTrim;
            }
            set
            {
                _SupportWriterTrim = value;
                NotifyOfPropertyChange(() => SupportWriterTrim);
            }
        }

        private BindableCollection<string> _WriterTrimList;
        public BindableCollection<string> WriterTrimList
        {
            get
            {
                return _WriterTrimList;
            }
            set
            {
                _WriterTrimList = value;
                NotifyOfPropertyChange(() => WriterTrimList);
            }
        }
        /// <summary>
        /// Index into WriterTrimList, -1 when nothing matches; OnParamFieldValueChanged turns the
        /// selected string into the TrimRC_VDD value with TrimVolStrTovalue.
        /// </summary>
        private int _WriterTrimIndex = -1;
        public int WriterTrimIndex
        {
            get
            {
                return _WriterTrimIndex;
            }
            set
            {
                _WriterTrimIndex = value;
                NotifyOfPropertyChange(() => WriterTrimIndex);
            }
        }

        private bool _SupportDIPCovert;
        public bool SupportDIPCovert
        {
            get
            {
                return _SupportDIPCovert;
            }
            set
            {
                _SupportDIPCovert = value;
                NotifyOfPropertyChange(() => SupportDIPCovert);
            }
        }

        /// <summary>
        /// Holds 0 or 1 for the UI; OnDIPCovertChanged stores it into the boolean DIP_Covert field
        /// as DIPCovert == 1, and UpdataDIPCovertToUI maps it back.
        /// </summary>
        private int _DIPCovert;
        public int DIPCovert
        {
            get
            {
                return _DIPCovert;
            }
            set
            {
                _DIPCovert = value;
                NotifyOfPropertyChange(() => DIPCovert);
            }
        }

        /// <summary>
        /// Read fresh from the main view on each access, so CheckFW sees the menu that is active at
        /// call time.
        /// </summary>
        private MenuViewModel menuViewModel
        {
            get { return MainViewModel.mainView.ActiveMenu; }
        }

        private CheckFileInfoModel self;
        /// <summary>
        /// The file type chooses the child view models: PND files get the HT8 variants and every
        /// other type gets the generic ones. OnDeviceChanged and OnParamFieldValueChanged are not
        /// attached here; UpdateWriterInfo first attaches OnDeviceChanged, and OnDeviceChanged or
        /// ModifyOptionToUpdatePackagesAndTrim attach the field handler.
        /// </summary>
        public HT8SubBaseSettingViewModel(CheckFileInfoModel self)
        {
            this.self = self;

            Settings = self.Settings;
            if (this.Settings.FileType == ManagerType.emFileType.emPND_FileType)
            {
                hexDataViewModel = new HT8HexDataViewModel(self);
                smartProgrammingViewModel = new HT8SmartProgrammingViewModel(self);
            }
            else
            {
                hexDataViewModel = new HexDataViewModel(self);
                smartProgrammingViewModel = new SmartProgrammingViewModel(self);
            }
            IoC.Get<IEventAggregator>().Subscribe(this);
            Settings.PropertyChanged += OnSettingChanged;
            // CurrentDeviceName is set in OnDeviceChanged, so choosing another writer marks the
            // loaded data as not downloaded to it.
            this.PropertyChanged += OnCurrentDeviceChanged;
        }

        ~HT8SubBaseSettingViewModel()
        {
            Console.WriteLine("~HT8SubBaseSettingViewModel, parent is null= {0}", Parent == null);
        }

        /// <summary>
        /// Keeps the hex view colour in step with the download state: blue after a download, red
        /// once anything invalidates it.
        /// </summary>
        public void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasDownload")
            {
                UpdateHexDataColor(Settings.HasDownload);
            }
        }

        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentDeviceName")
            {
                Settings.HasDownload = false;
                Console.WriteLine("OnCurrentDeviceChanged...");
            }
        }

        /// <summary>
        /// Removes every handler this class attaches, including ones that may never have been added
        /// (removing an absent handler does nothing), then tears down both children and drops all
        /// references. After this call self, Settings and both child models are null, so it must be
        /// the last call made on the instance.
        /// </summary>
        public override void Clear()
        {
            this.PropertyChanged -= OnDeviceChanged;
            this.PropertyChanged -= OnParamFieldValueChanged;
            this.PropertyChanged -= OnCurrentDeviceChanged;
            Settings.PropertyChanged -= OnSettingChanged;
            Settings.PropertyChanged -= OnParamFieldValueChanged;

            this.hexDataViewModel.Clear();
            this.hexDataViewModel.Parent = null;
            this.hexDataViewModel = null;
            this.smartProgrammingViewModel.Clear();
            this.smartProgrammingViewModel.Parent = null;
            this.smartProgrammingViewModel = null;

            // The deactivation task is not awaited; ActiveItem and Items are reset straight after.
            this.DeactivateItemAsync(this.ActiveItem, true);
            this.ActiveItem = null;
            if (this.Items != null && this.Items.Count > 0)
            {
                this.Items.Clear();
            }
            self = null;
            this.Settings = null;
            this.WriterList = null;
            this.PackageCol = null;
        }

        public override void Unsubscribe()
        {
            IoC.Get<IEventAggregator>().Unsubscribe(this);
        }
        /// <summary>
        /// Returns null when there is no list or the index is -1 or out of range, and callers treat
        /// null as "no writer connected".
        /// </summary>
        public override WriterInfoModel GetSelectWriter()
        {
            int selectIndex = WriterSelectIndex;
            if (WriterList is BindableCollection<WriterInfoModel> bindList && selectIndex >= 0 && selectIndex < bindList.Count)
            {
                return bindList[selectIndex];
            }
            return null;
        }
        /// <summary>
        /// Refreshes everything that depends on the MCU record: bootloader flags, driver version,
        /// the writer list (with history lookup) and checksums. The children refresh last, even if
        /// the record could not be read.
        /// </summary>
        public override void UpdateMCUInfo()
        {
            MCU = self.mcuInfoNBit.mcuName;
            object pInfoAsAny = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pInfoAsAny) && pInfoAsAny != null && pInfoAsAny is MCU_Info_8Bit pInfo)
            {
                if (pInfo.FileType == ManagerType.emFileType.emPND_FileType)
                {
                    FileIndex = 0;
                }
                HasBootloader = pInfo.OptionalItems.HasBootloader;
                RangeIncludeBootloader = pInfo.OptionInfo.RangeIncludeBootloader;
                // Underscores become hyphens for display, for example "V1_2" shows as "V1-2".
                DRV = pInfo.DriverVersion.Replace('_', '-');
                UpdateWriterInfo(false, true);
                UpdateChecksum(true);
            }
            hexDataViewModel.UpdateMCUData(false);
            smartProgrammingViewModel.UpdateSmartInfo();
        }

        /// <summary>
        /// Only acts for parts that have a bootloader, and only when the UI flag differs from the
        /// stored one. Checksums are recomputed afterwards because the range text and values depend
        /// on RangeIncludeBootloader.
        /// </summary>
        public void BootloaderChange()
        {
            if (!this.HasBootloader)
                return;
            object pInfoAsAny = null;
            if (!IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pInfoAsAny))
                return;
            if (pInfoAsAny != null && pInfoAsAny is MCU_Info_8Bit pInfo)
            {
                if (pInfo.OptionInfo.RangeIncludeBootloader.Equals(this.RangeIncludeBootloader))
                    return;
                // The record is a copy obtained from GetMcuInfo; changes take effect only once
                // UpdateMcuInfo writes it back.
                pInfo.OptionInfo.RangeIncludeBootloader = this.RangeIncludeBootloader;

                IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref pInfo, true);
                this.UpdateChecksum(false);
            }
        }

        private ChecksumRangeCRCModel _SelectRange;
        public ChecksumRangeCRCModel SelectRange
        {
            get { return _SelectRange; }
            set
            {
                _SelectRange = value;
                NotifyOfPropertyChange(() => SelectRange);
            }
        }
        private BindableCollection<ChecksumRangeCRCModel> _RangeList;
        public BindableCollection<ChecksumRangeCRCModel> RangeList
        {
            get => _RangeList;
            set
            {
                _RangeList = value;
                NotifyOfPropertyChange(() => RangeList);
            }
        }

        /// <summary>
        /// Rewrites the smart programming option string so that its EnableCheckProgramRom entry
        /// reads 0. For example, "A=1, EnableCheckProgramRom=1,B=2" becomes
        /// "A=1,EnableCheckProgramRom=0,B=2,". Spaces are removed, empty entries are dropped and a
        /// trailing comma is added.
        /// </summary>
        public void UpdateCheckProgramFlag()
        {
            object pInfoAsAny = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pInfoAsAny) && pInfoAsAny != null && pInfoAsAny is MCU_Info_8Bit pInfo)
            {
                string strtmp = pInfo.SmartInfo.SmartOtherSetting;
                if (!string.IsNullOrEmpty(pInfo.SmartInfo.SmartOtherSetting))
                {
                    // Spaces are removed everywhere in the string, including inside values, before
                    // it is split on commas.
                    string[] otherSetting = pInfo.SmartInfo.SmartOtherSetting.Replace(" ", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int ncheckIdx = Tool.IndexOf(otherSetting, (str) => str.StartsWith("EnableCheckProgramRom"));
                    if (ncheckIdx >= 0)
                    {
                        strtmp = "";
                        for (int i = 0; i < otherSetting.Count(); i++)
                        {
                            // Only the entry at the found index is replaced, whatever value it
                            // held; every other entry is copied unchanged.
                            if (i == ncheckIdx)
                            {
                                strtmp += string.Format("{0}={1}", "EnableCheckProgramRom", "0");
                                strtmp += ",";
                            }
                            else
                            {
                                strtmp += otherSetting[i];
                                strtmp += ",";
                            }
                        }
                    }
                }
                // When the setting is empty or has no EnableCheckProgramRom entry, it is kept as
                // it is.
                pInfo.SmartInfo.SmartOtherSetting = strtmp;
                IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref pInfo, true);
            }
        }

        /// <summary>
        /// Builds one ChecksumRangeCRCModel per checksum range. For each range it sets
        /// CalcuteRange, pushes the record back with UpdateMcuInfo and reads the CheckSum and
        /// VerifyCode it then holds, so the values come from the agent's recalculation. When the
        /// loop ends, the record holds the last range computed until a selection writes the chosen
        /// range back.
        /// </summary>
        public void UpdateChecksum(bool selectAllRom = true)
        {
            object pInfoAsAny = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pInfoAsAny) && pInfoAsAny != null && pInfoAsAny is MCU_Info_8Bit pInfo)
            {
                string[] rangeStrArr = { "Program", "Program+Option", "Program+Option+Data" };
                emCalRange_8Bit[] rangeEnumArr = { emCalRange_8Bit.emProgram_8Bit, emCalRange_8Bit.emProgramAndOption_8Bit, emCalRange_8Bit.emProgramAndOptionAndData_8Bit };

                HasData = pInfo.DataInfo.HasData;
                bool HasVoice = pInfo.DataInfo.HasVoice;
                if (HasData)
                {
                    if (pInfo.OptionalItems.EmulatedData)
                    {
                        // Only the label of the third entry changes; its range enum stays
                        // emProgramAndOptionAndData_8Bit.
                        rangeStrArr[rangeStrArr.Length - 1] = "Program+Option+Data(Emulated EEPROM)";
                    }
                }
                else if (HasVoice)
                {
                    rangeStrArr[rangeStrArr.Length - 1] = "Program+Option+Voice";
                }

                // Without data or voice only two ranges are listed (Program, Program+Option); with
                // either one, all three are listed.
                int count = HasData || HasVoice ? rangeStrArr.Length : rangeStrArr.Length - 1;
                string sIncludeBootloader = pInfo.OptionalItems.HasBootloader && pInfo.OptionInfo.RangeIncludeBootloader ? " (Include Bootloader)" : "";
                // A checksum of 0x1A2B is shown as "1A2BH", or as "1A2BH (Include Bootloader)"
                // when the bootloader is counted.
                string format = "{0}H" + sIncludeBootloader;

                BindableCollection<ChecksumRangeCRCModel> tmpSource = new BindableCollection<ChecksumRangeCRCModel>();
                int i = 0;
                // For MTP or OTP files with this programming index, the loop starts at the last
                // entry, so the list holds only the widest range.
                if ((pInfo.FileType == ManagerType.emFileType.emMTP_FileType || pInfo.FileType == ManagerType.emFileType.emOTP_FileType)
                   && pInfo.OptionalItems.ProgrammingIndex == 21)
                    i = count - 1;
                for (; i < count; i++)
                {
                    pInfo.OptionInfo.CalcuteRange = rangeEnumArr[i];
                    IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref pInfo, true);

                    ChecksumRangeCRCModel _range = new ChecksumRangeCRCModel();
                    _range.Name = rangeStrArr[i];
                    _range.CalRange8bit = rangeEnumArr[i];
                    _range.Checksum = pInfo.OptionInfo.CheckSum;
                    _range.VerifyCode = pInfo.OptionInfo.VerifyCode;

                    _range.StrChecksum = string.Format(format, pInfo.OptionInfo.CheckSum.ToString("X4"));
                    _range.StrVerifyCode = string.Format(format, pInfo.OptionInfo.VerifyCode.ToString("X4"));

                    // The handler is attached before any entry is selected below, so that
                    // selection reaches OnRangeChanged.
                    _range.PropertyChanged += OnRangeChanged;
                    tmpSource.Add(_range);
                }
                // The old models are unhooked before the list is replaced, so stale entries can no
                // longer change the selected range.
                if (RangeList is BindableCollection<ChecksumRangeCRCModel> rangeModels && rangeModels.Count > 0)
                {
                    foreach (var item in rangeModels)
                    {
                        item.PropertyChanged -= OnRangeChanged;
                    }
                }
                this.RangeList = tmpSource;
                if (RangeList.Count > 0)
                {
                    // The previous choice is kept by name. If it is gone, for example
                    // "Program+Option+Data" after data disappears, the last entry is selected. If
                    // setting IsSelected raises PropertyChanged, OnRangeChanged then writes the
                    // range back and clears HasDownload, so callers that restore HasDownload must
                    // do so after this call.
                    int index = -1;
                    if (SelectRange != null && !string.IsNullOrEmpty(SelectRange.Name))
                    {
                        index = Tool.IndexOf(this.RangeList, m => m.Name == this.SelectRange.Name);
                    }
                    if (index < 0)
                    {
                        index = this.RangeList.Count - 1;
                    }
                    RangeList[index].IsSelected = true;
                }
                else
                {
                    this.SelectRange = null;
                }
            }
        }
        /// <summary>
        /// Reacts only when a range becomes selected. It stores the enum into the MCU record, and
        /// pushes it only when it differs. It then marks the settings as not downloaded, because
        /// the checksum the writer holds no longer matches the selection.
        /// </summary>
        public void OnRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                if (sender is ChecksumRangeCRCModel _range && _range.IsSelected)
                {
                    this.SelectRange = _range;

                    object pInfoAsAny = null;
                    if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pInfoAsAny) && pInfoAsAny != null && pInfoAsAny is MCU_Info_8Bit pInfo)
                    {
                        if (pInfo.OptionInfo.CalcuteRange != SelectRange.CalRange8bit)
                        {
                            pInfo.OptionInfo.CalcuteRange = SelectRange.CalRange8bit;
                            IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref pInfo, true);
                        }
                    }

                    Settings.HasDownload = false;
                    OnTabChecked();
                }
            }
        }

        /// <summary>
        /// Re-syncs the package list and trim list after option data changes. It rebuilds the
        /// packages only if their names differ and re-selects the previous package, adjusting the
        /// voltage suffix for ICP packages. It then makes sure the stored TrimRC_VDD value is one
        /// of the allowed trim values.
        /// </summary>
        public void ModifyOptionToUpdatePackagesAndTrim()
        {
            Console.WriteLine("ModifyOptionToUpdatePackages...");

            // Without a valid current package there is nothing to re-select, so the method does
            // nothing.
            if (PackageCol == null || PackageCol.Count == 0 || PackageSelectIndex < 0 || PackageSelectIndex >= PackageCol.Count)
                return;

            string sel = PackageCol[PackageSelectIndex].Package;

            bool isMTP = Settings.FileType == ManagerType.emFileType.emPND_FileType ? true : false;
            object _pInfoAsAny = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref _pInfoAsAny) && _pInfoAsAny != null && _pInfoAsAny is MCU_Info_8Bit pInfo)
            {
                List<string> Paks = IC_Manager_Agent.GetSupportPackages(pInfo);
                // Both handlers are detached so that the index assignments below do not write back
                // through UpdataParamFieldValueToStruct. They are re-attached at the end, but only
                // on this path, where they were removed.
                this.PropertyChanged -= OnDeviceChanged;
                this.PropertyChanged -= OnParamFieldValueChanged;

                int ind = -1;
                if (Paks.Count > 0)
                {
                    // The package list is rebuilt only when the package names or their number
                    // change.
                    if (!Paks.SequenceEqual(PackageCol.Select(p => p.Package)))
                    {
                        var bindPackages = new BindableCollection<PackageModel>();
                        foreach (var item in Paks)
                        {
                            bindPackages.Add(new PackageModel()
                            {
                                Package = item,
                                Image = WriterInfoModel.GetPackageImage(item, self.mcuInfoNBit.pInfo.InfoType, MCU, isMTP, CurrentDeviceName)
                            });
                        }
                        this.PackageCol = bindPackages;
                    }

                    ind = Tool.IndexOf(this.PackageCol, m => m.Package == sel);
                    // ICP entries carry the programming voltage as a suffix. If "ICP 5V" was
                    // selected and the options now enable 3V programming with ProgramVolt3V "3V",
                    // the search looks for "ICP 3V". Without 3V support the bare "ICP" is
                    // searched.
                    if (sel.StartsWith("ICP"))
                    {
                        sel = sel.Split(' ')[0];

                        string vol = "";
                        if (pInfo.OptionalItems.Support3V_ProgramForICP)
                        {
                            vol = pInfo.OptionInfo.Open3vProgrammingFlag ? pInfo.OptionalItems.ProgramVolt3V : pInfo.OptionalItems.ProgramVolt5V;
                            vol = vol.Trim().ToUpper();
                        }
                        if (!string.IsNullOrEmpty(vol))
                        {
                            sel += ' ' + vol;
                        }
                        ind = Tool.IndexOf(this.PackageCol, m => m.Package == sel);
                    }
                    if (ind < 0)
                    {
                        Console.WriteLine("ModifyOptionToUpdatePackages error...");
                    }
                    // This can set -1 when no entry matches; with the field handler detached, the
                    // -1 is not sent to the structure.
                    PackageSelectIndex = ind;
                }

                BindableCollection<string> trimList = null;
                if (pInfo.OptionalItems.SupportWriterTrim)
                {
                    // The trim voltages come from a comma-separated list chosen by the 3V trim
                    // flag; empty items are dropped, so an empty string yields no trim support.
                    string s = pInfo.OptionInfo.Open3vTrimFlag ? pInfo.OptionalItems.TrimVolt3V : pInfo.OptionalItems.TrimVolt5V;
                    var strlist = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    trimList = new BindableCollection<string>(strlist);
                }
                SupportWriterTrim = trimList != null && trimList.Count > 0;

                // update writer param
                object _paramStruct = null;
                if (IC_Manager_Agent.GetWriterParam(pInfo, ref _paramStruct) && _paramStruct != null)
                {
                    UInt16 trim = 0;
                    if (Tool.GetFieldValue(_paramStruct, "TrimRC_VDD", ref trim))
                    {
                        if (SupportWriterTrim)
                        {
                            // If the stored TrimRC_VDD matches a list value, that index is used.
                            // Otherwise the current WriterTrimIndex is kept when it is in range,
                            // or 0 is used, and that value is written into the parameter so the
                            // structure always holds an allowed trim.
                            ind = -1;
                            var trimValList = new List<UInt16>();
                            for (int i = 0; i < trimList.Count; i++)
                            {
                                UInt16 val = IC_Manager_Agent.TrimVolStrTovalue(trimList[i]);
                                trimValList.Add(val);
                                if (trim == val)
                                {
                                    ind = i;
                                }
                            }
                            if (ind < 0)
                            {
                                ind = this.WriterTrimIndex >= 0 && trimValList.Count > this.WriterTrimIndex ? this.WriterTrimIndex : 0;
                                trim = trimValList[ind];
                                Tool.TryUpdateFieldValue(_paramStruct, "TrimRC_VDD", trim);
                                IC_Manager_Agent.UpdateWriterParam(ref _pInfoAsAny, _paramStruct);
                            }
                            this.WriterTrimList = trimList;
                            this.WriterTrimIndex = ind;
                        }
                        else if (trim != 0)
                        {
                            Tool.TryUpdateFieldValue(_paramStruct, "TrimRC_VDD", (UInt16)0);
                            IC_Manager_Agent.UpdateWriterParam(ref _pInfoAsAny, _paramStruct);
                        }
                    }
                }

                this.PropertyChanged += OnDeviceChanged;
                this.PropertyChanged += OnParamFieldValueChanged;
            }
        }
        /// <summary>
        /// Central write path for single writer parameter fields. An empty name or null value does
        /// nothing, which is how callers signal "no change". Otherwise the download state is
        /// cleared first, even if the field update later fails. The field is set by name, and the
        /// parameter and MCU record are pushed back only when something changed.
        /// </summary>
        private void UpdataParamFieldValueToStruct(string name, object val)
        {
            if (!string.IsNullOrEmpty(name) && val != null)
            {
                Settings.HasDownload = false;

                object valObj = val;

                object _pInfoAsAny = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref _pInfoAsAny) && _pInfoAsAny != null)
                {
                    object paramStruct = null;
                    if (IC_Manager_Agent.GetWriterParam(_pInfoAsAny, ref paramStruct) && paramStruct != null)
                    {
                        bool bUpdated = false;
                        if ("UserSelectProgrammingPackage" == name)
                        {
                            // A package such as "ICP 3V" is split into its name and voltage. The
                            // 3V flag becomes true exactly when the suffix equals the trimmed,
                            // upper-cased ProgramVolt3V, and only "ICP" is stored in the field.
                            string pak = (string)val;
                            string[] tmpStr = pak.Split(' ');
                            if (pak.StartsWith("ICP") && tmpStr.Length == 2)
                            {
                                if (_pInfoAsAny is MCU_Info_8Bit pInfo)
                                {
                                    pInfo.OptionInfo.Open3vProgrammingFlag = tmpStr[1] == pInfo.OptionalItems.ProgramVolt3V.Trim().ToUpper();
                                    valObj = tmpStr[0];
                                    _pInfoAsAny = pInfo;
                                    bUpdated = true;
                                }
                            }
                        }
                        // bUpdated forces the write-back, because the 3V flag may have changed
                        // even when the package field already held the same name.
                        if (Tool.TryUpdateFieldValueEx(paramStruct, name, valObj) || bUpdated)
                        {
                            // The parameter is applied to the record first and the record is then
                            // pushed back; the reverse order would store the record without the
                            // new parameter.
                            IC_Manager_Agent.UpdateWriterParam(ref _pInfoAsAny, paramStruct);
                            IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref _pInfoAsAny, true);

                            Console.WriteLine("OnParamFieldValueChanged-->UpdateWriterParam, {0}={1}", name, val.ToString());
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Only DIPCovert changes on a part that supports DIP conversion produce a field name;
        /// every other property passes an empty name, which UpdataParamFieldValueToStruct ignores.
        /// </summary>
        public void OnDIPCovertChanged(object sender, PropertyChangedEventArgs e)
        {
            string name = "";
            object val = null;

            if (e.PropertyName == "DIPCovert" && SupportDIPCovert)
            {
                name = "DIP_Covert";
                val = DIPCovert == 1;
            }
            UpdataParamFieldValueToStruct(name, val);
        }
        /// <summary>
        /// Attached to both this object and Settings, so it maps properties from either source to
        /// writer parameter fields. Properties that are not listed leave name empty and cause no
        /// write.
        /// </summary>
        public void OnParamFieldValueChanged(object sender, PropertyChangedEventArgs e)
        {
            string name = "";
            object val = null;

            if (e.PropertyName == "PackageSelectIndex")
            {
                if (PackageCol is BindableCollection<PackageModel> paColl && PackageSelectIndex >= 0 && paColl.Count > PackageSelectIndex)
                {
                    name = "UserSelectProgrammingPackage";
                    val = PackageCol[PackageSelectIndex].Package;
                }
            }
            else if (e.PropertyName == "FileIndex")
            {
                name = "FilePos";
                val = (byte)FileIndex;
            }
            else if (e.PropertyName == "WriterTrimIndex")
            {
                if (SupportWriterTrim && WriterTrimList is BindableCollection<string> trimList && WriterTrimIndex >= 0 && trimList.Count > WriterTrimIndex)
                {
                    name = "TrimRC_VDD";
                    val = IC_Manager_Agent.TrimVolStrTovalue(trimList[WriterTrimIndex]);
                }
            }
            else if (e.PropertyName == "BuzzerSelectIndex")
            {
                name = "BuzzerControl";
                val = (byte)Settings.BuzzerSelectIndex;

            }
            else if (e.PropertyName == "DetectVDDIndex")
            {

                name = "NoDetectVDD";
                // The mapping is inverted: index 0 means detection is disabled (NoDetectVDD true),
                // which matches how OnDeviceChanged loads the index.
                val = Settings.DetectVDDIndex == 0;
            }
            UpdataParamFieldValueToStruct(name, val);

            // A package change can change the DIP conversion support and the 3V programming flag.
            // The DIP state is reloaded, and if any package carries a voltage suffix the option
            // ROM is fetched again so that the hex view shows the new option bytes.
            if ("UserSelectProgrammingPackage" == name)
            {
                UpdataDIPCovertToUI();

                var ind = Tool.IndexOf(this.PackageCol, m => m.Package.StartsWith("ICP") && m.Package.Split(' ').Length == 2);
                if (ind >= 0)
                {
                    UpdateOptionROM(null);
                }
            }
        }

        /// <summary>
        /// Loads DIP conversion support and the current DIP_Covert value into the UI. The handler
        /// is detached around the assignment so that loading does not write back. Without a
        /// package, support is off and DIPCovert keeps its old value.
        /// </summary>
        private void UpdataDIPCovertToUI()
        {
            bool cov_res = false;
            bool covert = false;
            if (HasPackage)
            {
                // update osp dip covert
                object _pInfoAsAny = null;
                object paramStruct = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref _pInfoAsAny) && _pInfoAsAny != null && _pInfoAsAny is MCU_Info_8Bit pInfo)
                {
                    cov_res = pInfo.OptionalItems.SupportDIP_Covert;
                    if (cov_res && IC_Manager_Agent.GetWriterParam(pInfo, ref paramStruct) && paramStruct != null)
                    {
                        Tool.GetFieldValue(paramStruct, "DIP_Covert", ref covert);
                    }
                }
            }

            SupportDIPCovert = HasPackage ? cov_res : false;
            this.PropertyChanged -= OnDIPCovertChanged;
            if (SupportDIPCovert)
                DIPCovert = covert ? 1 : 0;
            this.PropertyChanged += OnDIPCovertChanged;
        }

        /// <summary>
        /// Runs whenever WriterSelectIndex is assigned. It derives the writer's capabilities and
        /// backs up the current parameter structure under its parameter type. If the device type
        /// changed, it restores the saved parameters for the new type and reconciles packages,
        /// buzzer, file position, VDD detection and trim. With the field handlers detached it then
        /// writes the structure back, and finally re-attaches the handlers.
        /// </summary>
        public void OnDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WriterSelectIndex")
            {
                Console.WriteLine("WriterSelectIndex changed...");

                WriterInfoModel writerInfo = GetSelectWriter();
                bool hasselect = writerInfo != null;
                bool hasPackage = false;

                // With no writer selected the names are empty and the ID shows "N/A", and every
                // capability flag below ends up false.
                CurrentDeviceName = hasselect ? writerInfo.Name : "";
                FW = hasselect ? Writer_Manager_Agent.GetWriterFW(writerInfo.writerStruct) : "";
                WriterIDStr = hasselect ? Writer_Manager_Agent.GetWriterIDStr(writerInfo.writerStruct) : "N/A";

                var deviceType = hasselect ? writerInfo.writerStruct.DeviceType : ManagerType.DeviceEnumType.em_NoWriter;
                Settings.canUseCounter = hasselect ? ManagerType.CanUseCounter(writerInfo.writerStruct.DeviceType) : false;
                Settings.HasWriterConnect = hasselect;

                Settings.HasBuzzer = deviceType == ManagerType.DeviceEnumType.em_eWriterPro || deviceType == ManagerType.DeviceEnumType.em_eWriterPro_RF;
                Settings.IsBootloaderSate = hasselect ? writerInfo.writerStruct.DeviceName.ToLower().EndsWith("bootloader") : false;
                Settings.HasResetWriterFlash = deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8 || deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_32;

                // Pro2_8 writers qualify except when reporting this one firmware major version.
                Settings.CanManageDoc = deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_32
                                        || (deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8 && writerInfo.writerStruct.FirmwareMajorVersion != 41729)
                                        || deviceType == ManagerType.DeviceEnumType.em_GangWriter00_32;
                Settings.HasSimplyLCM = Settings.HasBuzzer;
                // This is a prefix match on enum names, so em_eWriterPro_RF and em_eWriterPro2_32
                // also count, because their names begin with "em_eWriterPro".
                Settings.SupportDetectVDD = deviceType.ToString().StartsWith(ManagerType.DeviceEnumType.em_eWriterPro.ToString());
                Settings.SupportAutoSetting = deviceType.ToString().StartsWith(ManagerType.DeviceEnumType.em_eWriterPro.ToString())
                                             || deviceType.ToString().StartsWith(ManagerType.DeviceEnumType.em_eLinkPro2.ToString());
                smartProgrammingViewModel.IsNeedCheckSmartSetting = true;
                // update writer param
                object _pInfoAsAny = null;
                object _paramStruct = null;
                string packageName = "";
                bool deChange = false;
                bool support3v = false;
                bool logicStatus = false;
                string program3vVol = "";
                string program5vVol = "";
                List<string> Paks = null;
                BindableCollection<string> trimList = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref _pInfoAsAny) && _pInfoAsAny != null && _pInfoAsAny is MCU_Info_8Bit pInfo)
                {
                    if (pInfo.ParameterType != ManagerType.emParamType.emNoneParam)
                    {
                        object currStruct = null;
                        if (IC_Manager_Agent.GetWriterParam(pInfo, ref currStruct))
                        {
                            // The outgoing parameters are saved before DeviceType changes, keyed
                            // by parameter type, so switching back to a writer of the same type
                            // restores them. A later save for the same type replaces the earlier
                            // one.
                            var backupMap = Settings.WriterParamBackupMap;
                            bool logic3v = pInfo.OptionalItems.Support3V_ProgramForICP && pInfo.OptionInfo.Open3vProgrammingFlag;
                            var backupStruct = new WriterParamBackupModel(pInfo.ParameterType, currStruct, logic3v);
                            if (backupMap.ContainsKey(pInfo.ParameterType))
                            {
                                backupMap[pInfo.ParameterType] = backupStruct;
                            }
                            else
                            {
                                backupMap.Add(pInfo.ParameterType, backupStruct);
                            }
                        }
                    }

                    // The record's device type is compared with the new writer; the parameter
                    // restore and UI reload below happen only on a real change.
                    deChange = pInfo.DeviceType != deviceType;
                    if (deChange)
                    {
                        pInfo.DeviceType = deviceType;
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref pInfo, true);
                    }

                    // get new param from map
                    if (deChange && pInfo.DeviceType != ManagerType.DeviceEnumType.em_NoWriter)
                    {
                        if (IC_Manager_Agent.GetWriterParam(pInfo, ref _paramStruct))
                        {
                            var backupMap = Settings.WriterParamBackupMap;
                            if (backupMap.ContainsKey(pInfo.ParameterType))
                            {
                                var backparam = backupMap[pInfo.ParameterType];
                                // Every field except SW_Version, SubParamType and Param is copied
                                // from the backup, so the new structure keeps its own identity
                                // fields. The history fallback below copies all fields.
                                Tool.TryCopyFiledsValue(backparam.ParamStructObj, _paramStruct, new[] { "SW_Version", "SubParamType", "Param" });
                                if (pInfo.OptionalItems.Support3V_ProgramForICP)
                                {
                                    pInfo.OptionInfo.Open3vProgrammingFlag = backparam.Open3vProgrammingFlag;
                                }
                            }
                            else
                            {
                                string key = pInfo.ParameterType.ToString();
                                if (Settings.WriterParamHistoryMap.ContainsKey(key))
                                {
                                    var backparam = Settings.WriterParamHistoryMap[key];
                                    Tool.TryCopyFiledsValue(backparam, _paramStruct, null);

                                    if (pInfo.OptionalItems.Support3V_ProgramForICP)
                                    {
                                        pInfo.OptionInfo.Open3vProgrammingFlag = backparam.Open3vProgrammingFlag;
                                    }
                                }
                            }
                        }
                    }

                    Paks = IC_Manager_Agent.GetSupportPackages(pInfo);
                    support3v = pInfo.OptionalItems.Support3V_ProgramForICP;
                    logicStatus = pInfo.OptionInfo.Open3vProgrammingFlag;
                    program3vVol = pInfo.OptionalItems.ProgramVolt3V.Trim().ToUpper();
                    program5vVol = pInfo.OptionalItems.ProgramVolt5V.Trim().ToUpper();

                    if (pInfo.OptionalItems.SupportWriterTrim)
                    {
                        string writerTrimStr = pInfo.OptionInfo.Open3vTrimFlag ? pInfo.OptionalItems.TrimVolt3V : pInfo.OptionalItems.TrimVolt5V;
                        var strlist = writerTrimStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        trimList = new BindableCollection<string>(strlist);
                    }

                    packageName = BaseSettingViewModel.GetSWVersionStr(pInfo.ParameterType);
                    _pInfoAsAny = pInfo;
                }

                // The package UI is available only with a connected writer and a non-empty package
                // list; trim support additionally needs a non-empty trim list.
                hasPackage = Paks != null && Paks.Count > 0;
                this.HasPackage = hasselect && hasPackage;
                this.SupportWriterTrim = this.HasPackage && trimList != null && trimList.Count > 0;
                bool isMTP = this.HasPackage && Settings.FileType == ManagerType.emFileType.emPND_FileType;
                this.HasFilePos = deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8 || deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_32;

                // Detached so that the buzzer, file position, VDD detection, package and trim
                // assignments below only load values; the structure is written once at the end.
                this.PropertyChanged -= OnParamFieldValueChanged;
                Settings.PropertyChanged -= OnParamFieldValueChanged;
                if (deChange && _paramStruct != null)
                {
                    UInt16 trim = 0;
                    if (Tool.GetFieldValue(_paramStruct, "TrimRC_VDD", ref trim) && trim != 0 && !SupportWriterTrim)
                    {
                        Tool.TryUpdateFieldValue(_paramStruct, "TrimRC_VDD", (UInt16)0);
                    }

                    // The read keeps its default when the field is missing, so buzzer stays 2 and
                    // the file position stays 0. The same local is reused for FilePos after being
                    // reset.
                    byte buzzer = 2;
                    if (Settings.HasBuzzer)
                    {
                        Tool.GetFieldValue(_paramStruct, "BuzzerControl", ref buzzer);
                        Settings.BuzzerSelectIndex = buzzer;
                    }

                    if (HasFilePos)
                    {
                        buzzer = 0;
                        Tool.GetFieldValue(_paramStruct, "FilePos", ref buzzer);
                        FileIndex = buzzer;
                    }

                    if (Settings.SupportDetectVDD)
                    {
                        bool disable = false;
                        Tool.GetFieldValue(_paramStruct, "NoDetectVDD", ref disable);
                        Settings.DetectVDDIndex = disable ? 0 : 1;
                    }

                    // SW_Version is set to the name derived from the parameter type.
                    Tool.TryUpdateFieldValue(_paramStruct, "SW_Version", packageName);
                    if (hasPackage)
                    {
                        string paramPack = "";
                        Tool.GetFieldValue(_paramStruct, "UserSelectProgrammingPackage", ref paramPack);

                        // For an ICP package the voltage suffix is appended before matching. If
                        // the stored "ICP(e-CON12C)" is used with 3V on and ProgramVolt3V "3V",
                        // the search looks for "ICP(e-CON12C) 3V", then the same bare-name
                        // fallbacks, then "ICP 3V", then index 0. The chosen entry is stored
                        // without its suffix.
                        string vol = "";
                        if (support3v)
                        {
                            vol = logicStatus ? program3vVol : program5vVol;
                        }
                        if (!string.IsNullOrEmpty(vol))
                        {
                            vol = " " + vol;
                            if (paramPack.StartsWith("ICP"))
                            {
                                paramPack += vol;
                            }
                        }
                        // download or copy setting to other device
                        int selPackIdx = Tool.IndexOf(Paks, s => s == paramPack);
                        if (selPackIdx < 0)
                        {
                            selPackIdx = Tool.IndexOf(Paks, s => s == "ICP(e-CON12C)" + vol);
                            if (selPackIdx < 0)
                            {
                                selPackIdx = Tool.IndexOf(Paks, s => s == "ICP" + vol);
                            }
                            if (selPackIdx < 0)
                            {
                                selPackIdx = 0;
                            }
                            paramPack = Paks[selPackIdx].Split(' ')[0];
                            Tool.TryUpdateFieldValue(_paramStruct, "UserSelectProgrammingPackage", paramPack);
                        }

                        var bindPackages = new BindableCollection<PackageModel>();
                        foreach (var item in Paks)
                        {
                            bindPackages.Add(new PackageModel()
                            {
                                Package = item,
                                Image = WriterInfoModel.GetPackageImage(item, self.mcuInfoNBit.pInfo.InfoType, MCU, isMTP, CurrentDeviceName)
                            });
                        }
                        PackageCol = bindPackages;
                        // Set while the field handler is detached; the matching package name is
                        // already in the structure, which is written at the end of this block.
                        PackageSelectIndex = selPackIdx;

                        // Same trim reconciliation as ModifyOptionToUpdatePackagesAndTrim, using
                        // the trim value read before the package step; an unmatched value falls
                        // back to the current index or 0 and is written into the structure.
                        if (SupportWriterTrim)
                        {
                            var bind = -1;
                            var trimValList = new List<UInt16>();
                            for (int i = 0; i < trimList.Count; i++)
                            {
                                UInt16 val = IC_Manager_Agent.TrimVolStrTovalue(trimList[i]);
                                trimValList.Add(val);
                                if (trim == val)
                                {
                                    bind = i;
                                }
                            }
                            if (bind < 0)
                            {
                                bind = this.WriterTrimIndex >= 0 && trimValList.Count > this.WriterTrimIndex ? this.WriterTrimIndex : 0;
                                trim = trimValList[bind];
                                Tool.TryUpdateFieldValue(_paramStruct, "TrimRC_VDD", trim);
                            }
                            this.WriterTrimList = trimList;
                            this.WriterTrimIndex = bind;
                        }
                    }
                    // Runs for any device change that produced a structure, including one without
                    // packages, so the SW_Version and cleared trim are stored either way.
                    IC_Manager_Agent.UpdateWriterParam(ref _pInfoAsAny, _paramStruct);
                    IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref _pInfoAsAny, true);
                }
                UpdataDIPCovertToUI();
                this.PropertyChanged += OnParamFieldValueChanged;
                Settings.PropertyChanged += OnParamFieldValueChanged;
                self.Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toUI);

                // The package popup is closed when the new writer offers no package choice.
                if (!HasPackage)
                {
                    IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MyActionMessage() { sAction = "closePackagePopup", sMessage = null });
                }
            }
        }

        /// <summary>
        /// Picks the writer to select in the fresh list. The order is: the same name as the current
        /// selection, then a matching device ID, then the same device type. With no current
        /// selection and loadHistory set, the first history entry whose device type name is present
        /// is used. Otherwise index 0 is used, and -1 is returned when no writer is connected.
        /// </summary>
        private BindableCollection<WriterInfoModel> GetNewWriterInfo(ref int selWriterIdx, bool loadHistory = false)
        {
            WriterInfoModel info = GetSelectWriter();

            var ret = Writer_Manager_Agent.Instance.GetSupportAndConnectedDevice(self.mcuInfoNBit, true);
            int writerIndex = -1;
            if (ret != null && ret.Count > 0)
            {
                // if selected then select
                if (info != null)
                {
                    writerIndex = Tool.IndexOf(ret, m => m.Name.Equals(info.Name));
                    if (writerIndex < 0)
                    {
                        writerIndex = Tool.IndexOf(ret, m => WriterInfoModel.IsMatchDeviceID(info, m));
                        if (writerIndex >= 0)
                            Console.WriteLine("id select=" + ret[writerIndex].Name);
                    }
                    else
                    {
                        Console.WriteLine("name select=" + ret[writerIndex].Name);
                    }


                    if (writerIndex < 0)
                    {
                        writerIndex = Tool.IndexOf(ret, m => m.writerStruct.DeviceType == info.writerStruct.DeviceType);
                        if (writerIndex >= 0)
                            Console.WriteLine("DeviceType select=" + ret[writerIndex].Name);
                    }
                }
                else if (loadHistory)
                {
                    // if not selected, update to history one
                    var savedList = Settings.HistoryDeviceSelectionList;
                    if (savedList != null && savedList.Count > 0)
                    {
                        foreach (var item in savedList)
                        {
                            writerIndex = Tool.IndexOf(ret, m => m.writerStruct.DeviceType.ToString() == item);
                            if (writerIndex >= 0)
                            {
                                Console.WriteLine("History select=" + ret[writerIndex].Name);
                                break;
                            }
                        }
                    }
                }

                if (writerIndex < 0)
                {
                    writerIndex = 0;
                }
            }

            selWriterIdx = writerIndex;
            return new BindableCollection<WriterInfoModel>(ret);
        }
        /// <summary>
        /// The list is replaced with OnDeviceChanged detached. Re-attaching before setting the
        /// index both keeps a single subscription and makes the first call attach it.
        /// WriterSelectIndex then always notifies, so the writer state is recomputed.
        /// </summary>
        public override void UpdateWriterInfo(bool updatePackage = true, bool loadHistory = false)
        {
            int writerIndex = -1;
            BindableCollection<WriterInfoModel> writerList = GetNewWriterInfo(ref writerIndex, loadHistory);

            this.PropertyChanged -= OnDeviceChanged;
            this.WriterList = writerList;
            this.PropertyChanged += OnDeviceChanged;
            WriterSelectIndex = writerIndex;
        }

        /// <summary>
        /// Only ICP packages have a linked page; the shell opens it with the current MCU name in
        /// the address.
        /// </summary>
        public void PackageImageClick()
        {
            if (PackageCol is BindableCollection<PackageModel> paColl && paColl.Count > 0 && PackageSelectIndex >= 0)
            {
                string pack = PackageCol[PackageSelectIndex].Package;
                if (pack.StartsWith("ICP"))
                {
                    App.ShellExecute(IntPtr.Zero, "open", string.Format("https://www.vendor.example/page/vg/{0}", MCU), null, null, 1);
                }
            }
        }

        /// <summary>
        /// Opens the lock information dialog modally over the top window, passing the current
        /// download state.
        /// </summary>
        public override void OpenReadLockICInfoView()
        {
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            settings.Title = Lang.ReadLockICInfo;

            var lp = new ReadLockICInfoViewModel();
            lp.init(this, self.mcuInfoNBit, Settings.HasDownload);
            IoC.Get<IWindowManager>().ShowDialog(lp, null, settings);
        }

        /// <summary>
        /// Runs a writer action on a pool thread. A download is forced for smart programming
        /// settings when authorizations exist and the writer supports counting. It is skipped when
        /// the data is already downloaded, except for ResetWriterFlash. Firmware is checked first
        /// for every action except ResetWriterFlash, and the action continues only on 0 or one of
        /// the two firmware update warnings.
        /// </summary>
        public override void ExecuteAction(string strAction, bool bDownloadFlag)
        {
            WriterInfoModel info = GetSelectWriter();
            if (info != null && !string.IsNullOrEmpty(info.Name))
            {
                // A busy writer manager causes the request to be dropped silently.
                if (Writer_Manager_Agent.Instance.IsBusy)
                {
                    return;
                }
                object _pInfoAsAny = null;
                IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref _pInfoAsAny);

                if (strAction == "DownloadSmartProgrammingSettings" && IC_Manager_Agent.GetAuthorizationCount(self.mcuInfoNBit.pInfo) > 0 && Settings.canUseCounter)
                {
                    bDownloadFlag = true;
                }
                else if (strAction != "ResetWriterFlash" && bDownloadFlag && Settings.HasDownload)
                {
                    bDownloadFlag = false;
                }

                var device = info.writerStruct;
                int iRet = 0;
                if (strAction != "ResetWriterFlash")
                {
                    iRet = CheckFW(device);
                }
                bool isNeedUpdateFW = iRet == ErrorCode.SW_WARNING_UPDATE_FIRMWARE;
                bool isReset = iRet == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                if (iRet == 0 || isNeedUpdateFW || isReset)
                {
                    // The busy flags set here are cleared at the end of the task, by the fault
                    // continuation, or in the catch below.
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    this.OperationTime = "";
                    MenuViewModel.IsExecutingAction = true;

                    try
                    {
                        // The work runs on a pool thread, so this try/catch only covers scheduling
                        // the task. An exception thrown inside the lambda clears the busy flags in
                        // the continuation below.
                        Task.Factory.StartNew(() =>
                        {
                            int functionRet = -2;
                            bool bNeedExecute = true;

                            if (isNeedUpdateFW || isReset)
                            {
                                if (bNeedExecute)
                                {
                                    // force update not to check FW again
                                    IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, false);
                                }
                            }

                            var watch = Stopwatch.StartNew();
                            int downloadResult = -2;
                            if (bDownloadFlag)
                            {
                                // The action itself runs only when the download succeeded; a
                                // failed download leaves functionRet at -2.
                                downloadResult = Writer_Manager_Agent.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, "DownloadFile", ref device, true);
                                bNeedExecute = downloadResult == 0;
                            }
                            // The writer list is re-read here, so the action targets the writer
                            // entry the refreshed list holds and not the one captured before the
                            // download.
                            UpdateWriterInfo(true, false);

                            info = GetSelectWriter();
                            // GetSelectWriter returns null when the list comes back empty. The
                            // action is then skipped because no writer is present.
                            if (info != null)
                                device = info.writerStruct;
                            else
                                bNeedExecute = false;
                            if (bNeedExecute)
                            {
                                // execute current action
                                functionRet = Writer_Manager_Agent.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, strAction, ref device, false);
                            }

                            // The manager's busy flag is released before the UI refresh below.
                            Writer_Manager_Agent.Instance.IsBusy = false;

                            // After a download, for any action except Read and ResetWriterFlash,
                            // the cover data, option view and checksums are refreshed. HasDownload
                            // is set last, because UpdateChecksum can clear it through range
                            // selection.
                            if (bDownloadFlag && "Read" != strAction && strAction != "ResetWriterFlash")
                            {
                                ManagerType.emFileType fileType = IC_Manager_Agent.GetFileType(this.self.mcuInfoNBit.pInfo);
                                int updateRet = IC_Manager_Agent.IMD_UpdateCoverData(fileType, ref this.self.mcuInfoNBit.pInfo);
                                if (updateRet != 0)
                                {
                                    Console.WriteLine("UpdateCoverData failed,error=0x{0}", updateRet.ToString("X"));
                                }

                                hexDataViewModel.ShowOptionToUI();
                                UpdateChecksum(false);
                                Settings.HasDownload = downloadResult == 0;
                            }

                            bool executeSmartSetting = false;
                            // When smart programming reports a differing program ROM, the user may
                            // disable the program ROM check. The settings are then downloaded
                            // again and programming repeated, and the second run only proceeds if
                            // the settings download returns 0.
                            if (functionRet == ErrorCode.SW_ERROR_PROM_DIFFERENT && strAction == "ExecuteSmartProgramming")
                            {
                                Execute.OnUIThread(() =>
                                {
                                    if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, Lang.SmartSettingTip13, Lang.Warning, System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        UpdateCheckProgramFlag();
                                        var smartViewModel = (smartProgrammingViewModel as HT8SmartProgrammingViewModel);
                                        if (smartViewModel != null)
                                            smartViewModel.IsCheckProgramRomCode = false;
                                        executeSmartSetting = true;
                                    }
                                });
                                // The flag is read right after OnUIThread returns, so this relies
                                // on the dialog having completed on the UI thread by then.
                                if (executeSmartSetting)
                                {
                                    functionRet = Writer_Manager_Agent.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, "DownloadSmartProgrammingSettings", ref device, false);
                                    if (functionRet == 0)
                                    {
                                        functionRet = Writer_Manager_Agent.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, "ExecuteSmartProgramming", ref device, false);
                                    }
                                }
                            }

                            if (functionRet == 0)
                            {
                                // A successful read replaces the loaded data with the chip's
                                // contents. The download flag is cleared, a protection area
                                // setting of 1 is reset to 0 and pushed to the structure, and
                                // data, checksums and packages are refreshed from the new option
                                // bytes.
                                if ("Read" == strAction)
                                {
                                    if (Settings.HasDownload)
                                    {
                                        Settings.HasDownload = false;
                                    }
                                    if (1 == Settings.WriteICProtectionArea)
                                    {
                                        Settings.WriteICProtectionArea = 0;
                                        Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toStruct);
                                    }
                                    UpdateMCUData(true);
                                    UpdateChecksum(false);

                                    ModifyOptionToUpdatePackagesAndTrim();
                                }
                                if ("DownloadSmartProgrammingSettings" == strAction)
                                {
                                    Settings.HasSetWriter = true;
                                }
                            }
                            else if (functionRet == -1)
                            {
                                // -1 from the writer manager is reported as a library failure;
                                // other non-zero results show nothing here.
                                ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                            }
                            MainViewModel.mainView.BusyHelper.IsBusy = false;

                            watch.Stop();
                            // 2345 ms is shown as "2.35s".
                            var elapsedMs = watch.ElapsedMilliseconds / 1000.0;
                            OperationTime = string.Format("{0}s", elapsedMs.ToString("F2"));
                            MenuViewModel.IsExecutingAction = false;
                        }).ContinueWith(ClearBusyAfterFault, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    catch (Exception e)
                    {
                        MainViewModel.mainView.BusyHelper.IsBusy = false;
                        MenuViewModel.IsExecutingAction = false;
                        Console.WriteLine("ExecuteAction-->" + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the writer manager whether the firmware needs updating, with check-only mode on. A
        /// positive update warning prompts the user unless the active menu suppresses tips, and a
        /// No answer returns -2 so the caller stops. Any other positive code shows its error
        /// message, and a negative code shows the library failure; both codes are returned
        /// unchanged.
        /// </summary>
        public int CheckFW(ManagerType.WriterInformationStruct device)
        {
            int iRet = 0;
            IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, true);
            iRet = Writer_Manager_Agent.WMD_UpdateFirmware(ref device, ref this.self.mcuInfoNBit.pInfo);
            if (iRet > 0)
            {
                bool isReset = iRet == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                if (iRet == ErrorCode.SW_WARNING_UPDATE_FIRMWARE || isReset)
                {
                    if (!menuViewModel.IsUpdateFWNoTip)
                    {
                        var ret = HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, isReset ? Lang.UpdateFWTip4 : Lang.UpdateFWTip3, Lang.Warning, System.Windows.MessageBoxButton.YesNo);
                        if (ret == MessageBoxResult.No)
                        {
                            iRet = -2;
                        }
                    }
                }
                else
                {
                    HandyControl.Controls.MessageBox.Show(Writer_Manager_Agent.Instance.GetLastErrorMessage(iRet));
                }
            }
            else if (iRet < 0)
            {
                ShowComplexInfo(() => Lang.WriterManagerDllfailed);
            }
            return iRet;
        }
        /// <summary>
        /// Both children are created in the constructor and set to null by Clear.
        /// </summary>
        public HT8HexDataViewModelBase hexDataViewModel { get; private set; }
        public HT8SmartProgrammingViewModelBase smartProgrammingViewModel { get; private set; }

        /// <summary>
        /// After the internal function dialog is confirmed, the display option and settings are
        /// applied to the structure. A ChangeValue of 0 or more fills the whole program ROM with
        /// that 16-bit value in BitConverter byte order: 0x1234 gives 34 12 on a little-endian
        /// machine. An odd final byte is left unchanged.
        /// </summary>
        public override void OpenInternalFunction(IWindowManager windowManager)
        {
            if (Settings != null)
            {
                dynamic settings = new System.Dynamic.ExpandoObject();
                settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;

                var lp = new InternalFunctionViewModel();
                lp.Settings = Settings;
                if (true == windowManager.ShowDialog(lp, null, settings))
                {
                    hexDataViewModel.IsDisplayOption = Settings.DisplayOption == 1;
                    Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toStruct);

                    if (lp.ChangeValue >= 0 && hexDataViewModel.Program != null)
                    {
                        var dic = new Dictionary<ManagerType.RomDataType, byte[]>();
                        byte[] rom = hexDataViewModel.Program.ToArray();
                        int halfcount = rom.Length / 2;
                        var val = (UInt16)lp.ChangeValue;
                        var valBits = BitConverter.GetBytes(val);
                        for (int i = 0; i < halfcount; i++)
                        {
                            rom[i * 2] = valBits[0];
                            rom[i * 2 + 1] = valBits[1];
                        }
                        dic.Add(ManagerType.RomDataType.emProgramROM, rom);

                        IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref dic);

                        hexDataViewModel.Program = rom;
                        UpdateChecksum();
                    }

                    Settings.HasDownload = false;
                    OnTabChecked();
                }
            }
        }

        /// <summary>
        /// Edits a copy of the hex data in a modal dialog and sends only the ROM areas that changed
        /// to the agent. Data and voice are compared only when the dialog returns them. Any
        /// confirmed dialog marks the data as not downloaded, even without changes.
        /// </summary>
        public override void ModifyProgramFile(IWindowManager windowManager)
        {
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Title = Lang.ModifyData;
            settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            HT8HexDataViewModelBase modifyModel = null;
            if (this.Settings.FileType == ManagerType.emFileType.emPND_FileType)
            {
                modifyModel = new HT8HexDataModifyViewModel();
            }
            else
            {
                modifyModel = new HexDataModifyViewModel();
            }
            hexDataViewModel.CopyTo(modifyModel);
            if (true == windowManager.ShowDialog(modifyModel, null, settings))
            {
                bool hasROMChanged = false;
                int romChangedCount = 0;
                var dic = new Dictionary<ManagerType.RomDataType, byte[]>(4);
                if (!hexDataViewModel.Program.SequenceEqual(modifyModel.Program))
                {
                    hexDataViewModel.Program = modifyModel.Program;
                    dic.Add(ManagerType.RomDataType.emProgramROM, modifyModel.Program);
                    romChangedCount++;
                }

                // hasROMChanged tracks only option changes, because those may lock program ROM
                // regions and change the package list.
                if (!hexDataViewModel.Option.SequenceEqual(modifyModel.Option))
                {
                    dic.Add(ManagerType.RomDataType.emOptionROM, modifyModel.Option);
                    romChangedCount++;
                    hasROMChanged = true;
                }

                if (modifyModel.Data != null && !hexDataViewModel.Data.SequenceEqual(modifyModel.Data))
                {
                    hexDataViewModel.Data = modifyModel.Data;
                    dic.Add(ManagerType.RomDataType.emDataROM, modifyModel.Data);
                    romChangedCount++;
                }

                if (modifyModel.Voice != null && !hexDataViewModel.Voice.SequenceEqual(modifyModel.Voice))
                {
                    hexDataViewModel.Voice = modifyModel.Voice;
                    dic.Add(ManagerType.RomDataType.emVoiceROM, modifyModel.Voice);
                    romChangedCount++;
                }

                Settings.HasDownload = false;
                OnTabChecked();

                if (romChangedCount > 0)
                {
                    if (dic.ContainsKey(ManagerType.RomDataType.emProgramROM) && !dic.ContainsKey(ManagerType.RomDataType.emOptionROM))
                    {
                        // add option code for program code changed.
                        dic.Add(ManagerType.RomDataType.emOptionROM, modifyModel.Option);
                    }

                    IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref dic);

                    // The option bytes are read back from the map after HandleROMData, which takes
                    // the map by reference and can return different bytes.
                    if (dic.ContainsKey(ManagerType.RomDataType.emOptionROM))
                    {
                        hexDataViewModel.Option = dic[ManagerType.RomDataType.emOptionROM];
                    }
                    if (hasROMChanged)
                    {
                        hexDataViewModel.UpdateLockForProgramROM(true);
                        if (PackageCol != null && PackageCol.Count > 0)
                        {
                            ModifyOptionToUpdatePackagesAndTrim();
                        }
                    }
                    UpdateChecksum(false);
                }
            }
        }

        public void UpdateMCUData(bool isUpdateUI)
        {
            hexDataViewModel.UpdateMCUData(isUpdateUI);
        }

        public void UpdateHexDataColor(bool hasDownload)
        {
            hexDataViewModel.HexDataColor = hasDownload ? Brushes.Blue : Brushes.Red;
        }

        /// <summary>
        /// With a null map the agent is asked to supply the current ROM data through the reference.
        /// The option view and its program ROM lock are updated only when the returned option bytes
        /// differ from what is shown; a null map after the call changes nothing.
        /// </summary>
        public void UpdateOptionROM(Dictionary<ManagerType.RomDataType, byte[]> map)
        {
            // check ic validity
            if (map == null)
            {
                IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref map);
            }
            if (map != null)
            {
                if (map.ContainsKey(ManagerType.RomDataType.emOptionROM))
                {
                    if (hexDataViewModel.Option != null && !hexDataViewModel.Option.SequenceEqual(map[ManagerType.RomDataType.emOptionROM]))
                    {
                        hexDataViewModel.Option = map[ManagerType.RomDataType.emOptionROM];
                        hexDataViewModel.UpdateLockForProgramROM(true);
                    }
                }
            }
        }

        /// <summary>
        /// Tab 1 shows hex data and tab 2 smart programming; other indexes do nothing. Opening hex
        /// data after smart settings changed without being sent to the writer treats the download
        /// as stale.
        /// </summary>
        public override void ShowSubView(int TabSelIndex)
        {
            if (1 == TabSelIndex)
            {
                if (smartProgrammingViewModel.IsSmartSettingChanged && !Settings.HasSetWriter && Settings.HasDownload)
                {
                    Settings.HasDownload = false;
                }
                OnTabChecked();
                this.ActivateItemAsync(hexDataViewModel);
            }
            else if (2 == TabSelIndex)
            {
                this.ActivateItemAsync(smartProgrammingViewModel);
            }
        }

        public override bool IsNeedCheckSmartSetting()
        {
            return smartProgrammingViewModel.IsNeedCheckSmartSetting;
        }

        /// <summary>
        /// The warning and navigation flags are reset before validating. Saving happens only when
        /// validation passes, and the need-check flag is cleared only when no warning was raised.
        /// On failure the caller learns whether to switch to the smart settings view.
        /// </summary>
        public override bool CheckSmartSettingAndSaveBeforeExecuteAction(out bool isGotoSmartSettingView)
        {
            isGotoSmartSettingView = false;
            smartProgrammingViewModel.HasSmartSettingWarring = false;
            smartProgrammingViewModel.IsGotoSmartSettingView = false;
            if (smartProgrammingViewModel.CheckSmartSetting(true) && SaveSetting())
            {
                if (!smartProgrammingViewModel.HasSmartSettingWarring)
                {
                    smartProgrammingViewModel.IsNeedCheckSmartSetting = false;
                }
                return true;
            }
            else
            {
                isGotoSmartSettingView = smartProgrammingViewModel.IsGotoSmartSettingView;
            }
            return false;
        }

        public void OpenDocumentManageView()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MyActionMessage() { sAction = "closePackagePopup", sMessage = null });
            Settings.HasDownload = false;
            OnTabChecked();
            MenuViewModel.OpenDocumentManageView(this);
        }

        public override void QuicklySmartSetting()
        {
            smartProgrammingViewModel.QuicklySmartSetting();
        }

        public override void ResetSmartSetting()
        {
            smartProgrammingViewModel.ResetSmartSetting();
        }

        /// <summary>
        /// An empty message from the smart model means the save succeeded; any text is shown to the
        /// user and the result is false.
        /// </summary>
        public override bool SaveSetting()
        {
            bool ret = false;
            string tipOnUIThread = smartProgrammingViewModel.SaveSmartSetting();
            if (string.IsNullOrEmpty(tipOnUIThread))
            {
                ret = true;
            }
            else
            {
                ShowComplexInfo("$" + tipOnUIThread);
            }
            return ret;
        }

        public override bool CheckSmartSetting()
        {
            if (smartProgrammingViewModel.CheckSmartSetting(false) && SaveSetting())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs smart programming without requesting a download; ExecuteAction forces a download
        /// only for DownloadSmartProgrammingSettings.
        /// </summary>
        public override void AutoSmartSetting()
        {
            ExecuteAction("ExecuteSmartProgramming", false);
        }

        /// <summary>
        /// Called after each change that invalidates what the writer holds, so smart settings must
        /// be sent to the writer again.
        /// </summary>
        public override void OnTabChecked()
        {
            this.Settings.HasSetWriter = false;
        }

        /// <summary>
        /// Unknown actions are ignored; the work runs synchronously and a completed task is
        /// returned.
        /// </summary>
        public Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            switch (message.sAction)
            {
                case "ShowInfo":
                    ShowInfo((string)message.sMessage);
                    break;
                case "UpdateWriterInfo":
                    // Rebuilds the writer list without the history lookup, so an existing
                    // selection is kept by name, ID or type.
                    UpdateWriterInfo(false, false);
                    break;
                case "UpdateComplexInfo":
                    UpdateComplexInfo();
                    break;
            }
            return Task.CompletedTask;
        }
    }
}

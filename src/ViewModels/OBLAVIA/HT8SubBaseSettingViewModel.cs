/*
 * Drives the settings view for one loaded 8-bit MCU file. It keeps the connected-writer list,
 * package and trim choices, checksum ranges and two child views (hex data and smart programming)
 * in step with the MCU info and writer parameter structs held by IC_Manager_Agent. Many methods
 * follow one pattern: fetch the MCU info from self.mcuInfoNBit.pInfo, change a field, and save it
 * back with UpdateMcuInfo. Selecting a writer fires OnDeviceChanged, which backs up and restores
 * parameters, rebuilds packages and trim, and loads the UI; UI edits flow back through
 * OnParamFieldValueChanged. PropertyChanged handlers are detached while the code sets properties
 * itself, so loaded values are not written back. ExecuteAction runs writer operations on a
 * background task after a firmware check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.ComponentModel;
using System.Dynamic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Syvadex.Util;

using Caliburn.Micro;

using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_8BIT;
using HOPE5000.Model;
using HOPE5000.Message;
using HOPE5000.ViewModels.OBLAVIA.Voice;

using HandyControl.Controls;

namespace HOPE5000.ViewModels.OBLAVIA
{
    /// <summary>
    /// Conducts the hex-data and smart-programming child views and handles MyActionMessage events
    /// from the aggregator it subscribes to in the constructor. Writer, package, trim and range
    /// state lives in the fields below, while the MCU and writer parameter data live outside this
    /// class and are reached through self.mcuInfoNBit.pInfo.
    /// </summary>
    public class HT8SubBaseSettingViewModel : ConductorViewModelBase, IHandle<MyActionMessage>
    {
        private SettingModel _Settings;
        private BindableCollection<PackageModel> _PackageCol;
        /// <summary>
        /// -1 means no package is selected; readers bounds-check it against PackageCol before
        /// indexing.
        /// </summary>
        private int _PackageSelectIndex = -1;
        private bool _HasData;
        private bool _HasBootloader;
        private bool _RangeIncludeBootloader;
        private int _FileIndex;
        /// <summary>
        /// -1 means no writer. GetSelectWriter returns null for it, and GetNewWriterInfo yields -1
        /// when no device is found.
        /// </summary>
        private int _WriterSelectIndex = -1;
        private BindableCollection<WriterInfoModel> _WriterList;
        private bool _Select3VProgramFlag;
        private bool _SupportWriterTrim;
        private BindableCollection<string> _WriterTrimList;
        /// <summary>
        /// -1 until a trim list is loaded. When the stored trim voltage is missing from a new list,
        /// the trim matching code reuses this value as the preferred index if it is still in range.
        /// </summary>
        private int _WriterTrimIndex = -1;
        private bool _SupportDIPCovert;
        /// <summary>
        /// Holds 1 or 0 as shown in the UI; OnDIPCovertChanged turns it into the boolean DIP_Covert
        /// param field, with 1 meaning true.
        /// </summary>
        private int _DIPCovert;

        /// <summary>
        /// The file entry this view edits. Its Settings and mcuInfoNBit.pInfo are shared with the
        /// child views created in the constructor. Clear sets it to null.
        /// </summary>
        private CheckFileInfoModel self;

        /// <summary>
        /// Entries built by UpdateChecksum. SelectRange follows whichever entry last reported
        /// IsSelected=true through OnRangeChanged.
        /// </summary>
        private ChecksumRangeCRCModel _SelectRange;
        private BindableCollection<ChecksumRangeCRCModel> _RangeList;

        public SettingModel Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }

        public int PackageSelectIndex
        {
            get { return _PackageSelectIndex; }
            set
            {
                // Unlike WriterSelectIndex, this notifies only on a real change. Setting the same
                // index again therefore does not reach OnParamFieldValueChanged, and the param
                // struct is not rewritten.
                if (_PackageSelectIndex != value)
                {
                    _PackageSelectIndex = value;
                    NotifyOfPropertyChange(() => PackageSelectIndex);
                }
            }
        }

        public BindableCollection<PackageModel> PackageCol
        {
            get { return _PackageCol; }
            set
            {
                _PackageCol = value;
                NotifyOfPropertyChange(() => PackageCol);
            }
        }

        public bool HasData
        {
            get { return _HasData; }
            set
            {
                _HasData = value;
                NotifyOfPropertyChange(() => HasData);
            }
        }

        public bool HasBootloader
        {
            get { return _HasBootloader; }
            set
            {
                _HasBootloader = value;
                NotifyOfPropertyChange(() => HasBootloader);
            }
        }

        public bool RangeIncludeBootloader
        {
            get { return _RangeIncludeBootloader; }
            set
            {
                _RangeIncludeBootloader = value;
                NotifyOfPropertyChange(() => RangeIncludeBootloader);
            }
        }

        public int WriterSelectIndex
        {
            get { return _WriterSelectIndex; }
            set
            {
                // There is no equality check here. Assigning the same index still raises the
                // notification, so UpdateWriterInfo always runs OnDeviceChanged, even when the
                // selected index is unchanged.
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
            }
        }

        public int FileIndex
        {
            get { return _FileIndex; }
            set
            {
                // A real change notifies OnParamFieldValueChanged, which writes the value as the
                // byte field FilePos.
                if (_FileIndex != value)
                {
                    _FileIndex = value;
                    NotifyOfPropertyChange(() => FileIndex);
                }
            }
        }

        public BindableCollection<WriterInfoModel> WriterList
        {
            get { return _WriterList; }
            set
            {
                _WriterList = value;
                NotifyOfPropertyChange(() => WriterList);
            }
        }

        public bool Select3VProgramFlag
        {
            get { return _Select3VProgramFlag; }
            set
            {
                _Select3VProgramFlag = value;
                NotifyOfPropertyChange(() => Select3VProgramFlag);
            }
        }

        public bool SupportWriterTrim
        {
            get { return _SupportWriterTrim; }
            set
            {
                _SupportWriterTrim = value;
                NotifyOfPropertyChange(() => SupportWriterTrim);
            }
        }

        public BindableCollection<string> WriterTrimList
        {
            get { return _WriterTrimList; }
            set
            {
                _WriterTrimList = value;
                NotifyOfPropertyChange(() => WriterTrimList);
            }
        }

        public int WriterTrimIndex
        {
            get { return _WriterTrimIndex; }
            set
            {
                _WriterTrimIndex = value;
                NotifyOfPropertyChange(() => WriterTrimIndex);
            }
        }

        public bool SupportDIPCovert
        {
            get { return _SupportDIPCovert; }
            set
            {
                _SupportDIPCovert = value;
                NotifyOfPropertyChange(() => SupportDIPCovert);
            }
        }

        public int DIPCovert
        {
            get { return _DIPCovert; }
            set
            {
                _DIPCovert = value;
                NotifyOfPropertyChange(() => DIPCovert);
            }
        }

        /// <summary>
        /// Read-only shortcut to the main window's active menu. CheckFW reads its IsUpdateFWNoTip
        /// flag to decide whether to prompt before a firmware update.
        /// </summary>
        private MenuViewModel menuViewModel
        {
            get { return MainViewModel.mainView.ActiveMenu; }
        }

        #region Subview for HexData and SmartProgramming
        /// <summary>
        /// Both child views are set once in the constructor: the Voice variants for PND files, the
        /// generic ones otherwise. Clear sets both to null, so they must not be used after Clear.
        /// </summary>
        public HOPE5000.ViewModels.OBLAVIA.HT8HexDataViewModelBase hexDataViewModel { get; private set; }

        public HOPE5000.ViewModels.OBLAVIA.HT8SmartProgrammingViewModelBase smartProgrammingViewModel { get; private set; }
        #endregion

        /// <summary>
        /// Picks the child view types by file type, subscribes this instance to the event
        /// aggregator and hooks the settings and current-device handlers. OnDeviceChanged,
        /// OnParamFieldValueChanged and OnDIPCovertChanged are attached later, by the methods that
        /// first refresh the properties they watch.
        /// </summary>
        public HT8SubBaseSettingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;
            if (Settings.FileType == emFileType.emPND_FileType)
            {
                hexDataViewModel = new ViewModels.OBLAVIA.Voice.HT8HexDataViewModel(self);
                smartProgrammingViewModel = new ViewModels.OBLAVIA.Voice.HT8SmartProgrammingViewModel(self);
            }
            else
            {
                hexDataViewModel = new HexDataViewModel(self);
                smartProgrammingViewModel = new SmartProgrammingViewModel(self);
            }

            // Only Unsubscribe undoes this subscription; Clear does not touch the aggregator.
            IoC.Get<IEventAggregator>().Subscribe(this);
            Settings.PropertyChanged += OnSettingChanged;
            this.PropertyChanged += OnCurrentDeviceChanged;
        }

        ~HT8SubBaseSettingViewModel()
        {
            // Logs on finalization whether Parent is still set; no cleanup happens here.
            Console.WriteLine("~HT8SubBaseSettingViewModel, parent is null= {0}", Parent == null);
        }

        public void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the hex data colour in step with the download state. Every HasDownload
            // notification from Settings recolours it: blue when downloaded, red otherwise.
            if (e.PropertyName == "HasDownload")
            {
                this.UpdateHexDataColor(this.Settings.HasDownload);
            }
        }

        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // CurrentDeviceName is set by OnDeviceChanged. A newly chosen writer has not received
            // the file, so the download flag is reset, which in turn recolours the hex data
            // through OnSettingChanged.
            if (e.PropertyName == "CurrentDeviceName")
            {
                Settings.HasDownload = false;
                Console.WriteLine("OnCurrentDeviceChanged...");
            }
        }

        /// <summary>
        /// Tears the view down in order. First it detaches the device, parameter, current-device
        /// and settings handlers; removing a handler that was never attached is harmless in C#.
        /// Then it clears and detaches both child views, deactivates and closes the active item,
        /// and drops its references. Afterwards self and Settings are null, so no other method may
        /// be called.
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

            this.DeactivateItem(this.ActiveItem, true);
            this.ActiveItem = null;
            if (this.Items != null && this.Items.Count > 0)
            {
                this.Items.Clear();
            }
            self = null;
            Settings = null;
            WriterList = null; ;
            PackageCol = null;
        }

        public override void Unsubscribe()
        {
            IoC.Get<IEventAggregator>().Unsubscribe(this);
        }

        public override WriterInfoModel GetSelectWriter()
        {
            // Reads the index and the list into locals once, so the bounds check and the lookup
            // see the same values. Returns null when nothing valid is selected, including the -1
            // default.
            int sel = WriterSelectIndex;
            BindableCollection<WriterInfoModel> tmp = WriterList;
            if (tmp != null && sel >= 0 && sel < tmp.Count)
            {
                return tmp[sel];
            }
            return null;
        }

        #region Update INFO
        public override void UpdateMCUInfo()
        {
            // Refreshes everything derived from the MCU info: name, bootloader flags, driver text,
            // writer list and checksum ranges. The child views are refreshed at the end even when
            // the MCU info cannot be read.
            MCU = self.mcuInfoNBit.mcuName;

            object tmpInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null && tmpInfo is MCU_Info_8Bit)
            {
                MCU_Info_8Bit mcu_Info = (MCU_Info_8Bit)tmpInfo;
                if (mcu_Info.FileType == emFileType.emPND_FileType)
                {
                    FileIndex = 0; //select "Voice" tab in ui
                }

                HasBootloader = mcu_Info.OptionalItems.HasBootloader;
                RangeIncludeBootloader = mcu_Info.OptionInfo.RangeIncludeBootloader;

                // Underscores become hyphens for display; for example, a driver version "1_2_3"
                // shows as "1-2-3".
                DRV = mcu_Info.DriverVersion.Replace('_', '-');

                // loadHistory is true here, so when no writer is selected yet, GetNewWriterInfo
                // picks the first device whose type appears in HistoryDeviceSelectionList.
                UpdateWriterInfo(false, true);
                UpdateChecksum();
            }

            hexDataViewModel.UpdateMCUData(false);
            smartProgrammingViewModel.UpdateSmartInfo();
        }

        /// <summary>
        /// Pushes the RangeIncludeBootloader checkbox into the MCU info only when the device has a
        /// bootloader and the value actually differs. It then rebuilds the range list, so the
        /// labels gain or lose " (Include Bootloader)" and the sums are recalculated.
        /// </summary>
        public void BootloaderChange()
        {
            if (HasBootloader)
            {
                object tmpInfo = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null && tmpInfo is MCU_Info_8Bit)
                {
                    MCU_Info_8Bit mcu_Info = (MCU_Info_8Bit)tmpInfo;
                    if (!mcu_Info.OptionInfo.RangeIncludeBootloader.Equals(RangeIncludeBootloader))
                    {
                        mcu_Info.OptionInfo.RangeIncludeBootloader = RangeIncludeBootloader;
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu_Info);
                        UpdateChecksum(false);
                    }
                }
            }
        }
        #endregion

        public ChecksumRangeCRCModel SelectRange
        {
            get { return _SelectRange; }
            set
            {
                _SelectRange = value;
                NotifyOfPropertyChange(() => SelectRange);
            }
        }

        public BindableCollection<ChecksumRangeCRCModel> RangeList
        {
            get { return _RangeList; }
            set
            {
                _RangeList = value;
                NotifyOfPropertyChange(() => RangeList);
            }
        }

        #region actions

        /// <summary>
        /// Forces the EnableCheckProgramRom entry of SmartOtherSetting to 0 and saves the MCU info.
        /// Spaces are removed and the list is rebuilt with a trailing comma: "A,
        /// EnableCheckProgramRom=1 ,B" becomes "A,EnableCheckProgramRom=0,B,". If the setting is
        /// empty or no entry starts with that key, the string is written back unchanged.
        /// </summary>
        public void UpdateCheckProgramFlag()
        {
            object tmpInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null && tmpInfo is MCU_Info_8Bit)
            {
                MCU_Info_8Bit mcu_Info = (MCU_Info_8Bit)tmpInfo;

                string newSmartSetting = mcu_Info.SmartInfo.SmartOtherSetting;
                if (!string.IsNullOrEmpty(mcu_Info.SmartInfo.SmartOtherSetting))
                {
                    // RemoveEmptyEntries drops empty items, so "A,,EnableCheckProgramRom=1" is
                    // rebuilt as "A,EnableCheckProgramRom=0,".
                    string[] setArr = mcu_Info.SmartInfo.SmartOtherSetting.Replace(" ", "").Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries);
                    int idx = setArr.IndexOf(str => str.StartsWith("EnableCheckProgramRom"));
                    if (idx >= 0)
                    {
                        newSmartSetting = "";
                        for (int i = 0; i < setArr.Count(); i++)
                        {
                            if (i == idx)
                            {
                                newSmartSetting += string.Format("EnableCheckProgramRom={0}", "0");
                                newSmartSetting += ",";
                            }
                            else
                            {
                                newSmartSetting += setArr[i];
                                newSmartSetting += ",";
                            }
                        }
                    }
                }
                mcu_Info.SmartInfo.SmartOtherSetting = newSmartSetting;
                IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu_Info);
            }
        }
    
        /// <summary>
        /// Builds one checksum entry per calculation range. For each range it sets CalcuteRange,
        /// saves the MCU info and reads back CheckSum and VerifyCode. Afterwards it reselects the
        /// previously selected range by name, or the last entry if that name is gone.
        /// </summary>
        public void UpdateChecksum(bool selectAllRom = true)
        {
            object tmpInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null && tmpInfo is MCU_Info_8Bit)
            {
                MCU_Info_8Bit mcu_Info = (MCU_Info_8Bit)tmpInfo;

                string[] arrName = { "Program", "Program+Option", "Program+Option+Data" };
                emCalRange_8Bit[] arrRange = { emCalRange_8Bit.emProgram_8Bit, emCalRange_8Bit.emProgramAndOption_8Bit, emCalRange_8Bit.emProgramAndOptionAndData_8Bit };
                HasData = mcu_Info.DataInfo.HasData;
                bool HasVoice = mcu_Info.DataInfo.HasVoice;
                // Only the third label changes. Data takes precedence over voice, and the Emulated
                // EEPROM suffix applies only when data is present.
                if (HasData)
                {
                    if (mcu_Info.OptionalItems.EmulatedData)
                    {
                        arrName[arrName.Length - 1] = "Program+Option+Data(Emulated EEPROM)";
                    }
                }
                else if (HasVoice)
                {
                    arrName[arrName.Length - 1] = "Program+Option+Voice";
                }

                // Gives two entries without data or voice and three with either. For example,
                // HasData false and HasVoice true gives Program, Program+Option and
                // Program+Option+Voice.
                int size = (HasData || HasVoice) ? arrName.Length : arrName.Length - 1;
                string extStr = mcu_Info.OptionalItems.HasBootloader && mcu_Info.OptionInfo.RangeIncludeBootloader ? " (Include Bootloader)" : "";
                // Each value is shown as four hex digits plus H. For example, checksum 0x1A2B
                // gives "1A2BH", or "1A2BH (Include Bootloader)" when the bootloader is included
                // in the range.
                string format = "{0}H" + extStr;

                BindableCollection<ChecksumRangeCRCModel> newModels = new BindableCollection<ChecksumRangeCRCModel>();

                int selCal = 0;

                // For MTP/OTP files with ProgrammingIndex 21, the loop starts at the last range,
                // so only one entry is built; with size 3, selCal starts at 2.
                if ((mcu_Info.FileType == emFileType.emMTP_FileType || mcu_Info.FileType == emFileType.emOTP_FileType) && mcu_Info.OptionalItems.ProgrammingIndex == 21) //MTP/OTP+Bllock
                {
                    selCal = size - 1;
                }

                while (selCal < size)
                {
                    // The range is written into the MCU info before the sums are read, so each
                    // entry's values belong to its own range. The loop leaves CalcuteRange at the
                    // last range built until the selection below syncs it.
                    mcu_Info.OptionInfo.CalcuteRange = arrRange[selCal];
                    IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu_Info);

                    ChecksumRangeCRCModel range = new ChecksumRangeCRCModel();
                    range.Name = arrName[selCal];
                    range.CalRange8bit = arrRange[selCal];
                    range.Checksum = mcu_Info.OptionInfo.CheckSum;
                    range.VerifyCode = mcu_Info.OptionInfo.VerifyCode;
                    range.StrChecksum = string.Format(format, mcu_Info.OptionInfo.CheckSum.ToString("X4"));
                    range.StrVerifyCode = string.Format(format, mcu_Info.OptionInfo.VerifyCode.ToString("X4"));
                    // Handlers are attached before IsSelected is set below, so selecting an entry
                    // reaches OnRangeChanged.
                    range.PropertyChanged += OnRangeChanged;
                    newModels.Add(range);

                    selCal++;
                }

                // Old entries are detached first, so discarded models can no longer change
                // SelectRange.
                if (RangeList != null && RangeList.Count > 0)
                {
                    foreach (var item in RangeList)
                    {
                        item.PropertyChanged -= OnRangeChanged;
                    }
                }

                RangeList = newModels;

                if (RangeList.Count > 0)
                {
                    int index = -1;
                    // The selection is kept by name across rebuilds. For example, if
                    // "Program+Option" was selected it is selected again; otherwise the last entry
                    // is.
                    if (SelectRange != null && !string.IsNullOrEmpty(SelectRange.Name))
                    {
                        index = RangeList.IndexOf(m => m.Name == SelectRange.Name);
                    }
                    if (index < 0)
                    {
                        index = RangeList.Count - 1;
                    }
                    // OnRangeChanged, attached above, reacts to this IsSelected change by setting
                    // SelectRange and writing this range's CalcuteRange back into the MCU info.
                    RangeList[index].IsSelected = true;
                }
                else
                {
                    SelectRange = null;
                }
            }
        }

        /// <summary>
        /// Ignores deselection events. For a newly selected range, it records SelectRange and
        /// writes the range into the MCU info only when it differs, which avoids a needless
        /// UpdateMcuInfo call.
        /// </summary>
        public void OnRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                ChecksumRangeCRCModel range = sender as ChecksumRangeCRCModel;
                if (range != null && range.IsSelected)
                {
                    SelectRange = range;

                    object tmpInfo = null;
                    if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null && tmpInfo is MCU_Info_8Bit)
                    {
                        MCU_Info_8Bit mcu_Info = (MCU_Info_8Bit)tmpInfo;
                        if (mcu_Info.OptionInfo.CalcuteRange != SelectRange.CalRange8bit)
                        {
                            mcu_Info.OptionInfo.CalcuteRange = SelectRange.CalRange8bit;
                            IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu_Info);
                        }
                    }
                    Settings.HasDownload = false; //Different range has different result, so we need to redownload for any change
                    // OnTabChecked clears HasSetWriter, so the smart settings must also be set to
                    // the writer again.
                    OnTabChecked();
                }
            }
        }

        /// <summary>
        /// Re-reads the package and trim choices after the option data changed, keeping the current
        /// package selection where possible. OnDeviceChanged and OnParamFieldValueChanged are
        /// detached while PackageSelectIndex and the trim properties are set, so these UI updates
        /// are not written back into the param struct; both are attached again at the end. Returns
        /// early when there is no valid current package.
        /// </summary>
        public void ModifyOptionToUpdatePackagesAndTrim()
        {
            Console.WriteLine("ModifyOptionToUpdatePackages...");
            if (PackageCol == null || PackageCol.Count == 0 || PackageSelectIndex < 0 || PackageSelectIndex >= PackageCol.Count)
            {
                return;
            }
            string sel = PackageCol[PackageSelectIndex].Package;
            bool isPND = Settings.FileType == emFileType.emPND_FileType;
            object tmpInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null && tmpInfo is MCU_Info_8Bit)
            {
                MCU_Info_8Bit mcu_Info = (MCU_Info_8Bit)tmpInfo;
                List<string> newPacks = IC_Manager_Agent.GetSupportPackages(mcu_Info);
                this.PropertyChanged -= OnDeviceChanged;
                this.PropertyChanged -= OnParamFieldValueChanged;

                int idx = -1;
                if (newPacks.Count > 0)
                {
                    // The package list is rebuilt only when the names change. With the same
                    // names, the existing models are kept and only the selection is recomputed.
                    if (newPacks.Count != PackageCol.Count || !newPacks.SequenceEqual(PackageCol.Select(m => m.Package)))
                    {
                        BindableCollection<PackageModel> tmp = new BindableCollection<PackageModel>();
                        foreach (string pack in newPacks)
                        {
                            tmp.Add(new PackageModel { Package = pack, Image = WriterInfoModel.GetPackageImage(pack, self.mcuInfoNBit.pInfo.InfoType, this.MCU, isPND, CurrentDeviceName) });
                        }
                        PackageCol = tmp;
                    }
                    // A plain name match works for non-ICP packages. ICP names carry a voltage
                    // suffix that may no longer match the option data.
                    idx = PackageCol.IndexOf(m => m.Package == sel);
                    if (sel.StartsWith("ICP"))
                    {
                        // The old suffix is dropped and the current one appended. For example,
                        // "ICP 5V" with Open3vProgrammingFlag now set becomes "ICP", a space, and
                        // ProgramVolt3V in upper case. Without 3V support, the bare prefix is
                        // searched.
                        sel = sel.Split(' ')[0];
                        string vol = "";
                        if (mcu_Info.OptionalItems.Support3V_ProgramForICP)
                        {
                            vol = mcu_Info.OptionInfo.Open3vProgrammingFlag ? mcu_Info.OptionalItems.ProgramVolt3V : mcu_Info.OptionalItems.ProgramVolt5V;
                            vol = vol.Trim().ToUpper();
                        }
                        if (!string.IsNullOrEmpty(vol))
                        {
                            sel = sel + " " + vol;
                        }

                        idx = PackageCol.IndexOf(m => m.Package == sel);
                    }
                    // A failed match is still assigned as -1, leaving no package selected.
                    if (idx < 0)
                    {
                        Console.WriteLine("ModifyOptionToUpdatePackages error...");
                    }
                    PackageSelectIndex = idx;
                }

                //update trim respond to Option
                BindableCollection<string> tmpTrimList = null;
                if (mcu_Info.OptionalItems.SupportWriterTrim)
                {
                    // Open3vTrimFlag decides which voltage list applies. The list is comma
                    // separated, and empty items are dropped.
                    string trimVol = mcu_Info.OptionInfo.Open3vTrimFlag ? mcu_Info.OptionalItems.TrimVolt3V : mcu_Info.OptionalItems.TrimVolt5V;
                    string[] arrTrimVol = trimVol.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    tmpTrimList = new BindableCollection<string>(arrTrimVol);
                }
                SupportWriterTrim = tmpTrimList != null && tmpTrimList.Count > 0;

                object paramObj = null;
                if (IC_Manager_Agent.GetWriterParam(mcu_Info, ref paramObj) && paramObj != null)
                {
                    ushort trimVDD = 0;
                    // The trim selection is synced only when the param struct has a readable
                    // TrimRC_VDD field.
                    if (Tool.GetFieldValue<object, ushort>(paramObj, "TrimRC_VDD", ref trimVDD))
                    {
                        if (SupportWriterTrim)
                        {
                            idx = -1;
                            List<ushort> tmpTrimIntList = new List<ushort>();
                            for (int i = 0; i < tmpTrimList.Count; i++)
                            {
                                ushort trimInt = IC_Manager_Agent.TrimVolStrTovalue(tmpTrimList[i]);
                                tmpTrimIntList.Add(trimInt);
                                if (trimVDD == trimInt)
                                {
                                    idx = i;
                                }
                            }
                            // If the stored value is not in the list, the previous WriterTrimIndex
                            // is reused when still in range, otherwise 0. For example, a new
                            // two-entry list with WriterTrimIndex 2 falls back to 0. The chosen
                            // value is written back into the param struct.
                            if (idx < 0)
                            {
                                idx = WriterTrimIndex >= 0 && tmpTrimIntList.Count > WriterTrimIndex ? WriterTrimIndex : 0;
                                trimVDD = tmpTrimIntList[idx];
                                Tool.TryUpdateFieldValue(paramObj, "TrimRC_VDD", trimVDD);
                                IC_Manager_Agent.UpdateWriterParam(ref tmpInfo, paramObj);
                            }
                            WriterTrimList = tmpTrimList;
                            WriterTrimIndex = idx;
                        }
                        else if (trimVDD != 0) //clear trim info
                        {
                            // Trim is no longer offered, so a nonzero stored TrimRC_VDD is reset
                            // to 0.
                            Tool.TryUpdateFieldValue(paramObj, "TrimRC_VDD", (ushort)0);
                            IC_Manager_Agent.UpdateWriterParam(ref tmpInfo, paramObj);
                        }
                    }
                }

                this.PropertyChanged += OnDeviceChanged;
                this.PropertyChanged += OnParamFieldValueChanged;
            }
        }

        /// <summary>
        /// Writes one UI value into the named field of the writer param struct and saves both
        /// structs. An empty name or a null value does nothing; callers use this to pass over
        /// unrelated properties. Any real write clears HasDownload first.
        /// </summary>
        private void UpdataParamFieldValueToStruct(string name, object val)
        {
            if (!string.IsNullOrEmpty(name) && val != null)
            {
                Settings.HasDownload = false; //Modify option need reDownload
                object update = val;
                object tmpInfo = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null)
                {
                    object paramObj = null;
                    if (IC_Manager_Agent.GetWriterParam(tmpInfo, ref paramObj) && paramObj != null)
                    {
                        //optionToParam will update field "Open3vProgrammingFlag" automatically, update to MCU INFO to keep these two struct consisitent 
                        bool needUpdate = false;
                        if ("UserSelectProgrammingPackage" == name)
                        {
                            string pack = (string)val;
                            string[] arr = pack.Split(new char[] { ' ' });
                            // ICP packages come from the UI with a voltage suffix, such as "ICP
                            // 3V". The suffix sets Open3vProgrammingFlag by comparison with
                            // ProgramVolt3V in upper case, and only "ICP" is stored in the field.
                            // A name that does not split into exactly two parts is stored as is.
                            if (pack.StartsWith("ICP") && arr.Length == 2 && tmpInfo is MCU_Info_8Bit)
                            {
                                MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)tmpInfo;
                                mcuInfo.OptionInfo.Open3vProgrammingFlag = (arr[1] == mcuInfo.OptionalItems.ProgramVolt3V.Trim().ToUpper());
                                update = arr[0];
                                tmpInfo = mcuInfo;
                                needUpdate = true;
                            }
                        }

                        // needUpdate forces the save even if the field write reports no change, so
                        // a change of the 3V flag still reaches the MCU info. UpdateWriterParam
                        // runs before UpdateMcuInfo, so the saved info carries the edited param
                        // struct.
                        if (Tool.TryUpdateFieldValueEx(paramObj, name, update) || needUpdate)
                        {
                            IC_Manager_Agent.UpdateWriterParam(ref tmpInfo, paramObj);
                            IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref tmpInfo);
                            Console.WriteLine("OnParamFieldValueChanged-->UpdateWriterParam, {0}={1}", name, val.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This handler is attached to this view's PropertyChanged, so it sees every property. Only
        /// DIPCovert, when DIP is supported, produces a field name; every other change ends in a
        /// call that does nothing.
        /// </summary>
        public void OnDIPCovertChanged(object sender, PropertyChangedEventArgs e)
        {
            string name = "";
            object val = null;
            if (e.PropertyName == "DIPCovert")
            {
                if (SupportDIPCovert)
                {
                    name = "DIP_Covert";
                    val = DIPCovert == 1;
                }
            }
            UpdataParamFieldValueToStruct(name, val);
        }

        /// <summary>
        /// Maps a changed UI property to a param field. PackageSelectIndex, FileIndex and
        /// WriterTrimIndex come from this view; BuzzerSelectIndex and DetectVDDIndex come from
        /// Settings, because the handler is attached to both. Unmatched or out-of-range cases leave
        /// name empty, so the struct is not touched.
        /// </summary>
        public void OnParamFieldValueChanged(object sender, PropertyChangedEventArgs e)
        {
            string name = "";
            object val = null;
            if (e.PropertyName == "PackageSelectIndex")
            {
                if (PackageCol != null && PackageSelectIndex >= 0 && PackageCol.Count > PackageSelectIndex)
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
                if (SupportWriterTrim && WriterTrimList != null && WriterTrimIndex >= 0 && WriterTrimList.Count > WriterTrimIndex)
                {
                    name = "TrimRC_VDD";
                    // The trim string is converted to the numeric value stored in TrimRC_VDD, the
                    // same conversion used when matching the stored value.
                    val = IC_Manager_Agent.TrimVolStrTovalue(WriterTrimList[WriterTrimIndex]);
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
                // Index 0 in the UI means VDD detection is off, so NoDetectVDD is true.
                val = Settings.DetectVDDIndex == 0 ? true : false;
            }

            UpdataParamFieldValueToStruct(name, val);

            // A package change can change DIP support and, for ICP voltage variants, the option
            // data. Both are therefore refreshed after the struct has been written.
            if ("UserSelectProgrammingPackage" == name) //update DIPCovert
            {
                UpdataDIPCovertToUI();

                int idx = PackageCol.IndexOf(m => m.Package.StartsWith("ICP") && m.Package.Split(' ').Length == 2);
                if (idx >= 0)
                {
                    // With a null map, UpdateOptionROM fetches the option ROM through
                    // HandleROMData and refreshes the hex view only if the bytes changed.
                    UpdateOptionROM(null);
                }
            }
        }

        /// <summary>
        /// Loads DIP support and the stored DIP_Covert value into the UI. Without packages, support
        /// is off and DIPCovert keeps its old value. OnDIPCovertChanged is detached while DIPCovert
        /// is set, so loading does not write back, and this method is also where that handler gets
        /// attached.
        /// </summary>
        private void UpdataDIPCovertToUI()
        {
            bool supportDIPCovert = false;
            bool DIP_Covert = false;
            if (HasPackage)
            {
                object tmpInfo = null, paramObj = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo) && tmpInfo != null && tmpInfo is MCU_Info_8Bit)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)tmpInfo;
                    supportDIPCovert = mcuInfo.OptionalItems.SupportDIP_Covert;
                    if (supportDIPCovert && IC_Manager_Agent.GetWriterParam(mcuInfo, ref paramObj) && paramObj != null)
                    {
                        Tool.GetFieldValue(paramObj, "DIP_Covert", ref DIP_Covert);
                    }
                }
            }
            SupportDIPCovert = !HasPackage ? false : supportDIPCovert;

            this.PropertyChanged -= OnDIPCovertChanged;
            if (SupportDIPCovert)
            {
                DIPCovert = DIP_Covert ? 1 : 0;
            }
            this.PropertyChanged += OnDIPCovertChanged;
        }

        /// <summary>
        /// Runs whenever WriterSelectIndex is set. It derives the writer's capabilities into
        /// Settings and backs up the current param struct under its ParameterType. If the MCU
        /// info's DeviceType differs from the new writer's type, it switches the type, restores
        /// saved params for the new type, and loads packages, trim, buzzer, file position and VDD
        /// options into the UI. With no writer, names are empty and the type is 0.
        /// </summary>
        public void OnDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WriterSelectIndex")
            {
                Console.WriteLine("WriterSelectIndex changed...");
                var selWriterModel = GetSelectWriter();
                bool isWriterPro = selWriterModel != null;
                bool isWriterPro_old = false;
                CurrentDeviceName = isWriterPro ? selWriterModel.Name : "";
                FW = isWriterPro ? Writer_Manager_Agent.GetWriterFW(selWriterModel.writerStruct) : "";
                WriterIDStr = isWriterPro ? Writer_Manager_Agent.GetWriterIDStr(selWriterModel.writerStruct) : "";

                DeviceEnumType type = (DeviceEnumType)(isWriterPro ? (int)selWriterModel.writerStruct.DeviceType : 0);
                
                // FirmwareMode 1 or 4 counts as bootloader here. Flash reset and document
                // management are offered only for the listed writer types while in that mode, and
                // for em_GangWriter00_8 only with a firmware major version above 4.
                bool bootloader = (isWriterPro && (selWriterModel.writerStruct.FirmwareMode == 1 || selWriterModel.writerStruct.FirmwareMode == 4)) ? true : false;
                
                Settings.HasWriterConnect = isWriterPro;
                Settings.HasBuzzer = (type == DeviceEnumType.em_eWriterPro || type == DeviceEnumType.em_eWriterPro_RF);
                Settings.IsBootloaderSate = isWriterPro ? selWriterModel.writerStruct.DeviceSubType == DeviceEnumSubType.em_Bootloader : false;
                Settings.HasResetWriterFlash =
                   (type == DeviceEnumType.em_eWriterPro2_8 ||
                   type == DeviceEnumType.em_eWriterPro2_32 ||
                   (type == DeviceEnumType.em_GangWriter00_8 && selWriterModel.writerStruct.FirmwareMajorVersion > 4) ||
                   type == DeviceEnumType.em_GangWriter00_32)
                   ? bootloader : false;
                Settings.CanManageDoc = (type == DeviceEnumType.em_eWriterPro2_8 ||
                                         type == DeviceEnumType.em_eWriterPro2_32 ||
                                        (type == DeviceEnumType.em_GangWriter00_8 && selWriterModel.writerStruct.FirmwareMajorVersion > 4) ||
                                         type == DeviceEnumType.em_GangWriter00_32)
                    ? bootloader : false;
                
                Settings.HasSimplyLCM = Settings.HasBuzzer;

                // Types are matched by name prefix, so any type whose name starts with
                // em_eWriterPro, such as em_eWriterPro_RF or em_eWriterPro2_8, supports VDD
                // detection.
                Settings.SupportDetectVDD = (type.ToString().StartsWith(DeviceEnumType.em_eWriterPro.ToString()));
                Settings.SupportAutoSetting = (type.ToString().StartsWith(DeviceEnumType.em_eWriterPro.ToString()) || type.ToString().StartsWith(DeviceEnumType.em_eLinkPro2.ToString()));
                // A writer change always requires the smart settings to be checked again before
                // the next action.
                smartProgrammingViewModel.IsNeedCheckSmartSetting = true;
                object mcuInfo = null;
                object paramObj = null;
                string SW_Version = "";
                bool hasPackage = false;
                bool Need_Timing_Change = false, Support_3V_ProgramForICP = false, Open_3v_Flag = false;
                string vol3v = "", vol5v = "";
                emParamType paramType = emParamType.emNoneParam;
                List<string> tmpPackage = null;
                BindableCollection<string> trimList = null;

                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcuInfo) && mcuInfo != null && mcuInfo is MCU_Info_8Bit)
                {
                    MCU_Info_8Bit tmpMcuInfo = (MCU_Info_8Bit)mcuInfo;

                    // Before the device type changes, the current param struct is saved under the
                    // current ParameterType together with the effective 3V flag, replacing any
                    // older entry for that type.
                    if (tmpMcuInfo.ParameterType != emParamType.emNoneParam)
                    {
                        object tmpParamerStruct = null;
                        if (IC_Manager_Agent.GetWriterParam(tmpMcuInfo, ref tmpParamerStruct))
                        {
                            //parameter backup
                            var paramMap = Settings.WriterParamBackupMap;
                            bool open_3v = tmpMcuInfo.OptionalItems.Support3V_ProgramForICP && tmpMcuInfo.OptionInfo.Open3vProgrammingFlag;
                            var oldParam = new WriterParamBackupModel(tmpMcuInfo.ParameterType, tmpParamerStruct, open_3v);
                            if (paramMap.ContainsKey(tmpMcuInfo.ParameterType))
                            {
                                paramMap[tmpMcuInfo.ParameterType] = oldParam;
                            }
                            else
                            {
                                paramMap.Add(tmpMcuInfo.ParameterType, oldParam);
                            }
                        }
                    }
                    // isWriterPro_old is true when the stored DeviceType differs from the selected
                    // writer's type. Only then is the MCU info switched and the UI reloaded from
                    // the param struct.
                    isWriterPro_old = (tmpMcuInfo.DeviceType == type) ? false : true;

                    if (isWriterPro_old)
                    {
                        tmpMcuInfo.DeviceType = type;
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref tmpMcuInfo);
                    }
                    // ParameterType is read again after UpdateMcuInfo, so when the switch changes
                    // it, the lookup finds the new type's backup. A backup from this session wins
                    // over WriterParamHistoryMap, which is keyed by the type name as a string.
                    // Switching from writer A to B and back to A thus restores A's saved values.
                    if (isWriterPro_old && tmpMcuInfo.DeviceType != DeviceEnumType.em_NoDevice && IC_Manager_Agent.GetWriterParam(tmpMcuInfo, ref paramObj))
                    {
                        //param changed from one to another while writer was not disconnected with mcu
                        #region parameter restore
                        if (Settings.WriterParamBackupMap.ContainsKey(tmpMcuInfo.ParameterType))
                        {
                            var backupModel = Settings.WriterParamBackupMap[tmpMcuInfo.ParameterType];
                            Tool.TryCopyFiledsValue(backupModel.ParamStructObj, paramObj, "SW_Version", "SubParamType", "Param");
                            if (tmpMcuInfo.OptionalItems.Support3V_ProgramForICP)
                            {
                                tmpMcuInfo.OptionInfo.Open3vProgrammingFlag = backupModel.Open3vProgrammingFlag;
                            }
                        }
                        else //search history datas
                        {
                            string key = tmpMcuInfo.ParameterType.ToString();
                            if (Settings.WriterParamHistoryMap.ContainsKey(key))
                            {
                                var backupModel = Settings.WriterParamHistoryMap[key];
                                Tool.TryCopyFiledsValue(backupModel, paramObj, null);
                                if (tmpMcuInfo.OptionalItems.Support3V_ProgramForICP)
                                {
                                    tmpMcuInfo.OptionInfo.Open3vProgrammingFlag = backupModel.Open3vProgrammingFlag;
                                }
                            }
                        }
                        #endregion end parameter restore
                    }

                    // Package, 3V and trim data are captured into locals while the MCU info is at
                    // hand. When the MCU info cannot be read, they stay empty and no packages are
                    // shown.
                    paramType = tmpMcuInfo.ParameterType;
                    #region package
                    tmpPackage = IC_Manager_Agent.GetSupportPackages(tmpMcuInfo);
                    //update support 3v program info
                    Support_3V_ProgramForICP = tmpMcuInfo.OptionalItems.Support3V_ProgramForICP;
                    Open_3v_Flag = tmpMcuInfo.OptionInfo.Open3vProgrammingFlag;
                    vol3v = tmpMcuInfo.OptionalItems.ProgramVolt3V.Trim().ToUpper();
                    vol5v = tmpMcuInfo.OptionalItems.ProgramVolt5V.Trim().ToUpper();
                    #endregion end package
                    #region trim
                    if (tmpMcuInfo.OptionalItems.SupportWriterTrim)
                    {
                        string trimVol = tmpMcuInfo.OptionInfo.Open3vTrimFlag ? tmpMcuInfo.OptionalItems.TrimVolt3V : tmpMcuInfo.OptionalItems.TrimVolt5V;
                        string[] arrTrimVol = trimVol.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        trimList = new BindableCollection<string>(arrTrimVol);
                    }
                    #endregion end trim
                    #region version
                    SW_Version = BaseSettingViewModel.GetSWVersionStr(tmpMcuInfo.ParameterType);                     
                    #endregion end version recover
                    mcuInfo = tmpMcuInfo;
                }

                // HasPackage is false without a writer even if the MCU lists packages. This also
                // hides trim and, through UpdataDIPCovertToUI, DIP support.
                hasPackage = tmpPackage != null && tmpPackage.Count > 0;
                HasPackage = isWriterPro? hasPackage : false;
                SupportWriterTrim = HasPackage && trimList != null && trimList.Count > 0;
                bool isIMD = (HasPackage && Settings.FileType == emFileType.emPND_FileType);
                bool hasParam = (paramObj != null);
                // Counter use and the file position option are tied to specific param types.
                Settings.canUseCounter = paramType == emParamType.emeWriterPro2Param || paramType == emParamType.emElinkPro2Param;
                HasFilePos = paramType == emParamType.emeWriterPro2Param;

                //Transfer struct info to view;
                this.PropertyChanged -= OnParamFieldValueChanged;
                // Detached so that setting PackageSelectIndex, FileIndex, WriterTrimIndex,
                // BuzzerSelectIndex and DetectVDDIndex below does not write back into the struct
                // being read.
                Settings.PropertyChanged -= OnParamFieldValueChanged;                             

                if (isWriterPro_old)
                {
                    #region Option Parameter class
                    if (hasParam)
                    {
                        ushort trimVDD = 0;
                        if (Tool.GetFieldValue<object, ushort>(paramObj, "TrimRC_VDD", ref trimVDD) && trimVDD != 0 && !SupportWriterTrim) //trim no support by package, clear afer writer changed
                        {
                            Tool.TryUpdateFieldValue(paramObj, "TrimRC_VDD", (ushort)0);
                        }

                        // ctl starts at 0x02 and is replaced by the BuzzerControl field value. The
                        // same byte is reset to 0 before FilePos is read.
                        byte ctl = 0x02;
                        if (Settings.HasBuzzer)
                        {
                            Tool.GetFieldValue(paramObj, "BuzzerControl", ref ctl);
                            Settings.BuzzerSelectIndex = ctl;
                        }

                        if (HasFilePos)
                        {
                            ctl = 0;
                            Tool.GetFieldValue(paramObj, "FilePos", ref ctl);
                            FileIndex = ctl;
                        }

                        //VDD
                        if (Settings.SupportDetectVDD)
                        {
                            bool nodectVDD = false;
                            Tool.GetFieldValue(paramObj, "NoDetectVDD", ref nodectVDD);
                            Settings.DetectVDDIndex = nodectVDD ? 0 : 1;
                        }

                        // The version string for the new param type is stored in the struct before
                        // it is saved below.
                        Tool.TryUpdateFieldValue(paramObj, "SW_Version", SW_Version);

                        if (hasPackage)
                        {
                            int idx = -1;
                            string paramPack = "";
                            Tool.GetFieldValue(paramObj, "UserSelectProgrammingPackage", ref paramPack);
                            string vol = "";

                            // The stored package lacks the voltage suffix shown in the list, so
                            // the name is rebuilt for the search. For example, a stored "ICP" with
                            // Open_3v_Flag set and vol3v "3V" is searched as "ICP 3V". A non-ICP
                            // package is searched unchanged.
                            if (Support_3V_ProgramForICP) //support 3v programming
                            {
                                vol = Open_3v_Flag ? vol3v : vol5v; //corelate to param voltage
                            }
                            if (!string.IsNullOrEmpty(vol))
                            {
                                vol = " " + vol;//appending parameter "3v" or "5v"
                                if (paramPack.StartsWith("ICP"))
                                {
                                    paramPack += vol;
                                }
                            }

                            idx = tmpPackage.IndexOf(s => s == paramPack);
                            // The fallback order is "ICP(e-CON12C)" plus the current suffix, then
                            // "ICP" plus it, then the first package. The chosen name without its
                            // suffix is written back, so the struct matches the UI selection.
                            if (idx < 0) //ICP corelate to "Open_3v"
                            {
                                idx = tmpPackage.IndexOf(s => s == ("ICP(e-CON12C)" + vol)); // 3v/5v may has changed
                                if (idx < 0)
                                {
                                    idx = tmpPackage.IndexOf(s => s == ("ICP" + vol));
                                }
                                if (idx < 0)
                                {
                                    idx = 0; //maybe structure has some exception, set to default 0
                                }
                                paramPack = tmpPackage[idx].Split(' ')[0];
                                Tool.TryUpdateFieldValue(paramObj, "UserSelectProgrammingPackage", paramPack); //save to struct
                            }

                            // The package list is always rebuilt here, whereas
                            // ModifyOptionToUpdatePackagesAndTrim keeps it when the names match.
                            // The images depend on whether the file is PND with packages.
                            BindableCollection<PackageModel> bcPack = new BindableCollection<PackageModel>();
                            foreach (string pack in tmpPackage)
                            {
                                bcPack.Add(new PackageModel { Package = pack, Image = WriterInfoModel.GetPackageImage(pack, self.mcuInfoNBit.pInfo.InfoType, this.MCU, isIMD, CurrentDeviceName) });
                            }
                            PackageCol = bcPack;
                            PackageSelectIndex = idx;

                            #region Trim            
                            // Same trim matching as in ModifyOptionToUpdatePackagesAndTrim.
                            // trimVDD, read from the struct above, is matched against the
                            // converted list, with the previous WriterTrimIndex or 0 as the
                            // fallback.
                            if (SupportWriterTrim)
                            {
                                idx = -1;
                                List<ushort> tmpTrimIntList = new List<ushort>();
                                for (int i = 0; i < trimList.Count; i++)
                                {
                                    ushort trimInt = IC_Manager_Agent.TrimVolStrTovalue(trimList[i]);
                                    tmpTrimIntList.Add(trimInt);
                                    if (trimVDD == trimInt)
                                    {
                                        idx = i;
                                    }
                                }
                                if (idx < 0) //curr value not in trim list
                                {
                                    idx = WriterTrimIndex >= 0 && tmpTrimIntList.Count > WriterTrimIndex ? WriterTrimIndex : 0; //set idx to former value
                                    trimVDD = tmpTrimIntList[idx];
                                    Tool.TryUpdateFieldValue(paramObj, "TrimRC_VDD", trimVDD); //save to struct
                                }
                                WriterTrimList = trimList;
                                WriterTrimIndex = idx;
                            }
                            #endregion end Trim
                        }
                        // Both saves happen only on the isWriterPro_old path with a param struct.
                        // UpdateWriterParam runs first, so the saved MCU info carries the edited
                        // struct.
                        IC_Manager_Agent.UpdateWriterParam(ref mcuInfo, paramObj);
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcuInfo);
                    }
                    #endregion
                }   //end isWriterPro_old

                //DIP_Covert can be saved to UI independently using history recoverd.
                UpdataDIPCovertToUI();

                // Handlers are attached again only after all UI properties are loaded.
                // UpdateWriterParamInfo(toUI) then asks Settings to push the writer parameters to
                // the UI.
                this.PropertyChanged += OnParamFieldValueChanged;
                Settings.PropertyChanged += OnParamFieldValueChanged;
                self.Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toUI);

                if (!HasPackage)
                {
                    // Without packages, the package popup is told to close through the aggregator.
                    IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePackagePopup" });
                }
            }
        }
        #endregion

        /// <summary>
        /// Fetches the supported, connected writers and works out which one to select, returning
        /// the list and passing the index out through selWriterIdx. With a current writer, it
        /// matches by device path, then by device ID, then by a newly appeared device with the old
        /// name. With no writer and loadHistory set, it takes the first device whose type appears
        /// in HistoryDeviceSelectionList, in list order. A non-empty list always ends with a valid
        /// index, 0 by default; no devices gives -1.
        /// </summary>
        private BindableCollection<WriterInfoModel> GetNewWriterInfo(ref int selWriterIdx, bool loadHistory = false)
        {
            //get writer list and match selected writer id
            WriterInfoModel devModel = GetSelectWriter();
            var tmpInfo = self.mcuInfoNBit;
            List<WriterInfoModel> devices = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(tmpInfo, false);

            int idx = -1;
            if (devices != null && devices.Count > 0)
            {
                if (devModel != null)
                {
                    idx = devices.IndexOf(m => m.writerStruct.DevicePath.Equals(devModel.writerStruct.DevicePath, StringComparison.OrdinalIgnoreCase));
                    if (idx < 0) //DevicePath is not equal, maybe writer was only disconnected and connected again
                    {
                        //judge to writer is new,if new using history select
                        bool newWriter = devModel.writerStruct.DeviceID != null && devModel.writerStruct.DeviceID.All(x => x == 0x00);
                        // A device ID that is all 0x00 or all 0xFF is not used for ID matching.
                        if (!newWriter)
                        {
                            newWriter = devModel.writerStruct.DeviceID != null && devModel.writerStruct.DeviceID.All(x => x == 0xFF);
                        }
                        if (!newWriter)
                        {
                            idx = devices.IndexOf(m => WriterInfoModel.IsMatchDeviceID(devModel, m));
                        }
                        if (idx < 0)
                        {
                            // Devices already in the current WriterList, compared by path, are
                            // removed, leaving only those that appeared since. The one with the
                            // old device name is then looked up in devices by display name.
                            var newDevices = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(tmpInfo, true);

                            //remove "disconnect" items
                            newDevices.RemoveAll(item => WriterList.Any(x => x.writerStruct.DevicePath == item.writerStruct.DevicePath));

                            if (newDevices != null && newDevices.Count > 0)
                            {
                                var newIdx = newDevices.IndexOf(m => m.writerStruct.DeviceName.Equals(devModel.writerStruct.DeviceName));
                                if (newIdx >= 0) //found new writer ui display is same as old writer
                                {
                                    var newDevice = newDevices[newIdx];
                                    idx = devices.IndexOf(m => m.Name.Equals(newDevice.Name));
                                }
                            }
                        }
                    }

                    if (idx >= 0)
                    {
                        Console.WriteLine("DeviceType select=" + devices[idx].Name);
                    }
                }
                else if (loadHistory) //init to load history select
                {
                    var historyModel = Settings.HistoryDeviceSelectionList;
                    if (historyModel != null && historyModel.Count > 0)
                    {
                        foreach (var history in historyModel)
                        {
                            idx = devices.IndexOf(m => m.writerStruct.DeviceType.ToString() == history);
                            if (idx >= 0)
                            {
                                Console.WriteLine("History select=" + devices[idx].Name);
                                break;
                            }
                        }
                    }
                }
                if (idx < 0)
                {
                    idx = 0;
                }
            }

            selWriterIdx = idx;
            return new BindableCollection<WriterInfoModel>(devices);
        }

        public override void UpdateWriterInfo(bool updatePackage=true, bool loadHistory = false)
        {
            int idx = -1;
            BindableCollection<WriterInfoModel> tmp = GetNewWriterInfo(ref idx, loadHistory);
            // The list is swapped while OnDeviceChanged is detached, and the index is set after
            // reattaching. Because WriterSelectIndex always notifies, OnDeviceChanged runs once
            // per call, even for the same index. Detaching before attaching keeps the handler
            // attached only once.
            this.PropertyChanged -= OnDeviceChanged;
            WriterList = tmp;
            this.PropertyChanged += OnDeviceChanged;
            WriterSelectIndex = idx;
        }

        public void PackageImageClick()
        {
            if (PackageCol != null && PackageCol.Count > 0 && PackageSelectIndex >= 0)
            {
                string pack = PackageCol[PackageSelectIndex].Package;
                // Only ICP packages react: the MCU name is inserted into an external web address,
                // which the shell opens.
                if (pack.StartsWith("ICP"))
                {
                    App.ShellExecute(IntPtr.Zero, "open", string.Format("https://www.vendor.example/page/vg/{0}", MCU), null, null, 1);
                }
            }
        }

        /// <summary>
        /// Shows the read-lock dialog modally over the top window, handing it this view, the MCU
        /// info and the current download state.
        /// </summary>
        public override void OpenReadLockICInfoView()
        {
            dynamic settings = new ExpandoObject();
            settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            settings.Title = Langs.Lang.ReadLockICInfo;
            ReadLockICInfoViewModel viewModel = new ReadLockICInfoViewModel();
            viewModel.init(this, self.mcuInfoNBit, Settings.HasDownload);
            IoC.Get<IWindowManager>().ShowDialog(viewModel, null, settings);
        }

        /// <summary>
        /// Runs one writer action on the selected writer, unless no writer is selected or the
        /// writer manager is busy. It decides whether to download the file first and checks
        /// firmware on the calling thread. A background task then performs the download, writer
        /// refresh and action, and updates the busy state, checksums, download state and timing at
        /// the end.
        /// </summary>
        public override void ExecuteAction(string strAction, bool bDownloadFlag)
        {
            //get the writer info
            WriterInfoModel devModel = GetSelectWriter();
            if (devModel != null && !string.IsNullOrEmpty(devModel.Name) && !UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy)
            {
                //check whether download datas
                object tmpInfo = null;
                IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tmpInfo);
                // DownloadSmartProgrammingSettings forces a download when the file has
                // authorizations and counters are usable. Otherwise a download already done is not
                // repeated; ResetWriterFlash keeps the flag as passed.
                if (strAction == "DownloadSmartProgrammingSettings" && IC_Manager_Agent.GetAuthorizationCount(self.mcuInfoNBit.pInfo) > 0 && Settings.canUseCounter)
                {
                    bDownloadFlag = true;
                }
                else if (strAction != "ResetWriterFlash")
                {
                    if (bDownloadFlag && Settings.HasDownload)
                    {
                        bDownloadFlag = false;
                    }
                }                

                WriterInformationStruct device = devModel.writerStruct;

                //Check FW before read write
                int retCode = 0;
                // ResetWriterFlash skips the firmware check and proceeds with retCode 0.
                if (strAction != "ResetWriterFlash")
                {
                    retCode = CheckFW(device);
                }

                bool isNeedUpdateFW = retCode == (int)emUpdateFWMessage.emNEED_UPDATE_FW;
                bool isReset = retCode == (int)emUpdateFWMessage.emBOOTLOADER_MODE;
                // Any other code, including -2 when the user declines an update, stops here
                // without starting the task.
                if (retCode == 0 || isNeedUpdateFW || isReset)
                {
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    OperationTime = "";
                    MenuViewModel.IsExecutingAction = true;
                    // The catch covers only starting the task. Failures inside it are handled by
                    // the ContinueWith below, which also resets the busy flags.
                    try
                    {
                        var _task = Task.Factory.StartNew(() =>
                        {
                            int result = -2;
                            bool isExecute = true;
                            if (isNeedUpdateFW || isReset)
                            {
                                if (isExecute)
                                {
                                    // Clears the check-only flag that CheckFW set, before any
                                    // writer action runs.
                                    IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, false);
                                }
                            }

                            Stopwatch sw = Stopwatch.StartNew();
                            int result1 = -2;

                            if (bDownloadFlag)
                            {
                                result1 = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, "DownloadFile", ref device, true);
                                isExecute = result1 == 0;
                            }

                            // The writer list is reloaded after the optional download and the
                            // selection is read again, so the action uses the current device
                            // struct.
                            UpdateWriterInfo(true, false);
                            devModel = GetSelectWriter();
                        if(devModel != null)
                        {
                            device = devModel.writerStruct;
                        }                        

                        if (isExecute)
                            {
                                result = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, strAction, ref device, false);
                            }

                        UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                            // After a download for any action other than Read and
                            // ResetWriterFlash, the cover data is refreshed and the option bytes
                            // and checksums are shown again. HasDownload then records whether that
                            // download succeeded.
                            if (bDownloadFlag && "Read" != strAction && (strAction != "ResetWriterFlash"))
                            {
                                emFileType ft = IC_Manager_Agent.GetFileType(self.mcuInfoNBit.pInfo);
                                int coverResult = IC_Manager_Agent.IMD_UpdateCoverData(ft, ref self.mcuInfoNBit.pInfo);
                                if (coverResult != 0)
                                {
                                    Console.WriteLine("UpdateCoverData failed,error=0x{0}", coverResult.ToString("X"));
                                }
                                hexDataViewModel.ShowOptionToUI();
                                UpdateChecksum(false);
                                Settings.HasDownload = result1 == 0;
                            }

                            bool executeSmartSetting = false;
                            // When ExecuteSmartProgramming returns 0x2023A, the user gets a yes/no
                            // prompt. On Yes, EnableCheckProgramRom is turned off in the smart
                            // setting, the settings are downloaded again, and smart programming is
                            // rerun; result then holds the last outcome.
                            if (result == 0x2023A && strAction == "ExecuteSmartProgramming")
                            {
                                Execute.OnUIThread(() =>
                                {
                                    if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, Langs.Lang.SmartSettingTip13, Langs.Lang.Warning, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        UpdateCheckProgramFlag();
                                        var tmp = this.smartProgrammingViewModel as ViewModels.OBLAVIA.Voice.HT8SmartProgrammingViewModel;
                                        if (tmp != null) tmp.IsCheckProgramRomCode = false; //change ui;
                                        executeSmartSetting = true;
                                    }
                                });

                                if (executeSmartSetting)
                                {
                                    result = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, "DownloadSmartProgrammingSettings", ref device, false);
                                    if (result == 0)
                                    {
                                        result = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, "ExecuteSmartProgramming", ref device, false);
                                    }
                                }
                            }

                            if (result == 0)
                            {
                                // A successful read replaces the data on screen. The download
                                // state, the protection-area setting, the hex data, the checksums
                                // and the packages are therefore all refreshed.
                                if ("Read" == strAction)
                                {
                                    if (Settings.HasDownload)
                                    {
                                        Settings.HasDownload = false;
                                    }
                                    //not warnning after action_read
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
                            else if (result == -1)
                            {
                                // -1 is reported as a writer-manager DLL failure; other nonzero
                                // results show nothing here.
                                ShowComplexInfo(() => { return Langs.Lang.WriterManagerDllfailed; });
                            }

                            MainViewModel.mainView.BusyHelper.IsBusy = false;

                            sw.Stop();
                            // Elapsed time in seconds with two decimals; for example, 1234 ms
                            // shows as "1.23s".
                            double swNum = sw.ElapsedMilliseconds / 1000.00;
                            OperationTime = string.Format("{0}s", swNum.ToString("F2"));
                            MenuViewModel.IsExecutingAction = false;
                            return;
                        }).ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                MainViewModel.mainView.BusyHelper.IsBusy = false;
                                MenuViewModel.IsExecutingAction = false;
                                Console.WriteLine("ExecuteAction-->" + t.Exception);
                            }
                        });
                    }
                    catch (System.Exception e)
                    {
                        MainViewModel.mainView.BusyHelper.IsBusy = false;

                        MenuViewModel.IsExecutingAction = false;
                        Console.WriteLine("ExecuteAction-->" + e.StackTrace);
                    };
                }
            }
        }

        /// <summary>
        /// Runs the firmware check in check-only mode and returns its code. It returns 0 when
        /// nothing is needed, and the update or bootloader code when the user agrees or prompts are
        /// turned off. It returns -2 when the user declines. Other positive codes are returned
        /// after the writer error is shown, and negative codes after the DLL failure is shown.
        /// </summary>
        public int CheckFW(WriterInformationStruct device)
        {
            var rd = 0;
            IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, true);
            rd = Writer_Manager_Agent.WMD_UpdateFirmware(ref device, ref self.mcuInfoNBit.pInfo);
            if (rd > 0)
            {
                bool fromBootloader =  rd == (int)emUpdateFWMessage.emBOOTLOADER_MODE;
                if(rd == (int)emUpdateFWMessage.emNEED_UPDATE_FW || fromBootloader)
                {
                    if (!menuViewModel.IsUpdateFWNoTip)
                    {
                        
                        if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow,
                            fromBootloader ? Langs.Lang.UpdateFWTip4 : Langs.Lang.UpdateFWTip3,
                            Langs.Lang.Warning, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            rd = -2;
                        }
                        
                    }
                }
                else
                {
                    HandyControl.Controls.MessageBox.Show(UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(rd, ""));
                }
            }
            else if (rd < 0)
            {
                ShowComplexInfo(()=>
                {
                    return Langs.Lang.WriterManagerDllfailed;
                });
            }

            return rd;
        }

        /// <summary>
        /// On OK, applies the dialog's settings to the struct. When ChangeValue is 0 or more and
        /// program data exists, it also fills the whole program ROM with that 16-bit value, saves
        /// it and recalculates the checksums.
        /// </summary>
        public override void OpenInternalFunction(IWindowManager windowManager)
        {
            if (Settings != null)
            {
                dynamic settings = new ExpandoObject();
                settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;

                InternalFunctionViewModel viewModel = new InternalFunctionViewModel();
                viewModel.Settings = Settings;
                if(windowManager.ShowDialog(viewModel, null, settings) == true)
                {
                    this.hexDataViewModel.IsDisplayOption = Settings.DisplayOption == 1;

                    Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toStruct); 

                    //send some data to MCU
                    if (viewModel.ChangeValue >= 0 && this.hexDataViewModel.Program != null)
                    {
                        Dictionary<ManagerType.RomDataType, byte[]> input = new Dictionary<ManagerType.RomDataType, byte[]>();
                        byte[] program = this.hexDataViewModel.Program.ToArray();
                        // Each 2-byte word gets the value's bytes in BitConverter order; for
                        // example, ChangeValue 0x1234 on a little-endian machine writes 34 12 into
                        // every word. With an odd length, the last byte keeps its old value.
                        int count = program.Length / 2;
                        UInt16 val = (UInt16)viewModel.ChangeValue;
                        var arr = BitConverter.GetBytes(val);
                        for (int j = 0; j < count; j++)
                        {
                            program[j * 2] = arr[0];
                            program[j * 2 + 1] = arr[1];
                        }
                        input.Add(ManagerType.RomDataType.emProgramROM, program);
                        IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref input);
                        this.hexDataViewModel.Program = program;
                        UpdateChecksum(true);
                    }

                    Settings.HasDownload = false; //Internal function modified program code can not use smart programming setting
                    OnTabChecked();
                }
            }
        }

        /// <summary>
        /// Same flow as the internal function dialog, without touching program data: the option
        /// display is updated, the settings are pushed to the struct, and the download and writer
        /// state are reset.
        /// </summary>
        public override void OpenExternalFunction(IWindowManager windowManager)
        {
            if (Settings != null)
            {
                dynamic settings = new ExpandoObject();
                settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
                settings.ShowInTaskbar = false;

                ExternalFunctionViewModel viewModel = new ExternalFunctionViewModel();
                viewModel.Settings = Settings;
                if(windowManager.ShowDialog(viewModel, null, settings) == true)
                {
                    this.hexDataViewModel.IsDisplayOption = Settings.DisplayOption == 1;

                    Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toStruct); 

                    Settings.HasDownload = false;                    
                    OnTabChecked();
                }
            }
        }

        /// <summary>
        /// Opens an editable copy of the hex data, then sends only the changed regions to
        /// HandleROMData. Data and voice are compared only when the dialog returns them. A program
        /// change always sends the option bytes as well, and the option bytes returned by
        /// HandleROMData are shown afterwards. An option change also updates the program-ROM lock
        /// and, when packages exist, the packages and trim.
        /// </summary>
        public override void ModifyProgramFile(IWindowManager windowManager)
        {
            dynamic settings = new ExpandoObject();
            settings.Title = Langs.Lang.ModifyData;
            settings.Owner = UICoreFramework.Util.WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            HT8HexDataViewModelBase viewModel = null;
            if (Settings.FileType == emFileType.emPND_FileType)
            {
                viewModel = new ViewModels.OBLAVIA.Voice.HT8HexDataModifyViewModel();
            }
            else
            {
                viewModel = new HexDataModifyViewModel();
            }

            this.hexDataViewModel.CopyTo(viewModel);
            // Option editing is hidden when internal functions are not available.
            if (!IC_Manager_Agent.CanUseInternalFunction())
            {
                viewModel.IsDisplayOption = false;
            }
            if (windowManager.ShowDialog(viewModel, null, settings) == true)
            {
                bool isChangedOption = false;
                int changed = 0;
                Dictionary<ManagerType.RomDataType, byte[]> input = new Dictionary<ManagerType.RomDataType, byte[]>(4);

                //update program
                if (!this.hexDataViewModel.Program.SequenceEqual(viewModel.Program))
                {
                    this.hexDataViewModel.Program = viewModel.Program;
                    input.Add(ManagerType.RomDataType.emProgramROM, viewModel.Program);
                    changed++;
                }
                //update option
                if (!this.hexDataViewModel.Option.SequenceEqual(viewModel.Option))
                {
                    input.Add(ManagerType.RomDataType.emOptionROM, viewModel.Option);
                    changed++;
                    isChangedOption = true;
                }

                //update data
                if (viewModel.Data != null && !this.hexDataViewModel.Data.SequenceEqual(viewModel.Data))
                {
                    this.hexDataViewModel.Data = viewModel.Data;
                    input.Add(ManagerType.RomDataType.emDataROM, viewModel.Data);
                    changed++;
                }
                if (viewModel.Voice != null && !this.hexDataViewModel.Voice.SequenceEqual(viewModel.Voice))
                {
                    this.hexDataViewModel.Voice = viewModel.Voice;
                    input.Add(ManagerType.RomDataType.emVoiceROM, viewModel.Voice);
                    changed++;
                }

                // The download state is reset on OK even if nothing was changed.
                Settings.HasDownload = false;
                OnTabChecked();
                if (changed > 0)
                {
                    if (input.ContainsKey(ManagerType.RomDataType.emProgramROM) && !input.ContainsKey(ManagerType.RomDataType.emOptionROM))
                    {
                        input.Add(ManagerType.RomDataType.emOptionROM, viewModel.Option);
                    }
                    IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref input);
                    if (input.ContainsKey(ManagerType.RomDataType.emOptionROM))
                    {
                        this.hexDataViewModel.Option = input[ManagerType.RomDataType.emOptionROM];
                    }
                    if (isChangedOption)
                    {
                        hexDataViewModel.UpdateLockForProgramROM(true);
                        if(PackageCol != null && PackageCol.Count > 0)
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
            hexDataViewModel.HexDataColor = hasDownload ? System.Windows.Media.Brushes.Blue : System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Maybe call by smarSetting for "disable lvr ", "pld check" or others setting
        /// </summary>
        /// <param name="map"></param>
        public void UpdateOptionROM(Dictionary<ManagerType.RomDataType, byte[]> map)
        {
            // With no map given, HandleROMData is called with a null map by reference, and
            // whatever it returns is used. The view is refreshed only when an option entry exists,
            // the view already has option data, and the bytes differ.
            if(map == null)
            {
                IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref map);
            }
            //hexDataViewModel.Option == null means hexdata or option is empty;
            if (map != null && map.ContainsKey(ManagerType.RomDataType.emOptionROM) && hexDataViewModel.Option != null && !hexDataViewModel.Option.SequenceEqual(map[ManagerType.RomDataType.emOptionROM]))
            {
                hexDataViewModel.Option = map[ManagerType.RomDataType.emOptionROM];
                hexDataViewModel.UpdateLockForProgramROM(true);
            }
        }

        /// <summary>
        /// Tab 1 shows the hex data and tab 2 the smart programming view; other indexes do nothing.
        /// Entering tab 1 after smart settings were changed but not set to the writer resets
        /// HasDownload, and OnTabChecked clears HasSetWriter.
        /// </summary>
        public override void ShowSubView(int TabSelIndex)
        {
            if (TabSelIndex == 1)
            {
                if (smartProgrammingViewModel.IsSmartSettingChanged && !Settings.HasSetWriter && Settings.HasDownload)
                {
                    Settings.HasDownload = false;
                }
                OnTabChecked();
                this.ActivateItem(hexDataViewModel);
            }
            else if (TabSelIndex == 2)
            {
                this.ActivateItem(smartProgrammingViewModel);
            }
        }

        public override bool IsNeedCheckSmartSetting()
        {
            return smartProgrammingViewModel.IsNeedCheckSmartSetting;
        }

        /// <summary>
        /// Saving happens only if the strict check passes, because &amp;&amp; short-circuits.
        /// IsNeedCheckSmartSetting is cleared only when no warning was raised, so after a warning
        /// the check runs again next time. On failure, the caller learns whether to switch to the
        /// smart settings view.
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
            isGotoSmartSettingView = smartProgrammingViewModel.IsGotoSmartSettingView;
            return false;
        }

        public void OpenDocumentManageView()
        {
            // The popup is closed and the download and writer state are reset before the document
            // manager opens.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePackagePopup" });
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

        public override bool SaveSetting()
        {
            // SaveSmartSetting reports success with a null or empty string; any other text is
            // shown with a "$" prefix.
            bool saveOK = false;
            var result = smartProgrammingViewModel.SaveSmartSetting();
            if (string.IsNullOrEmpty(result))
            {
                saveOK = true;
            }
            else
            {
                ShowComplexInfo("$" + result);
            }

            return saveOK;
        }

        public override bool CheckSmartSetting()
        {
            // Same as the pre-action check, but with CheckSmartSetting(false) and no warning
            // bookkeeping.
            if (smartProgrammingViewModel.CheckSmartSetting(false) && SaveSetting())
            {
                return true;
            }
            return false;
        }

        public override void AutoSmartSetting()
        {
            // Passes false, and ExecuteAction forces a download only for
            // DownloadSmartProgrammingSettings, so no file download precedes smart programming
            // here.
            this.ExecuteAction("ExecuteSmartProgramming", false);
        }

        public override void OnTabChecked()
        {            
            // Called whenever the file, range or settings change, so HasSetWriter must be set
            // again by a successful DownloadSmartProgrammingSettings.
            Settings.HasSetWriter = false;
        }

        /// <summary>
        /// Handles the three aggregator actions this view reacts to; UpdateWriterInfo reloads the
        /// writers without the history selection. All other actions are ignored.
        /// </summary>
        public void Handle(MyActionMessage message)
        {
            switch(message.sAction)
            {
                case "ShowInfo":
                    {
                        ShowInfo((string)message.sMessage);
                        break;
                    }
                case "UpdateWriterInfo":
                    {
                        UpdateWriterInfo(false);
                        break;
                    }
                case "UpdateComplexInfo":
                    {
                        UpdateComplexInfo();
                        break;
                    }
                default:
                    break;
            }
        }
    }
}

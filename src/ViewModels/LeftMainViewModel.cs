/*
 * Backs the left panel of the main window for an 8-bit MCU project: it lists the connected
 * writers, the checksums and verify codes, the packages and the trim and DIP options, and writes
 * the user's choices back into the MCU info held by self.mcuInfoNBit.pInfo. Each update method
 * first fetches the MCU info through IC_Manager_Agent.GetMcuInfo and acts only for the 8-bit info
 * type. It edits the writer parameter with UpdateWriterParam and pushes the whole info back with
 * UpdateMcuInfo. UpdateMCUInfo runs the full refresh: writer list, then checksums, then packages,
 * then program settings. Writer selection flows through OnDeviceChanged into UpdateDeviceInfo and
 * UpdateParamInfo, which swap parameter sets when the device type changes. Event-aggregator
 * messages trigger writer refreshes and rebuild the info text.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_8BIT;
using static HOPE5000.Core.WriterParamType;
using HOPE5000.Message;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using UICoreFramework.Base;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels
{
    /// <summary>
    /// Subscribes itself to MyActionMessage in its constructor, so HandleAsync receives "ShowInfo",
    /// "UpdateWriterInfo" and "UpdateComplexInfo" actions published on the shared event aggregator.
    /// </summary>
    public class LeftMainViewModel : ViewModelBase, IHandle<MyActionMessage>
    {
        public bool IsOpenFile 
        {
            get { return _IsOpenFile; }
            set
            {
                _IsOpenFile = value;
                NotifyOfPropertyChange(() => this.IsOpenFile);
            }
        }

        public String MCU
        {
            get { return _MCU; }
            set
            {
                _MCU = value;
                NotifyOfPropertyChange(() => this.MCU);
            }
        }

        /// <summary>
        /// Index into PackageCol. The equality guard means that assigning the current value neither
        /// notifies nor refreshes the image, so code that needs a refresh with an unchanged index
        /// depends on the PackageCol setter.
        /// </summary>
        public int PackageSelectIndex
        {
            get
            {
                return _PackageSelectIndex;
            }
            set
            {
                // UpdatePackages assigns this twice in a row with the same value; the guard keeps
                // the second assignment from re-running UpdatePackageInfo.
                if (_PackageSelectIndex != value)
                {
                    _PackageSelectIndex = value;
                    NotifyOfPropertyChange(() => PackageSelectIndex);
                    UpdatePackageInfo();
                }
            }
        }

        /// <summary>
        /// Set by UpdateDeviceInfo when the selected device type is em_eWriterPro2_8;
        /// UpdatePackages uses it to pick the "ICP(e-CON12C)" prefix instead of "ICP" for the
        /// default package.
        /// </summary>
        public bool IsSelectEWriterPro2
        {
            get { return _IsSelectEWriterPro2; }
            set
            {
                _IsSelectEWriterPro2 = value;
                NotifyOfPropertyChange(() => IsSelectEWriterPro2);
            }
        }

        public bool HasBuzzer
        {
            get { return _HasBuzzer; }
            set
            {
                _HasBuzzer = value;
                NotifyOfPropertyChange(() => HasBuzzer);
            }
        }

        /// <summary>
        /// Replacing the collection re-runs UpdatePackageInfo with the current PackageSelectIndex,
        /// so the shown image and name match the new list even when the index itself is unchanged.
        /// </summary>
        public BindableCollection<PackageModel> PackageCol
        {
            get
            {
                return _PackageCol;
            }
            set
            {
                _PackageCol = value;
                NotifyOfPropertyChange(() => PackageCol);
                UpdatePackageInfo();
            }
        }

        /// <summary>
        /// One entry per checksum range, built by UpdateChecksum: two entries without a data area,
        /// three with one, in the same order as ChecksumRangeStrList.
        /// </summary>
        public BindableCollection<String> Checksum
        {
            get { return _Checksum; }
            set
            {
                _Checksum = value;
                NotifyOfPropertyChange(() => Checksum);
            }
        }

        /// <summary>
        /// Parallel to Checksum: the entry at index i is the verify code for the same range as
        /// Checksum[i].
        /// </summary>
        public BindableCollection<String> VerifyCode
        {
            get { return _VerifyCode; }
            set
            {
                _VerifyCode = value;
                NotifyOfPropertyChange(() => VerifyCode);
            }
        }

        public String Software
        {
            get { return _Software; }
            set
            {
                _Software = value;
                NotifyOfPropertyChange(() => Software);
            }
        }

        public String FW
        {
            get { return _FW; }
            set
            {
                _FW = value;
                NotifyOfPropertyChange(() => FW);
            }
        }

        public String DRV
        {
            get { return _DRV; }
            set
            {
                _DRV = value;
                NotifyOfPropertyChange(() => DRV);
            }
        }

        /// <summary>
        /// Index into Checksum, VerifyCode and ChecksumRangeStrList. Each assignment, even of the
        /// same value, runs CheckSumSelectChange, which also clears HasDownload when the index is
        /// in range.
        /// </summary>
        public int ChecksumModeIndex
        {
            get { return _ChecksumModeIndex; }
            set
            {
                _ChecksumModeIndex = value;
                NotifyOfPropertyChange(() => ChecksumModeIndex);
                CheckSumSelectChange();
            }
        }

        public String ChecksumRangeSelect
        {
            get { return _ChecksumRangeSelect; }
            set
            {
                _ChecksumRangeSelect = value;
                NotifyOfPropertyChange(() => ChecksumRangeSelect);
            }
        }

        public String ChecksumSelect
        {
            get { return _ChecksumSelect; }
            set
            {
                _ChecksumSelect = value;
                NotifyOfPropertyChange(() => ChecksumSelect);
            }
        }

        public String VerifyCodeSelect
        {
            get { return _VerifyCodeSelect; }
            set
            {
                _VerifyCodeSelect = value;
                NotifyOfPropertyChange(() => VerifyCodeSelect);
            }
        }

        /// <summary>
        /// Label for the widest checksum range. UpdateMCUInfo switches it to the emulated-EEPROM
        /// wording when the MCU reports EmulatedData, and otherwise leaves the current value.
        /// </summary>
        public String AllRomRangeStr
        {
            get
            {
                return _AllRomRangeStr;
            }
            set
            {
                _AllRomRangeStr = value;
                NotifyOfPropertyChange(() => AllRomRangeStr);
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

        public bool HasPackage
        {
            get { return _HasPackage; }
            set
            {
                _HasPackage = value;
                NotifyOfPropertyChange(() => HasPackage);
            }
        }

        /// <summary>
        /// True when the selected writer's device name ends in "bootloader", ignoring case; false
        /// when no writer is selected.
        /// </summary>
        public bool IsBootloaderSate
        {
            get
            {
                return _IsBootloaderSate;
            }
            set
            {
                _IsBootloaderSate = value;
                NotifyOfPropertyChange(() => IsBootloaderSate);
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

        /// <summary>
        /// Mirrors mcuInfo.OptionInfo.RangeIncludeBootloader. The view's edits reach the MCU info
        /// only when BootloaderChange runs.
        /// </summary>
        public bool RangeIncludeBootloader
        {
            get { return _RangeIncludeBootloader; }
            set
            {
                _RangeIncludeBootloader = value;
                NotifyOfPropertyChange(() => RangeIncludeBootloader);
            }
        }

        /// <summary>
        /// Index into WriterList, or -1 for no writer. The setter always notifies, and
        /// OnDeviceChanged listens for that notification, so every assignment runs UpdateDeviceInfo
        /// even when the value is unchanged.
        /// </summary>
        public int WriterSelectIndex
        {
            get { return _WriterSelectIndex; }
            set
            {
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
            }
        }

        /// <summary>
        /// File slot for the Pro2 parameter set, kept in the range 0 to 29 by UpdateProgramSetting.
        /// Each assignment calls UpdataFileIndex, which writes the slot into the writer parameter
        /// only when it differs from the stored FilePos.
        /// </summary>
        public int FileIndex
        {
            get { return _FileIndex;  }
            set
            {
                _FileIndex = value;
                NotifyOfPropertyChange(() => FileIndex);
                UpdataFileIndex(value);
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

        public String PackageSelect
        {
            get { return _PackageSelect; }
            set
            {
                _PackageSelect = value;
                NotifyOfPropertyChange(() => PackageSelect);
            }
        }

        public String PackageImage
        {
            get { return _PackageImage; }
            set
            {
                _PackageImage = value;
                NotifyOfPropertyChange(() => PackageImage);
            }
        }

        public String TextInfo
        {
            get { return _TextInfo; }
            set
            {
                _TextInfo = value;
                NotifyOfPropertyChange(() => TextInfo);
            }
        }

        /// <summary>
        /// Bound to the view only; the 3V programming state the code acts on lives in
        /// mcuInfo.OptionInfo.Open3vProgrammingFlag, which PackageSelectChanged derives from the
        /// package name.
        /// </summary>
        public bool Select3VProgramFlag
        {
            get { return _Select3VProgramFlag; }
            set
            {
                _Select3VProgramFlag = value;
                NotifyOfPropertyChange(() => Select3VProgramFlag);
            }
        }

        /// <summary>
        /// Set by UpdateProgramSetting to whether any trim voltages were parsed, so an MCU that
        /// claims trim support but lists no voltages still reports false.
        /// </summary>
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

        /// <summary>
        /// Voltage labels split from the MCU's comma-separated trim list; entry i pairs with
        /// WriterTrimHexList[i].
        /// </summary>
        public BindableCollection<String> WriterTrimList
        {
            get { return _WriterTrimList; }
            set
            {
                _WriterTrimList = value;
                NotifyOfPropertyChange(() => WriterTrimList);
            }
        }

        /// <summary>
        /// Index into WriterTrimList and WriterTrimHexList. Each assignment caches the matching raw
        /// value in validWriterTrimHex through UpdateTrimInfo.
        /// </summary>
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
                UpdateTrimInfo();
            }
        }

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
        /// 0 or 1, mirroring the writer parameter's DIP_Covert boolean; ProgramSettingChanged
        /// writes DIPCovert == 1 back. Any value outside 0..1 is still stored and notified but does
        /// not replace validDIPCovert.
        /// </summary>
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
                if (_DIPCovert>= 0 && _DIPCovert <= 1)
                { 
                    validDIPCovert = _DIPCovert;
                }
            }
        }

        /// <summary>
        /// Looked up from MainViewModel.mainView on every access rather than cached, so it follows
        /// whichever menu is active at the time of the call.
        /// </summary>
        private MenuViewModel menuViewModel
        {
            get
            {
                return MainViewModel.mainView.ActiveMenu;
            }
        }

        private Dictionary<String, String> _packageDic = null;
        private bool _IsOpenFile = false;
        private String _MCU;
        private int _PackageSelectIndex = -1;
        private BindableCollection<PackageModel> _PackageCol;
        private BindableCollection<String> _Checksum;
        private BindableCollection<String> _VerifyCode;
        private String _Software;
        private String _FW;
        private String _DRV;
        private bool _IsSelectEWriterPro2 = false;
        private bool _HasBuzzer = true;
        private int _ChecksumModeIndex = -1;
        private String _ChecksumRangeSelect = "";
        private String _ChecksumSelect = "";
        private String _VerifyCodeSelect = "";
        /// <summary>
        /// Labels for the three checksum ranges; index i corresponds to the emCalRange_8Bit value i
        /// + 1 that CheckSumSelectChange and UpdateChecksum use.
        /// </summary>
        private readonly String[] ChecksumRangeStrList = { "Program", "Program+Option", "Program+Option+Data" };
        private String _AllRomRangeStr = "Program+Option+Data";

        /// <summary>
        /// Last non-empty package name shown; UpdatePackageInfo keeps it unchanged when the
        /// selection falls back to no package.
        /// </summary>
        private String validPackageSelect = "";
        /// <summary>
        /// Raw trim value for the last in-range WriterTrimIndex, set only by UpdateTrimInfo.
        /// </summary>
        private ushort validWriterTrimHex = 0;

        private bool _HasData = false;
        private bool _HasPackage = false;
        private bool _IsBootloaderSate = false;
        private bool _HasBootloader = false;
        private bool _RangeIncludeBootloader = false;

        private int _WriterSelectIndex = -1;
        private int _FileIndex = 0;
        private BindableCollection<WriterInfoModel> _WriterList;
        private String _PackageSelect;
        private String _PackageImage = "/Resource/Images/NotFound.png";
        private String _TextInfo;

        private bool _Select3VProgramFlag;
        private bool _SupportWriterTrim;

        /// <summary>
        /// Raw values converted by IC_Manager_Agent.TrimVolStrTovalue, one per WriterTrimList
        /// entry; rebuilt empty on every UpdateProgramSetting call.
        /// </summary>
        private List<UInt16> WriterTrimHexList;
        private BindableCollection<String> _WriterTrimList;
        private int _WriterTrimIndex = -1;

        private bool _SupportDIPCovert;

        private int validDIPCovert = 0;
        private int _DIPCovert = 0;

        /// <summary>
        /// Device type of the selected writer as of the last UpdateDeviceInfo call; 0, which equals
        /// em_NoWriter's cast in UpdateDeviceInfo, when nothing is selected.
        /// </summary>
        private HOPE5000.Core.ManagerType.DeviceEnumType currentDeviceType = HOPE5000.Core.ManagerType.DeviceEnumType.em_NoWriter;
        /// <summary>
        /// Device type that was current before the latest UpdateDeviceInfo call; WriterSelectChange
        /// compares the two to decide whether packages need reloading.
        /// </summary>
        private HOPE5000.Core.ManagerType.DeviceEnumType lastDeviceType = HOPE5000.Core.ManagerType.DeviceEnumType.em_NoWriter;
        /// <summary>
        /// Display ID of the selected writer, or "N/A" when none is selected.
        /// </summary>
        public String WriterIDStr = "N/A";

        private readonly Dictionary<String, WriterInfoModel> WriterInfoBackup = new Dictionary<string, WriterInfoModel>();

        /// <summary>
        /// Raw items passed to ShowComplexInfo: strings or Func&lt;string&gt; delegates. They are
        /// kept unresolved so UpdateComplexInfo can rebuild their text later.
        /// </summary>
        private List<object> ComplexInfoList = new List<object>();

        /// <summary>
        /// Project data shared with the rest of the window; every update reads and writes the MCU
        /// info through self.mcuInfoNBit.pInfo and the settings through self.Settings.
        /// </summary>
        private HOPE5000.Model.CheckFileInfoModel self = null;

        public LeftMainViewModel(HOPE5000.Model.CheckFileInfoModel self)
        {
            this.self = self;

            // Registers with the shared event aggregator so HandleAsync receives published
            // MyActionMessage actions for the life of the object.
            IoC.Get<IEventAggregator>().Subscribe(this);

            Software = String.Format("{0} Beta", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Returns the writer at WriterSelectIndex, or null when the list is null or the index is
        /// -1 or past the end, so callers can treat null as no writer selected.
        /// </summary>
        public WriterInfoModel GetSelectWriter()
        {
            int iWriterSel = WriterSelectIndex;
            var writerList = WriterList;
            if (writerList != null && iWriterSel >= 0 && iWriterSel < writerList.Count)
            {
                return writerList[iWriterSel];
            }
            return null;
        }

        /// <summary>
        /// Writes a new file slot into the Pro2 writer parameter. It does nothing outside 0..29,
        /// for a non-8-bit MCU, for any other parameter type, or when there is no writer data
        /// (WI_Data is zero).
        /// </summary>
        public void UpdataFileIndex(int index)
        {
            if (index >= 0 && index < 30 && self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
            {
                object oMcuInfo = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;
                    object oWriterParam = null;
                    if (mcuInfo.WI_Data != IntPtr.Zero && mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param && IC_Manager_Agent.GetWriterParam(mcuInfo, ref oWriterParam))
                    {
                        PRO2_PARAM_8BIT param = (PRO2_PARAM_8BIT)oWriterParam;
                        // Skipped when the slot already matches, which is what happens when
                        // UpdateProgramSetting copies FilePos into FileIndex and the setter calls
                        // back here.
                        if (param.FilePos != index)
                        {
                            param.FilePos = (byte)index;
                            // The edited parameter goes into mcuInfo first, and then the whole
                            // info is pushed to pInfo; the change is lost if either step is left
                            // out.
                            IC_Manager_Agent.UpdateWriterParam<HOPE5000.Core.WriterParamType.PRO2_PARAM_8BIT>(ref mcuInfo, param);
                            IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                            // A changed file slot means the writer no longer holds what would be
                            // programmed, so the download flag is cleared.
                            menuViewModel.Settings.HasDownload = false;
                        }
                    }
                }   
            }
        }

        /// <summary>
        /// Full refresh after an MCU is loaded. The writer is selected first because UpdatePackages
        /// and UpdateProgramSetting depend on the selected device type and parameter set.
        /// </summary>
        public void UpdateMCUInfo()
        {
            MCU = self.mcuInfoNBit.mcuName;
            object oMcuInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;
                    if (mcuInfo.OptionalItems.EmulatedData)
                    {
                        string strAllRomRange = "Program+Option+Data(Emulated EEPROM)";
                        AllRomRangeStr = strAllRomRange;
                    }
                    HasBootloader = mcuInfo.OptionalItems.HasBootloader;
                    RangeIncludeBootloader = mcuInfo.OptionInfo.RangeIncludeBootloader;
                    // Underscores in the driver version are shown as hyphens, for example "1_2_3"
                    // becomes "1-2-3".
                    DRV = mcuInfo.DriverVersion.Replace('_', '-');

                    // Packages are not reloaded inside UpdateWriterInfo here, because
                    // UpdatePackages runs explicitly after the checksums. Saved device history is
                    // consulted when no writer is selected yet.
                    UpdateWriterInfo(false, true);
                    UpdateChecksum();
                    UpdatePackages();
                    UpdateProgramSetting();
                }     
            }
        }

        /// <summary>
        /// Applies the view's RangeIncludeBootloader choice to the MCU info and recomputes the
        /// checksums only when the MCU has a bootloader and the value actually changed.
        /// </summary>
        public void BootloaderChange()
        {
            if (HasBootloader)
            {
                object oMcuInfo = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
                {
                    if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                    {
                        MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;
                        if (!(mcuInfo.OptionInfo.RangeIncludeBootloader.Equals(RangeIncludeBootloader)))
                        {
                            mcuInfo.OptionInfo.RangeIncludeBootloader = RangeIncludeBootloader;
                            IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                            // Passing false keeps the user's current checksum range selected
                            // instead of jumping to the widest range.
                            UpdateChecksum(false);
                        }      
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the checksum and verify code lists by temporarily setting each calculation
        /// range on the MCU info and reading back the results.
        /// </summary>
        public void UpdateChecksum(bool selectAllRom = true)
        {
            object oMcuInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;
                    var checksumRange = new BindableCollection<string>();
                    var verifycodeRange = new BindableCollection<string>();
                    HasData = mcuInfo.DataInfo.HasData;
                    // Two ranges (Program, Program+Option) without a data area, three with one;
                    // these line up with the first entries of ChecksumRangeStrList.
                    int rangeAmt = HasData ? 3 : 2;
                    String strEx = (mcuInfo.OptionalItems.HasBootloader && mcuInfo.OptionInfo.RangeIncludeBootloader) ? " (Include Bootloader)" : "";
                    // Values are shown as four uppercase hex digits with an H suffix. For example,
                    // checksum 0x1A2B gives "1A2BH", or "1A2BH (Include Bootloader)" when the
                    // bootloader is part of the range.
                    String fmt = "{0}H" + strEx;
                    for (int i = 0; i < rangeAmt; i++)
                    {
                        // The range enum is 1-based: loop index 0 selects range 1, so entry i
                        // always corresponds to ChecksumModeIndex i.
                        mcuInfo.OptionInfo.CalcuteRange = (emCalRange_8Bit)(i + 1);
                        // The MCU info is pushed for each range and the checksum and verify code
                        // are read from it after the call; the info is left at the last range,
                        // which the ChecksumModeIndex assignment below corrects if needed.
                        IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                        checksumRange.Add(String.Format(fmt, mcuInfo.OptionInfo.CheckSum.ToString("X4")));
                        verifycodeRange.Add(String.Format(fmt, mcuInfo.OptionInfo.VerifyCode.ToString("X4")));
                    }
                    Checksum = checksumRange;
                    VerifyCode = verifycodeRange;
                    int modeIndex = ChecksumModeIndex;
                    // With selectAllRom, or when the old index no longer fits, the last (widest)
                    // range is chosen. For example, with no data area there are two entries and
                    // the index becomes 1. The setter then runs CheckSumSelectChange.
                    ChecksumModeIndex = !selectAllRom && modeIndex >= 0 && modeIndex < Checksum.Count ? modeIndex : Checksum.Count - 1;
                }     
            }
        }

        /// <summary>
        /// Mirrors the chosen range into the display strings and stores the matching calculation
        /// range (index + 1) in the MCU info. It does nothing for an index outside the Checksum
        /// list.
        /// </summary>
        private void CheckSumSelectChange()
        {
            if (ChecksumModeIndex >= 0 && ChecksumModeIndex < Checksum.Count)
            {
                ChecksumRangeSelect = ChecksumRangeStrList[ChecksumModeIndex];
                ChecksumSelect = Checksum[ChecksumModeIndex];
                VerifyCodeSelect = VerifyCode[ChecksumModeIndex];
                object oMcuInfo = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
                {
                    if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                    {
                        MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;
                        HOPE5000.Core.MCU_INFO_8BIT.emCalRange_8Bit range = (HOPE5000.Core.MCU_INFO_8BIT.emCalRange_8Bit)(ChecksumModeIndex + 1);
                        // The MCU info is pushed only when the range differs, but the download
                        // flag below is cleared on every in-range call.
                        if (!(mcuInfo.OptionInfo.CalcuteRange == range))
                        {
                            mcuInfo.OptionInfo.CalcuteRange = range;
                            IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                        }     
                    }
                }
                menuViewModel.Settings.HasDownload = false;
            }
        }

        /// <summary>
        /// Derives the shown image and package name from PackageCol and PackageSelectIndex, falling
        /// back to the not-found image and a null name when either is unusable.
        /// </summary>
        private void UpdatePackageInfo()
        {
            String picPath = "/Resource/Images/NotFound.png";
            String package = null;
            if (PackageCol != null && PackageSelectIndex >= 0 && PackageSelectIndex < PackageCol.Count)
            {
                picPath = PackageCol[PackageSelectIndex].Image;
                package = PackageCol[PackageSelectIndex].Package;
            }
            PackageImage = picPath;
            PackageSelect = package;
            // A null or empty selection leaves validPackageSelect at the last real package.
            if (!String.IsNullOrEmpty(package))
            {
                validPackageSelect = package;
            }
        }

        /// <summary>
        /// Caches the raw trim value for the current index; an out-of-range index leaves the cached
        /// value unchanged.
        /// </summary>
        private void UpdateTrimInfo()
        {
            if (WriterTrimHexList != null && WriterTrimIndex >= 0 && WriterTrimIndex < WriterTrimHexList.Count)
            {
                validWriterTrimHex = WriterTrimHexList[WriterTrimIndex];
            }
        }

        /// <summary>
        /// Reloads the packages the selected device supports for this MCU and restores the package
        /// stored in the writer parameter, falling back to a default ICP package.
        /// </summary>
        public void UpdatePackages()
        {
            object oMcuInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
            {
                WriterInfoModel m = GetSelectWriter();
                bool isSelectWrier = (m != null);
                String strDevName = isSelectWrier ? m.writerStruct.DeviceName : "";
                // With no writer selected the device type is taken as 0, and the parameter type
                // and supported packages are looked up for that type.
                ManagerType.DeviceEnumType deviceType = (ManagerType.DeviceEnumType)(isSelectWrier ? (int)m.writerStruct.DeviceType : 0);
                ManagerType.emParamType paramType = WriterInfoModel.GetParamType(deviceType);

                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;

                    // When the MCU info still holds a parameter set for another device type,
                    // UpdateParamInfo swaps it first, so the stored package below is read from the
                    // right set.
                    if (mcuInfo.ParameterType!= paramType)
                    {
                        UpdateParamInfo();
                    }

                    List<String> pkg = IC_Manager_Agent.GetSupportPackages(mcuInfo, deviceType);
                    BindableCollection<PackageModel> pkgModel = new BindableCollection<PackageModel>();
                    foreach(String fileName in pkg) pkgModel.Add(new PackageModel { Package = fileName, Image = WriterInfoModel.GetPackageImage(fileName, self.mcuInfoNBit.pInfo.InfoType, MCU, false, strDevName) });
                    PackageCol = pkgModel;

                    String strPackageSel = "";
                    object oWriterParam = null;
                    if (mcuInfo.WI_Data != IntPtr.Zero && IC_Manager_Agent.GetWriterParam(mcuInfo, ref oWriterParam))
                    {
                        if (mcuInfo.ParameterType == ManagerType.emParamType.emeWriterProParam || mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param ||
                                mcuInfo.ParameterType == ManagerType.emParamType.emGangWriter00Param || mcuInfo.ParameterType == ManagerType.emParamType.emElinkPro2Param)
                        {
                            // Only these four parameter types carry a stored package name; for any
                            // other type strPackageSel stays empty and matching falls through to
                            // the default.
                            Syvadex.Util.Tool.GetFieldValue(oWriterParam, "UserSelectProgrammingPackage", ref strPackageSel);
                        }
                    }
                    int pkgId = -1;
                    if (pkg != null && pkg.Count > 0)
                    {
                        if (pkgId < 0)
                        {
                            var commSel = strPackageSel;
                            // ICP entries in the list carry a voltage suffix when the MCU supports
                            // 3V ICP programming, but the stored name does not. The suffix for the
                            // current 3V flag is appended before matching. For example, stored
                            // "ICP(e-CON12A)" with a 5V label "5v" becomes "ICP(e-CON12A) 5V".
                            if (commSel.StartsWith("ICP"))
                            {
                                if (mcuInfo.OptionalItems.Support3V_ProgramForICP)
                                {
                                    String strProgramVolt = mcuInfo.OptionInfo.Open3vProgrammingFlag ? mcuInfo.OptionalItems.ProgramVolt3V : mcuInfo.OptionalItems.ProgramVolt5V;
                                    strProgramVolt = strProgramVolt.Trim().ToUpper();
                                    if (strProgramVolt.Length > 0)
                                    {
                                        commSel += " " + strProgramVolt;
                                    }
                                }
                            }
                            pkgId = pkg.IndexOf(commSel);
                        }
                            
                        // No stored match: the first package starting with the device's ICP prefix
                        // is chosen, or index 0 when none does. PackageSelectChanged then writes
                        // that choice back into the writer parameter.
                        if (pkgId < 0)
                        {
                            var pp = (!IsSelectEWriterPro2 && deviceType != ManagerType.DeviceEnumType.em_GangWriter00_8 && deviceType != ManagerType.DeviceEnumType.em_GangWriter00_32 &&
                                            deviceType != ManagerType.DeviceEnumType.em_eLinkPro2 && deviceType != ManagerType.DeviceEnumType.em_eLinkPro2_Others) ? "ICP" : "ICP(e-CON12C)";
                            pkgId = Syvadex.Util.Tool.IndexOf<string>(pkg, p => p.StartsWith(pp));
                            PackageSelectIndex = pkgId = pkgId >= 0 ? pkgId : 0;
                            PackageSelectChanged();
                        }
                    }       
                    // When pkg is empty, pkgId stays -1 and UpdatePackageInfo shows the not-found
                    // image with no package selected.
                    PackageSelectIndex = pkgId;
                }
            }
        }

        /// <summary>
        /// Loads trim voltages and file-slot, DIP and trim settings from the writer parameter into
        /// the view. Stored values that are out of range are corrected, and the parameter is
        /// written back only when something was corrected.
        /// </summary>
        private void UpdateProgramSetting()
        {
            object oMcuInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;

                    WriterTrimHexList = new List<UInt16>();
                    if (mcuInfo.OptionalItems.SupportWriterTrim)
                    {
                        // The trim voltage list depends on the 3V trim flag, so this must run
                        // again after anything that changes that flag, as PackageSelectChanged
                        // does.
                        String commVol = mcuInfo.OptionInfo.Open3vTrimFlag ? mcuInfo.OptionalItems.TrimVolt3V : mcuInfo.OptionalItems.TrimVolt5V;
                        var volArray = commVol.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        WriterTrimList = new BindableCollection<string>(volArray);
                        for (int i = 0; i < WriterTrimList.Count; i++)
                        {
                            UInt16 hex = IC_Manager_Agent.TrimVolStrTovalue(WriterTrimList[i]);
                            WriterTrimHexList.Add(hex);
                        }
                    }

                    UInt16 TrimRC_VDD = 0;

                    object oWriterParam = null;
                    if (mcuInfo.WI_Data != IntPtr.Zero && IC_Manager_Agent.GetWriterParam(mcuInfo, ref oWriterParam))
                    {
                        bool isUpdateWriterParam = false;
                        if (mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param)
                        {
                            var pro2Param = (HOPE5000.Core.WriterParamType.PRO2_PARAM_8BIT)oWriterParam;
                            if (pro2Param.FilePos != FileIndex)
                            {
                                // A stored slot in 0..29 is adopted into FileIndex. Any other
                                // stored value is replaced with FileIndex, or with 0 when
                                // FileIndex is out of range too, and the parameter is marked for
                                // writing.
                                if (pro2Param.FilePos >= 0 && pro2Param.FilePos <= 29)
                                {
                                    FileIndex = pro2Param.FilePos;
                                }
                                else
                                {
                                    if (FileIndex < 0 || FileIndex > 29)
                                        FileIndex = 0;
                                    pro2Param.FilePos = (byte)FileIndex;
                                    // The edited value is reassigned to oWriterParam, so the later
                                    // field reads and the final UpdateWriterParam use the
                                    // corrected slot.
                                    oWriterParam = pro2Param;
                                    isUpdateWriterParam = true;
                                }
                            }
                        }
                        
                        if (mcuInfo.ParameterType == ManagerType.emParamType.emeWriterProParam || mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param ||
                                    mcuInfo.ParameterType == ManagerType.emParamType.emElinkPro2Param)
                        {
                            bool dip_covert = false;
                            Syvadex.Util.Tool.GetFieldValue(oWriterParam, "DIP_Covert", ref dip_covert);
                            // The boolean field maps to the 0/1 index the view binds to: true
                            // gives 1.
                            int new_covert = dip_covert ? 1 : 0;
                            DIPCovert = new_covert;
                        }

                        if (mcuInfo.ParameterType == ManagerType.emParamType.emeWriterProParam || mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param ||
                                   mcuInfo.ParameterType == ManagerType.emParamType.emGangWriter00Param || mcuInfo.ParameterType == ManagerType.emParamType.emElinkPro2Param)
                        {
                            Syvadex.Util.Tool.GetFieldValue(oWriterParam, "TrimRC_VDD", ref TrimRC_VDD);
                            // The stored raw trim value is matched against the parsed list. If it
                            // is absent, index 0 is used and its value is written into the
                            // parameter. For example, list [0x10, 0x20] with stored 0x30 selects
                            // index 0 and rewrites the field to 0x10.
                            if (WriterTrimHexList.Count > 0)
                            {
                                int trimIndex = -1;
                                if (trimIndex < 0)
                                {
                                    trimIndex = Syvadex.Util.Tool.IndexOf<UInt16>(WriterTrimHexList, h => h == TrimRC_VDD);
                                    if (trimIndex < 0)
                                        trimIndex = 0;
                                }
                                if (TrimRC_VDD != WriterTrimHexList[trimIndex])
                                {
                                    Syvadex.Util.Tool.SetFieldValue(oWriterParam, "TrimRC_VDD", WriterTrimHexList[trimIndex]);
                                    isUpdateWriterParam = true;
                                }
                                
                                WriterTrimIndex = trimIndex;
                            }
                        }

                        // The MCU info is not pushed here; only mcuInfo's copy of the writer
                        // parameter is updated.
                        if (isUpdateWriterParam)
                        {
                            IC_Manager_Agent.UpdateWriterParam(ref mcuInfo, oWriterParam);
                        }
                    }

                    SupportDIPCovert = mcuInfo.OptionalItems.SupportDIP_Covert;
                    SupportWriterTrim = WriterTrimHexList.Count > 0;
                    
                }
            }
        }

        /// <summary>
        /// When the selected device needs a different parameter set than the MCU info holds, it
        /// backs up the old set, switches type, and fills the new set from a backup, from history,
        /// or from defaults.
        /// </summary>
        public void UpdateParamInfo()
        {
            object oMcuInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;

                    // update param by device type
                    ManagerType.emParamType paramType = WriterInfoModel.GetParamType(currentDeviceType);
                    if (mcuInfo.ParameterType != paramType)
                    {
                        // The outgoing set is saved under its own type, with the 3V flag, in
                        // WriterParamBackupMap, replacing any earlier backup, so returning to that
                        // device type restores it.
                        Console.WriteLine("ParameterType changed...");
                        object oParam;
                        if (mcuInfo.ParameterType != ManagerType.emParamType.emNoneParam)
                        {
                            oParam = null;
                            if (IC_Manager_Agent.GetWriterParam(mcuInfo, ref oParam))
                            {
                                var map = self.Settings.WriterParamBackupMap;

                                var open3vFlag = mcuInfo.OptionalItems.Support3V_ProgramForICP && mcuInfo.OptionInfo.Open3vProgrammingFlag;
                                var m = new WriterParamBackupModel(mcuInfo.ParameterType, oParam, open3vFlag);
                                if (map.ContainsKey(mcuInfo.ParameterType))
                                {
                                    map[mcuInfo.ParameterType] = m;
                                }
                                else
                                {
                                    map.Add(mcuInfo.ParameterType, m);
                                }
                            }
                        }

                        // The new type and device type are pushed into the MCU info before the new
                        // parameter is fetched, so GetWriterParam returns the structure for the
                        // new type.
                        mcuInfo.ParameterType = paramType;
                        mcuInfo.DeviceType = currentDeviceType;
                        IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);

                        if (mcuInfo.ParameterType == ManagerType.emParamType.emeWriterProParam || mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param ||
                                mcuInfo.ParameterType == ManagerType.emParamType.emGangWriter00Param || mcuInfo.ParameterType == ManagerType.emParamType.emElinkPro2Param)
                        {
                            oParam = null;
                            if (IC_Manager_Agent.GetWriterParam(mcuInfo, ref oParam))
                            {
                                String swVer = BaseSettingViewModel.GetSWVersionStr(mcuInfo.ParameterType);
                                // The software version field is set for the new type before
                                // restoring. The backup copy below skips SW_Version, SubParamType
                                // and Param, so restored settings never overwrite them.
                                Syvadex.Util.Tool.TryUpdateFieldValue(oParam, "SW_Version", swVer);
                                if (self.Settings.WriterParamBackupMap.ContainsKey(mcuInfo.ParameterType))
                                {
                                    WriterParamBackupModel backupSetting = self.Settings.WriterParamBackupMap[mcuInfo.ParameterType];
                                    Syvadex.Util.Tool.TryCopyFiledsValue(backupSetting.ParamStructObj, oParam, "SW_Version", "SubParamType", "Param");
                                    if (mcuInfo.OptionalItems.Support3V_ProgramForICP)
                                    {
                                        mcuInfo.OptionInfo.Open3vProgrammingFlag = backupSetting.Open3vProgrammingFlag;
                                    }
                                }
                                else
                                {
                                    // Without a backup from this session, saved history keyed by
                                    // the type's name is used; with neither, only the current
                                    // FileIndex is written into FilePos.
                                    String paramTypeStr = mcuInfo.ParameterType.ToString();
                                    if (self.Settings.WriterParamHistoryMap.ContainsKey(paramTypeStr))
                                    {
                                        HistoryDocWriterSettingModel hSetting = self.Settings.WriterParamHistoryMap[paramTypeStr];
                                        Syvadex.Util.Tool.TryCopyFiledsValue(hSetting, oParam, null);
                                        if (mcuInfo.OptionalItems.Support3V_ProgramForICP)
                                        {
                                            mcuInfo.OptionInfo.Open3vProgrammingFlag = hSetting.Open3vProgrammingFlag;
                                        }
                                    }
                                    else 
                                    {
                                        Syvadex.Util.Tool.TryUpdateFieldValue(oParam, "FilePos", (byte)FileIndex);
                                    }
                                }

                                // The parameter is written into mcuInfo and then the whole info is
                                // pushed, so the restored 3V flag and the new parameter arrive
                                // together before the settings view is refreshed from them.
                                IC_Manager_Agent.UpdateWriterParam(ref mcuInfo, oParam);
                                IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);

                                self.Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toUI);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the selected writer's firmware, ID and device type into the view. It sets the
        /// package, buzzer and bootloader flags from the device type and name, then swaps the
        /// parameter set when needed.
        /// </summary>
        public void UpdateDeviceInfo()
        {
            // The previous type is kept so WriterSelectChange can tell whether the device type
            // actually changed.
            lastDeviceType = currentDeviceType;
            WriterInfoModel m = GetSelectWriter();
            bool isSelectWrier = (m != null);
            FW = isSelectWrier ? Writer_Manager_Agent.GetWriterFW(m.writerStruct) : "";
            WriterIDStr = isSelectWrier ? Writer_Manager_Agent.GetWriterIDStr(m.writerStruct) : "N/A";
            currentDeviceType = (ManagerType.DeviceEnumType)(isSelectWrier ? (int)m.writerStruct.DeviceType : 0);
            IsSelectEWriterPro2 = (currentDeviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8);

            HasPackage = currentDeviceType == ManagerType.DeviceEnumType.em_eWriterPro || currentDeviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8 ||
                            currentDeviceType == ManagerType.DeviceEnumType.em_GangWriter00_8 || currentDeviceType == ManagerType.DeviceEnumType.em_GangWriter00_32 ||
                            currentDeviceType == ManagerType.DeviceEnumType.em_eWriterPro_RF || currentDeviceType == ManagerType.DeviceEnumType.em_eLinkPro2 ||
                            currentDeviceType == ManagerType.DeviceEnumType.em_eLinkPro2_Others;
            IsBootloaderSate = isSelectWrier ? m.writerStruct.DeviceName.ToLower().EndsWith("bootloader") : false;

            HasBuzzer = currentDeviceType == ManagerType.DeviceEnumType.em_eWriterPro;

            UpdateParamInfo();
            
            // Devices outside the package-capable list get a "closePackagePopup" action published
            // on the UI thread, so an open package chooser is closed.
            if (!HasPackage)
            {
                IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MyActionMessage() { sAction = "closePackagePopup", sMessage = null });
            }
        }

        /// <summary>
        /// Attached to this object's own PropertyChanged in UpdateWriterInfo; it reacts only to
        /// WriterSelectIndex notifications, which the setter raises on every assignment.
        /// </summary>
        public void OnDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WriterSelectIndex")
            {
                Console.WriteLine("WriterSelectIndex changed...");
                UpdateDeviceInfo();
            }
        }

        /// <summary>
        /// Rebuilds the connected-writer list, reselects the previous writer where possible, and
        /// updates the connection and download flags. It reloads packages only if the device type
        /// changed or no package is selected.
        /// </summary>
        public void UpdateWriterInfo(bool updatePackage = true, bool loadHistory = false)
        {
            // Captured before WriterSelectIndex is reassigned, because that assignment runs
            // UpdateDeviceInfo and changes currentDeviceType.
            ManagerType.DeviceEnumType curDevice = currentDeviceType;
            var writerInfo = Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(self.mcuInfoNBit);
            int iWriterSel = -1;
            int iNewConnection = -1;
            if (writerInfo != null && writerInfo.Count > 0)
            {
                var wrsModel = GetSelectWriter();
                if (wrsModel!= null)
                {
                    // The previous writer is matched by name first, then by device ID.
                    // iNewConnection records only these two matches, so a writer found only by
                    // device type counts as a new connection.
                    iWriterSel = Syvadex.Util.Tool.IndexOf<WriterInfoModel>(writerInfo, m => m.Name.Equals(wrsModel.Name));
                    if (iWriterSel < 0)
                    {
                        iWriterSel = Syvadex.Util.Tool.IndexOf<WriterInfoModel>(writerInfo, m => WriterInfoModel.IsMatchDeviceID(wrsModel, m));
                        if (iWriterSel >= 0)
                            Console.WriteLine("id select=" + writerInfo[iWriterSel].Name);
                    }
                    else
                    {
                        Console.WriteLine("name select=" + writerInfo[iWriterSel].Name);
                    }
                    iNewConnection = iWriterSel;

                    if (iWriterSel < 0)
                    {
                        iWriterSel = Syvadex.Util.Tool.IndexOf<WriterInfoModel>(writerInfo, m => m.writerStruct.DeviceType == wrsModel.writerStruct.DeviceType);
                        if (iWriterSel >= 0)
                            Console.WriteLine("DeviceType select=" + writerInfo[iWriterSel].Name);
                    }  
                }
                else if (loadHistory)
                {
                    // With no writer selected before, the saved device history is tried in order,
                    // and the first device type name present among the connected writers wins.
                    var devicesSel = self.Settings.HistoryDeviceSelectionList;
                    if (devicesSel != null && devicesSel.Count > 0)
                    {
                        foreach (var s in devicesSel)
                        {
                            iWriterSel = Syvadex.Util.Tool.IndexOf<WriterInfoModel>(writerInfo, m => m.writerStruct.DeviceType.ToString() == s);
                            if (iWriterSel >= 0)
                            {
                                Console.WriteLine("History select=" + writerInfo[iWriterSel].Name);
                                break;
                            }
                        }
                    }
                }

                // Any connected writer list yields a selection, defaulting to the first; an empty
                // or null list leaves -1.
                if (iWriterSel < 0)
                    iWriterSel = 0;
            }
            // Removing before adding keeps exactly one subscription across repeated calls. Keeping
            // the handler off while the list is replaced means only the WriterSelectIndex
            // assignment below triggers UpdateDeviceInfo.
            PropertyChanged -= OnDeviceChanged;
            WriterList = new BindableCollection<WriterInfoModel>(writerInfo);
            PropertyChanged += OnDeviceChanged;
            WriterSelectIndex = iWriterSel;
            if (menuViewModel != null)
            {
                menuViewModel.Settings.HasWriterConnect = (WriterList != null && WriterList.Count > 0 && WriterSelectIndex >= 0) ? true : false;
                // The download flag is cleared when no writer is connected or the selected writer
                // is not the same one matched by name or ID. The set-writer flag is also cleared
                // unless the counter option is selected.
                if (!menuViewModel.Settings.HasWriterConnect || iNewConnection < 0)
                {
                    menuViewModel.Settings.HasDownload = false;
                    if (!((HT8.HT8SubBaseSettingViewModel)menuViewModel.subBaseSetting).smartProgrammingViewModel.IsCounterSel)
                        menuViewModel.Settings.HasSetWriter = false;
                }
            }

            if (updatePackage)
            {
                if (curDevice != currentDeviceType || String.IsNullOrEmpty(PackageSelect))
                {
                    UpdatePackages();
                }
            } 
        }

        /// <summary>
        /// Reloads packages after a writer change, but only when the device type differs from the
        /// previous one and a writer is still selected.
        /// </summary>
        public void WriterSelectChange()
        {
            Console.WriteLine("WriterSelectChange...");
            if (!(lastDeviceType == currentDeviceType))
            {
                if (GetSelectWriter()!= null)
                    UpdatePackages();
            }
        }

        /// <summary>
        /// For an ICP package, opens the MCU's web page in the shell with the MCU name in the
        /// address; other packages do nothing.
        /// </summary>
        public void PackageImageClick()
        {
            if (PackageCol != null && PackageCol.Count > 0 && PackageSelectIndex >= 0)
            {
                String package = PackageCol[PackageSelectIndex].Package;
                if (package.StartsWith("ICP"))
                {
                    IntPtr ptr = IntPtr.Zero;

                    App.ShellExecute(ptr, "open", String.Format("https://www.chipvendor.example/page/vg/{0}",MCU), null, null, 1);
                }
            }
        }

        /// <summary>
        /// Stores the chosen package in the writer parameter and the 3V flag in the MCU info, then
        /// refreshes trim settings and the option ROM view. Any change clears the download flag.
        /// </summary>
        public void PackageSelectChanged()
        {
            if (PackageCol != null && PackageCol.Count > 0 && PackageSelectIndex >= 0)
            {
                object oMcuInfo = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
                {
                    if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                    {
                        MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;
                        String package = PackageCol[PackageSelectIndex].Package;
                        String[] pkgInfo = package.Split(' ');
                        // Reverses the suffix added in UpdatePackages. For example, "ICP(e-CON12A)
                        // 3V" splits into two parts; the 3V flag is set when the suffix matches
                        // the MCU's 3V label, and only "ICP(e-CON12A)" is stored.
                        if (package.StartsWith("ICP") && package.EndsWith("V") && pkgInfo.Length > 1)
                        {
                            bool open3vFlag = mcuInfo.OptionalItems.Support3V_ProgramForICP && package.EndsWith(mcuInfo.OptionalItems.ProgramVolt3V.Trim().ToUpper());
                            mcuInfo.OptionInfo.Open3vProgrammingFlag = open3vFlag;
                            package = package.Split(' ')[0];   
                        }
                        object oWriterParam = null;
                        if (mcuInfo.WI_Data != IntPtr.Zero && IC_Manager_Agent.GetWriterParam(mcuInfo, ref oWriterParam))
                        {
                            if (mcuInfo.ParameterType == ManagerType.emParamType.emeWriterProParam || mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param ||
                                mcuInfo.ParameterType == ManagerType.emParamType.emGangWriter00Param || mcuInfo.ParameterType == ManagerType.emParamType.emElinkPro2Param)
                            {
                                Syvadex.Util.Tool.SetFieldValue(oWriterParam, "UserSelectProgrammingPackage", package);
                                IC_Manager_Agent.UpdateWriterParam(ref mcuInfo, oWriterParam);
                            }
                        }
                        IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                        // Runs after the MCU info is pushed, because the new 3V flag can change
                        // which trim voltage list applies.
                        UpdateProgramSetting();
                        ((HT8.HT8SubBaseSettingViewModel)menuViewModel.subBaseSetting).UpdateOptionROM(null);
                        menuViewModel.Settings.HasDownload = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the view's DIP and trim choices into the writer parameter. The parameter and MCU
        /// info are pushed and the download flag cleared only when at least one field update
        /// reports a change.
        /// </summary>
        public void ProgramSettingChanged()
        {
            object oMcuInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref oMcuInfo) && oMcuInfo != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    MCU_Info_8Bit mcuInfo = (MCU_Info_8Bit)oMcuInfo;

                    object oWriterParam = null;
                    int changeCnt = 0;
                    if (mcuInfo.WI_Data != IntPtr.Zero && IC_Manager_Agent.GetWriterParam(mcuInfo, ref oWriterParam))
                    {
                        if (mcuInfo.ParameterType == ManagerType.emParamType.emeWriterProParam || mcuInfo.ParameterType == ManagerType.emParamType.emeWriterPro2Param ||
                                mcuInfo.ParameterType == ManagerType.emParamType.emGangWriter00Param || mcuInfo.ParameterType == ManagerType.emParamType.emElinkPro2Param)
                        {
                            if (SupportDIPCovert)
                            {
                                bool b = Syvadex.Util.Tool.TryUpdateFieldValue(oWriterParam, "DIP_Covert", DIPCovert == 1);
                                if (b) changeCnt++;
                            }
                            // The trim value is written only for an index inside
                            // WriterTrimHexList; -1 or a stale index leaves TrimRC_VDD as it is.
                            if (SupportWriterTrim && WriterTrimHexList != null && WriterTrimHexList.Count > WriterTrimIndex && WriterTrimIndex >= 0)
                            {
                                bool b = Syvadex.Util.Tool.TryUpdateFieldValue(oWriterParam, "TrimRC_VDD", WriterTrimHexList[WriterTrimIndex]);
                                if (b) changeCnt++;
                            }
                            if (changeCnt > 0)
                            {
                                IC_Manager_Agent.UpdateWriterParam(ref mcuInfo, oWriterParam);
                                menuViewModel.Settings.HasDownload = false;
                            }
                        }
                    }
                    if (changeCnt > 0)
                        HOPE5000.Core.IC_Manager_Agent.UpdateMcuInfo<HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit>(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                }
            }
        }

        /// <summary>
        /// Maps each package name to an image key; many names share one key, for example every DIP
        /// package from 8 to 40 pins maps to "40DIP-A". Calling it again builds a fresh dictionary,
        /// so the Add calls do not collide.
        /// </summary>
        private void InitPackageDic()
        {
            _packageDic = new Dictionary<string, string>();
            _packageDic.Add("ICP(e-CON12A)", "e-CON12A");
            _packageDic.Add("ICP(e-CON12C)", "e-CON12C");
            _packageDic.Add("ICP(e-CON12E)", "e-CON12E");
            _packageDic.Add("6DFN(2*2*0.35)-A", "6DFN35-A");
            _packageDic.Add("6SOT23-A", "6SOT23-A");
            _packageDic.Add("6DFN(2*2*0.75)-A", "16NSOP-A");
            _packageDic.Add("8SOP-A", "16NSOP-A");
            _packageDic.Add("8SOP-B", "16NSOP-A");
            _packageDic.Add("8SOP-C", "16NSOP-A");
            _packageDic.Add("16NSOP-A", "16NSOP-A");
            _packageDic.Add("16NSOP-B", "16NSOP-A");
            _packageDic.Add("16NSOP-C", "16NSOP-A");
            _packageDic.Add("8DIP-A", "40DIP-A");
            _packageDic.Add("8DIP-B", "40DIP-A");
            _packageDic.Add("8DIP-C", "40DIP-A");
            _packageDic.Add("16DIP-A", "40DIP-A");
            _packageDic.Add("16DIP-B", "40DIP-A");
            _packageDic.Add("16DIP-C", "40DIP-A");
            _packageDic.Add("18DIP-A", "40DIP-A");
            _packageDic.Add("20DIP-A", "40DIP-A");
            _packageDic.Add("20DIP-B", "40DIP-A");
            _packageDic.Add("20DIP-C", "40DIP-A");
            _packageDic.Add("24SKDIP-A", "40DIP-A");
            _packageDic.Add("24SKDIP-B", "40DIP-A");
            _packageDic.Add("28SKDIP-A", "40DIP-A");
            _packageDic.Add("40DIP-A", "40DIP-A");
            _packageDic.Add("10MSOP-A", "10MSOP-A");
            _packageDic.Add("10MSOP-B", "10MSOP-A");
            _packageDic.Add("10SOP-A", "10SOP-A");
            _packageDic.Add("10DFN-A", "10DFN-A");
            _packageDic.Add("16QFN(3*3)-A", "16QFN3-A");
            _packageDic.Add("16QFN(4*4)-A", "16QFN4-A");
            _packageDic.Add("14SOP-A", "28SOP-A");
            _packageDic.Add("16SOP-A", "28SOP-A");
            _packageDic.Add("18SOP-A", "28SOP-A");
            _packageDic.Add("20SOP-A", "28SOP-A");
            _packageDic.Add("20SOP-B", "28SOP-A");
            _packageDic.Add("20SOP-C", "28SOP-A");
            _packageDic.Add("24SOP-A", "28SOP-A");
            _packageDic.Add("24SOP-B", "28SOP-A");
            _packageDic.Add("28SOP-A", "28SOP-A");
            _packageDic.Add("28SOP-B", "28SOP-A");
            _packageDic.Add("16TSSOP-A", "20TSSOP-A");
            _packageDic.Add("20TSSOP-A", "20TSSOP-A");
            _packageDic.Add("20SSOP(209MIL)-A", "30SSOP-A");
            _packageDic.Add("20SSOP(209MIL)-B", "30SSOP-A");
            _packageDic.Add("20NSOP-A", "20NSOP-A");
            _packageDic.Add("20QFN(4*4)-A", "20QFN4-A");
            _packageDic.Add("20QFN(4*4)-B", "20QFN4-A");
            _packageDic.Add("20QFN(5*5)-A", "20QFN5-A");
            _packageDic.Add("16SSOP(150MIL)-A", "28SSOP-A");
            _packageDic.Add("16SSOP(150MIL)-B", "28SSOP-A");
            _packageDic.Add("16SSOP(150MIL)-C", "28SSOP-A");
            _packageDic.Add("20SSOP(150MIL)-A", "28SSOP-A");
            _packageDic.Add("20SSOP(150MIL)-B", "28SSOP-A");
            _packageDic.Add("24SSOP(150MIL)-A", "28SSOP-A");
            _packageDic.Add("24SSOP(150MIL)-B", "28SSOP-A");
            _packageDic.Add("28SSOP(150MIL)-A", "28SSOP-A");
            _packageDic.Add("28SSOP(150MIL)-B", "28SSOP-A");
            _packageDic.Add("24QFN(3*3)-A", "24QFN3-A");
            _packageDic.Add("24QFN(4*4)-A", "24QFN4-A");
            _packageDic.Add("28QFN(4*4)-A", "28QFN4-A");
            _packageDic.Add("28QFN(4*4)-B", "28QFN4-A");
            _packageDic.Add("32QFN(4*4)-A", "32QFN4-A");
            _packageDic.Add("32QFN(5*5)-A", "32QFN5-A");
            _packageDic.Add("40QFN(6*6)-A", "40QFN6-A");
            _packageDic.Add("44LQFP-A", "44LQFP1-A");
            _packageDic.Add("44LQFP-B", "44LQFP1-A");
            _packageDic.Add("44LQFP(FP2.0)-A", "44LQFP2-A");
            _packageDic.Add("44LQFP(FP2.0)-B", "44LQFP2-A");
            _packageDic.Add("44QFP-A", "44QFP-A");
            _packageDic.Add("44QFP-B", "44QFP-A");
            _packageDic.Add("44QFP-C", "44QFP-A");
            _packageDic.Add("46QFN-A", "46QFN-A");
            _packageDic.Add("46QFN-B", "46QFN-A");
            _packageDic.Add("48LQFP", "48LQFP-A");
            _packageDic.Add("48LQFP-A", "48LQFP-A");
            _packageDic.Add("48LQFP-B", "48LQFP-A");
            _packageDic.Add("48LQFP-C", "48LQFP-A");
            _packageDic.Add("48SSOP-A", "56SSOP-A");
            _packageDic.Add("56SSOP-A", "56SSOP-A");
            _packageDic.Add("52LQFP-A", "52LQFP-A");
            _packageDic.Add("52QFP-A", "52QFP-A");
            _packageDic.Add("52QFP-B", "52QFP-A");
            _packageDic.Add("52QFP-C", "52QFP-A");
            _packageDic.Add("64LQFP(7*7)-A", "64LQFP7-A");
            _packageDic.Add("64LQFP(7*7)-B", "64LQFP7-A");
            _packageDic.Add("64LQFP(7*7)-C", "64LQFP7-A");
            _packageDic.Add("80LQFP-A", "80LQFP-A");
            _packageDic.Add("80LQFP-B", "80LQFP-A");
            _packageDic.Add("100LQFP-A", "100LQFP-A");
            _packageDic.Add("100QFP-A", "100QFP-A");
        }

        /// <summary>
        /// 實作 Handle 泛型方法。這個回呼方法負責接收從事件總線送出來的訊息。
        /// </summary>
        /// <param name="message">收到的訊息</param>
        public System.Threading.Tasks.Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            // Unknown actions are ignored. Every case runs synchronously and the method returns an
            // already completed task.
            switch (message.sAction)
            {
                case "ShowInfo":
                    ShowInfo((string)message.sMessage);
                    break;
                case "UpdateWriterInfo":
                    UpdateWriterInfo();
                    break;
                case "UpdateComplexInfo":
                    UpdateComplexInfo();
                    break;
                default:
                    break;
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// True only when both arrays have the same length and equal bytes at every index; two
        /// empty arrays compare equal.
        /// </summary>
        public static bool CompareByteArray(Byte[] bt1, Byte[] bt2)
        {
            int l1 = bt1.Length;
            int l2 = bt2.Length;

            if (l1 != l2)
            {
                return false;
            }

            for (int i = 0; i < l1; i++)
            {
                if (bt1[i] != bt2[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Resolves one info item to text. A string starting with "$" is shown literally without
        /// the "$" ("$Done" gives "Done", "$" alone gives ""). Any other string is looked up as a
        /// message key, and a Func&lt;string&gt; is invoked each time.
        /// </summary>
        private string GetInfoStr(object info)
        {
            string strInfo = "";
            if (info!= null)
            {
                string sType = info.GetType().FullName;
                // Types are compared by exact full name, so any object that is neither a string
                // nor a Func<string> resolves to "".
                if (sType.Equals(typeof(string).FullName))
                {
                    string s = (string)info;
                    if (s.StartsWith("$"))
                    {
                        if (s.Length > 1)
                            strInfo = s.Substring(1);
                    }
                    else
                    {
                        strInfo = Singleton<HOPE5000.Core.Writer_Manager_Agent>.Instance.GetMessage(s, "");
                    }
                }
                else if (sType.Equals(typeof(Func<string>).FullName))
                {
                    Func<string> funcStr = (Func<string>)info;
                    strInfo = funcStr();
                }
            }
            return strInfo;
        }
        /// <summary>
        /// Appends the resolved text as one line and records the raw item so UpdateComplexInfo can
        /// regenerate it. Items that resolve to empty are neither shown nor recorded.
        /// </summary>
        public String ShowComplexInfo(object info)
        {
            String strInfo = GetInfoStr(info);
            if (!String.IsNullOrEmpty(strInfo))
            { 
                ComplexInfoList.Add(info);
                TextInfo += (strInfo + "\r\n");
            }
            return strInfo;
        }

        /// <summary>
        /// Rebuilds TextInfo from the recorded items only, re-resolving each one; lines added
        /// through ShowInfo are not recorded and disappear on rebuild.
        /// </summary>
        public void UpdateComplexInfo()
        {
            String str = "";
            foreach(var info in ComplexInfoList)
            {
                String strInfo = GetInfoStr(info);
                if (!String.IsNullOrEmpty(strInfo))
                {
                    str += (strInfo + "\r\n");
                }
            }
            TextInfo = str;
        }

        /// <summary>
        /// Appends the text as given plus a line break, without recording it in ComplexInfoList.
        /// </summary>
        public void ShowInfo(String strInfo)
        {
            TextInfo += (strInfo + "\r\n");
        }
    }
}

/*
 * Drives a 32-bit MCU programming page. It lists the connected writers, derives capability flags
 * on Settings from the selected one, writes user choices into the writer parameter struct inside
 * the MCU info, rebuilds the CRC range list and runs writer actions on a background task.
 * UpdateMCUInfo refreshes the CRC list and then calls UpdateWriterInfo, whose WriterSelectIndex
 * assignment triggers OnDeviceChanged. OnDeviceChanged (re)attaches OnParamFieldValueChanged,
 * which then writes later package, file position and buzzer changes back. Most methods read and
 * write self.mcuInfoNBit.pInfo through IC_Manager_Agent and clear Settings.HasDownload or
 * HasSetWriter when data or selection changes. Clear detaches every handler and must be the last
 * call.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Conditions;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Message;
using HOPE5000.Model;
using HOPE5000.UI;
using HOPE5000.ViewModels.Dialogs;
using Syvadex.Util;
using UICoreFramework.Dialogs;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using HOPE5000.Views.Dialogs;
using static HOPE5000.Core.MCU_INFO_32BIT;
using System.Diagnostics;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// Conductor whose child items are the hex data and smart programming view models; ShowSubView
    /// activates one of them, and Handle reacts to MyActionMessage broadcasts from the event
    /// aggregator.
    /// </summary>
    public class HT32SubBaseSettingViewModel : ConductorViewModelBase, IHandle<MyActionMessage>
    {
        /// <summary>
        /// Special return codes of WMD_UpdateFirmware as seen through CheckFW: ExecuteAction treats
        /// ErrorFailToFoundWriter as "firmware update needed" and ErrorWriterReset as "writer
        /// reset", and proceeds with the action on both after the user confirms.
        /// </summary>
        private const int ErrorFailToFoundWriter = 73748;
        private const int ErrorWriterReset = 73757;

        /// <summary>
        /// Valid range 0..14, enforced by the FileIndex setter; a change is written to the FilePos
        /// field of the writer parameters.
        /// </summary>
        private int _FileIndex;       
        private BindableCollection<WriterInfoModel> _WriterList;
        private BindableCollection<PackageModel> _PackageCol;
        /// <summary>
        /// -1 means no writer selected; GetSelectWriter returns null for it.
        /// </summary>
        int _WriterSelectIndex = -1;
        /// <summary>
        /// -1 means no package selected; OnParamFieldValueChanged ignores out-of-range values.
        /// </summary>
        int _PackageSelectIndex = -1;
        private SettingModel _Settings;//用户MTP设置
        /// <summary>
        /// Checked file this page edits; its mcuInfoNBit.pInfo handle is passed by ref to most
        /// IC_Manager_Agent calls, and the same object is given to both child view models.
        /// </summary>
        private CheckFileInfoModel self;
        ChecksumRangeCRCModel _SelectRangeCRC;
        BindableCollection<ChecksumRangeCRCModel> _RangeCRCList;
        /// <summary>
        /// Chooses which dialog OpenProjSetting opens; UpdateMCUInfo sets it from the MCU option
        /// format.
        /// </summary>
        int _ProjSettingSelectIndex = -1;

        public HT32HexDataViewModel hexDataViewModel { get; private set; }
        public HT32SmartProgrammingViewModel smartProgrammingViewModel { get; private set; }
        /// <summary>
        /// Values outside 0..14, or equal to the current one, are dropped without notification,
        /// e.g. assigning 15 keeps the old index and nothing is written to the parameters.
        /// </summary>
        public int FileIndex
        {
            get => _FileIndex; set
            {
                if (value != _FileIndex && value >= 0 && value <= 14)
                {
                    _FileIndex = value;
                    NotifyOfPropertyChange(() => FileIndex);
                }
            }
        }
        /// <summary>
        /// Notifies even when the value is unchanged, so every assignment re-runs OnDeviceChanged;
        /// UpdateWriterInfo relies on this to refresh the flags when the same index is selected
        /// again.
        /// </summary>
        public int WriterSelectIndex
        { 
            get => _WriterSelectIndex;
            set { _WriterSelectIndex = value; NotifyOfPropertyChange(() => WriterSelectIndex); }
        }
        public BindableCollection<WriterInfoModel> WriterList
        { get => _WriterList;
            set { _WriterList = value; NotifyOfPropertyChange(() => WriterList); }
        }
        /// <summary>
        /// Notifies only on a real change, so re-assigning the same package index writes nothing to
        /// the parameters.
        /// </summary>
        public int PackageSelectIndex
        {
            get => _PackageSelectIndex;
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
            set { _PackageCol = value; NotifyOfPropertyChange(() => PackageCol); }
        }
        public SettingModel Settings
        {
            get => _Settings;
            set { _Settings = value; NotifyOfPropertyChange(() => Settings); }
        }
        /// <summary>
        /// Read on each access from the main view's active menu; CheckFW uses it for the "update
        /// firmware without prompt" option.
        /// </summary>
        MenuViewModel menuViewModel
        {
            get => MainViewModel.mainView.ActiveMenu;
        }

        /// <summary>
        /// OnDeviceChanged and OnParamFieldValueChanged are not attached here: UpdateWriterInfo
        /// attaches the first and OnDeviceChanged attaches the second, so parameter writes start
        /// only after the first writer refresh.
        /// </summary>
        public HT32SubBaseSettingViewModel(CheckFileInfoModel self) : base()
        {
            this.self = self;
            this.Settings = self.Settings;
            IoC.Get<IEventAggregator>().Subscribe(this);
            hexDataViewModel = new HT32HexDataViewModel(self);
            smartProgrammingViewModel = new HT32SmartProgrammingViewModel(self);
            Settings.PropertyChanged += OnSettingChanged;
            PropertyChanged += OnCurrentDeviceChanged;
        }

        /// <summary>
        /// Only logs whether Parent was cleared when the object is collected.
        /// </summary>
        ~HT32SubBaseSettingViewModel()
        {
            Console.WriteLine("~HT32SubBaseSettingViewModel, parent is null= {0}", Parent == null);
        }

        #region SettingModel
        /// <summary>
        /// Keeps the hex data colour in step with the download state: HasDownload true gives blue,
        /// false gives red.
        /// </summary>
        public void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("HasDownload" == e.PropertyName)
            {
                UpdateHexDataColor(Settings.HasDownload);
            }
        }
        /// <summary>
        /// Whenever CurrentDeviceName notifies (OnDeviceChanged assigns it on each selection), the
        /// download state and the "writer set" state are cleared, so neither carries over to
        /// another writer.
        /// </summary>
        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("CurrentDeviceName" == e.PropertyName)
            {
                Settings.HasDownload = false;
                OnTabChecked();
                Console.WriteLine("OnCurrentDeviceChanged...");
            }
        }
        #endregion

        /// <summary>
        /// Reverses every subscription this class makes, including the two Settings handlers, then
        /// tears down the child view models. Afterwards self and Settings are null, so any handler
        /// or method that dereferences them would throw.
        /// </summary>
        public override void Clear()
        {
            PropertyChanged -= OnDeviceChanged;
            PropertyChanged -= OnParamFieldValueChanged;
            PropertyChanged -= OnCurrentDeviceChanged;
            Settings.PropertyChanged -= OnSettingChanged;
            Settings.PropertyChanged -= OnParamFieldValueChanged;
            hexDataViewModel.Clear();
            hexDataViewModel.Parent = null;
            hexDataViewModel = null;
            smartProgrammingViewModel.Clear();
            smartProgrammingViewModel.Parent = null;
            smartProgrammingViewModel = null;
            // The active child is closed before Items is emptied so it goes through its
            // deactivation.
            DeactivateItem(ActiveItem, true);
            ActiveItem = null;
            if (null != Items && Items.Count > 0)
            {
                Items.Clear();
            }
            self = null;
            Settings = null;
            WriterList = null;
            PackageCol = null;
        }
        public override void Unsubscribe()
        {
            IoC.Get<IEventAggregator>().Unsubscribe(this);
        }
      
        /// <summary>
        /// Queries the writers that support this MCU and are connected, then picks the index to
        /// select. Order: same Name as the current selection, then a matching device ID, then the
        /// same DeviceType; with no current selection and loadHistory, the first history entry
        /// matching a writer's DeviceType wins; otherwise index 0. selWriterIdx stays -1 only when
        /// the list is empty or null.
        /// </summary>
        BindableCollection<WriterInfoModel> GetNewWriterInfo(ref int selWriterIdx,  bool loadHistory = false)
        {
            // Captured before WriterList is replaced, because GetSelectWriter indexes the current
            // list.
            WriterInfoModel selWriter = GetSelectWriter();

            var retMap = Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(self.mcuInfoNBit, true);

            selWriterIdx = -1;
            List<WriterInfoModel> list = retMap;
            if (null != list && list.Count > 0)
            {
                //Preference order:Name-->ID--->DeviceType--> History-->Default
                if (null != selWriter)
                {
                    selWriterIdx = list.IndexOf(m => m.Name.Equals(selWriter.Name));
                    if (selWriterIdx < 0)
                    {
                        selWriterIdx = list.IndexOf(m => WriterInfoModel.IsMatchDeviceID(selWriter, m));

                        if (selWriterIdx >= 0)
                        {
                            Console.WriteLine("id select=" + list[selWriterIdx].Name);
                        }
                    }
                    else
                    {
                        Console.WriteLine("name select=" + list[selWriterIdx].Name);
                    }
                    if (selWriterIdx < 0)
                    {
                        selWriterIdx = list.IndexOf(m => m.writerStruct.DeviceType== selWriter.writerStruct.DeviceType);

                        if (selWriterIdx >= 0)
                        {
                            Console.WriteLine("DeviceType select=" + list[selWriterIdx].Name);
                        }
                    }
                }
                else if (loadHistory)
                {
                    // History entries are tried in list order, and the first one that matches any
                    // connected writer decides the selection.
                    var history = Settings.HistoryDeviceSelectionList;
                    if (null!= history && history.Count>0)
                    {
                        foreach(var s in history)
                        {
                            // History entries are stored as text, so DeviceType is turned into a
                            // string by concatenation before comparing.
                            selWriterIdx= list.IndexOf(m => (m.writerStruct.DeviceType+"")== s);
                            if (selWriterIdx>=0)
                            {
                                Console.WriteLine("History select=" + list[selWriterIdx].Name);
                                break;
                            }
                        }
                    }
                }
                // Nothing matched, so the first connected writer is chosen; a non-empty list
                // therefore always ends with a selection.
                if (selWriterIdx < 0)
                {
                    selWriterIdx = 0;
                }
            }
            return new BindableCollection<WriterInfoModel>(list);
        }
        /// <summary>
        /// Maps three property changes to a writer parameter field and a typed value:
        /// PackageSelectIndex gives UserSelectProgrammingPackage as the package string, FileIndex
        /// gives FilePos as a byte, and BuzzerSelectIndex gives BuzzerControl as a byte. It is
        /// attached to both this object and Settings, so one handler serves both sources; any other
        /// property leaves field empty and changes nothing.
        /// </summary>
        public void OnParamFieldValueChanged(object sender, PropertyChangedEventArgs e)
        {
            string field = "";
            Object val=null;
            if ( "PackageSelectIndex"== e.PropertyName)
            {
                // An index outside PackageCol leaves field empty, so nothing is written and no
                // flags are cleared.
                if(null!= PackageCol && PackageSelectIndex>=0 && PackageCol.Count>PackageSelectIndex)
                {
                    field = "UserSelectProgrammingPackage";
                    val = PackageCol[PackageSelectIndex].Package;
                }
            }
            else if ("FileIndex" == e.PropertyName)
            {
                field = "FilePos";
                val = (byte)FileIndex;
            }
            else if("BuzzerSelectIndex"== e.PropertyName)
            {
                field = "BuzzerControl";
                val = (byte)Settings.BuzzerSelectIndex;
            }

           
            if(!string.IsNullOrEmpty(field))
            {
                object mcu = null;
                // Both flags are cleared before the update is tried, so they are reset even when
                // reading the MCU info or the parameters fails.
                Settings.HasDownload = false;
                Settings.HasSetWriter = false;//MUST BE HERE,SAFETY
                // Read-modify-write chain: get the MCU info object, get its parameter struct, set
                // the field, put the struct back into the MCU object, then store the MCU object
                // into pInfo. The change reaches pInfo only through the last call.
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcu) && null != mcu)
                {
                    object param = null;
                    if((IC_Manager_Agent.GetWriterParam(mcu, ref param) && null != param)
                        && Tool.TryUpdateFieldValueEx(param, field, val))
                    {
                        IC_Manager_Agent.UpdateWriterParam(ref mcu, param);
                       
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu, true);
                        Console.WriteLine("OnParamFieldValueChanged-->UpdateWriterParam, {0}={1}", field, val.ToString());
                    }
                }
            }

        }

        #region Read Action
        /// <summary>
        /// Reacts only to WriterSelectIndex. It rebuilds the display strings and capability flags
        /// from the selected writer, with empty, "N/A" or false values when none is selected. When
        /// the writer type stored in the MCU info differs, it backs up the old parameters, restores
        /// saved ones for the new type and rebuilds the package list.
        /// </summary>
        public void OnDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("WriterSelectIndex" == e.PropertyName)
            {
                Console.WriteLine("WriterSelectIndex changed...");
                WriterInfoModel selectWriter = GetSelectWriter();
                bool isSelectWriter = null != selectWriter;
                bool hasPackage = false;
                CurrentDeviceName = isSelectWriter ? selectWriter.Name : "";
                FW = isSelectWriter ? Writer_Manager_Agent.GetWriterFW(selectWriter.writerStruct) : "";
                WriterIDStr = isSelectWriter ? Writer_Manager_Agent.GetWriterIDStr(selectWriter.writerStruct) : "N/A";

                // With no writer, the device type is the enum value 0, so every type comparison
                // below is false.
                ManagerType.DeviceEnumType deviceType = (ManagerType.DeviceEnumType)(isSelectWriter ? (int)selectWriter.writerStruct.DeviceType : 0);
                Settings.canUseCounter = isSelectWriter ? ManagerType.CanUseCounter(selectWriter.writerStruct.DeviceType) : false;
                Settings.HasWriterConnect = isSelectWriter;
                Settings.HasBuzzer = deviceType == ManagerType.DeviceEnumType.em_eWriter32;

                //Bootloader only identify Writer Pro firmware.
                Settings.IsBootloaderSate = isSelectWriter ? selectWriter.writerStruct.DeviceName.ToLower().EndsWith("bootloader") : false;

                // Flash reset is offered for exactly five writer types: the two Pro2 types and the
                // three GangWriter00 types.
                Settings.HasResetWriterFlash = deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8 || deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_32
                    || deviceType == ManagerType.DeviceEnumType.em_GangWriter00_8 || deviceType == ManagerType.DeviceEnumType.em_GangWriter00_32 || deviceType == ManagerType.DeviceEnumType.em_GangWriter00_Others;
                // em_eWriterPro2_8 counts for document management only when its firmware major
                // version is not the given constant; the two 32-bit types always count.
                Settings.CanManageDoc = deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_32 || (deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8 && selectWriter.writerStruct.FirmwareMajorVersion != (ushort)41729)
                    || deviceType == ManagerType.DeviceEnumType.em_GangWriter00_32;
                // Compares enum names by prefix, so every type whose name starts with
                // em_eWriterPro's name qualifies, e.g. em_eWriterPro2_8 and em_eWriterPro2_32.
                Settings.SupportAutoSetting = deviceType.ToString().StartsWith(ManagerType.DeviceEnumType.em_eWriterPro.ToString());

                // A newly selected writer always requires the smart settings to be checked again
                // before an action.
                smartProgrammingViewModel.IsNeedCheckSmartSetting = true;
                object mcu = null;
                object param = null;
                List<string> packagelist = new List<string>();
                string swverStr = "";
                bool hasSetWriter = false;
                ManagerType.emParamType lastParamType = ManagerType.emParamType.emNoneParam;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcu) && null != mcu && mcu is MCU_Info_32Bit)
                {
                    MCU_Info_32Bit mcuInfo = (MCU_Info_32Bit)mcu;

                    // A non-zero ParameterType means parameters for the previous writer type
                    // exist. They are stored in WriterParamBackupMap under that type, replacing
                    // any older entry, so a later switch back to that type can restore them.
                    if(0 != (int)mcuInfo.ParameterType)
                    {
                        object br = null;
                        if(IC_Manager_Agent.GetWriterParam(mcuInfo, ref br))
                        {
                            var map = Settings.WriterParamBackupMap;
                            WriterParamBackupModel m = new WriterParamBackupModel(mcuInfo.ParameterType, br);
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

                    // True only when the selected writer's type differs from the one recorded in
                    // the MCU info; reselecting a writer of the same type skips the restore, the
                    // package rebuild and the parameter write-back.
                    hasSetWriter = mcuInfo.DeviceType != deviceType;
                    if (hasSetWriter)//should reset some param
                    {
                        mcuInfo.DeviceType = deviceType;
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                    }
                    // The new parameter struct is filled from the backup saved for
                    // mcuInfo.ParameterType as it stands after UpdateMcuInfo, passing the three
                    // listed field names to the copy. Without a backup, the history map keyed by
                    // the type's string form is used.
                    if (hasSetWriter && 0!= mcuInfo.DeviceType && IC_Manager_Agent.GetWriterParam(mcuInfo, ref param))
                    {
                        if (Settings.WriterParamBackupMap.ContainsKey(mcuInfo.ParameterType))
                        {
                            var model = Settings.WriterParamBackupMap[mcuInfo.ParameterType];
                            Tool.TryCopyFiledsValue(model.ParamStructObj, param,new string[] { "SW_Version" , "SubParamType", "Param" });
                        }
                        else
                        {
                            string paramTypeStr = mcuInfo.ParameterType+"";
                            if (Settings.WriterParamHistoryMap.ContainsKey(paramTypeStr))
                            {
                                HistoryDocWriterSettingModel model = Settings.WriterParamHistoryMap[paramTypeStr];
                                Tool.TryCopyFiledsValue(model, param);
                            }
                        }
                    }

                    lastParamType = mcuInfo.ParameterType;
                    // The package text is a comma-separated list: entries are trimmed, and empty
                    // entries and duplicates are dropped, e.g. "ICP, SOP8,,ICP" yields ICP and
                    // SOP8.
                    string packStr = mcuInfo.OptionalItems.SupportProgrammingPackages;
                    hasPackage = !string.IsNullOrEmpty(packStr);
                    if (hasPackage)
                    {
                        Console.WriteLine("packages:" + packStr);
                    }
                    string[] packTemp = mcuInfo.OptionalItems.SupportProgrammingPackages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string pack in packTemp)
                    {
                        string pk = pack.Trim();
                        if (!string.IsNullOrEmpty(pk) && !packagelist.Contains(pk))
                        {
                            packagelist.Add(pk);
                        }
                    }

                    // Looked up for the current parameter type and written into the SW_Version
                    // field further below.
                    swverStr = GetSWVersionStr(mcuInfo.ParameterType);
                    mcu = mcuInfo;
                }

                // The package selector is shown only when a writer is selected and the MCU lists
                // at least one package.
                HasPackage = isSelectWriter && hasPackage;
                bool hasParam = null!= param;
                // The file-position field exists only for the two 32-bit writer parameter types.
                HasFilePos = lastParamType == ManagerType.emParamType.emeWriterPro2_32Param || lastParamType == ManagerType.emParamType.emGangWriter00_32Param;

                // The field handler is detached while the UI is loaded from the parameters.
                // Otherwise setting BuzzerSelectIndex, FileIndex or PackageSelectIndex here would
                // write each value back and clear HasDownload and HasSetWriter in the middle of
                // the update. Removing it first also keeps the re-attach below from creating a
                // second subscription.
                PropertyChanged -= OnParamFieldValueChanged;
                Settings.PropertyChanged -= OnParamFieldValueChanged;

                if (hasSetWriter)
                {
                    if (hasParam)
                    {
                        #region HasBuzzer 
                        if (Settings.HasBuzzer)
                        {
                            // The starting value 2 is used when GetFieldValue leaves the ref
                            // unchanged.
                            byte buzzer = 2;
                            Tool.GetFieldValue(param, "BuzzerControl", ref buzzer);
                            Settings.BuzzerSelectIndex = buzzer;
                        }
                        #endregion 
                        #region HasFilePos
                        if (HasFilePos)
                        {
                            byte filePos = 0;
                            Tool.GetFieldValue(param, "FilePos", ref filePos);
                            FileIndex = filePos;
                        }
                        #endregion
                        Tool.TryUpdateFieldValue(param, "SW_Version", swverStr);
                        //package
                        if (hasPackage && packagelist.Count > 0)
                        {
                            var tempPack = new BindableCollection<PackageModel>();
                            foreach (string p in packagelist)
                            {
                                var pm = new PackageModel(p, self.mcuInfoNBit.pInfo.InfoType, MCU, false, CurrentDeviceName);
                                tempPack.Add(pm);
                            }
                            string paramPack = "";
                            Tool.GetFieldValue(param, "UserSelectProgrammingPackage", ref paramPack);
                            // Package choice: keep the one stored in the parameters if it is
                            // listed, else "ICP(e-CON12C)", else the first entry starting with
                            // "ICP", else index 0. The chosen name is written back, e.g. list
                            // SOP8, ICP(X) with an unlisted stored value gives index 1 and ICP(X).
                            int idx = tempPack.IndexOf(s => s.Package == paramPack);
                            if (idx < 0)
                            {
                                idx = tempPack.IndexOf(s => s.Package == "ICP(e-CON12C)");
                                if (idx < 0)
                                {
                                    idx = tempPack.IndexOf(s => s.Package.StartsWith("ICP"));
                                }
                                if (idx < 0)
                                {
                                    idx = 0;
                                }
                                paramPack = tempPack[idx].Package;
                                Tool.TryUpdateFieldValue(param, "UserSelectProgrammingPackage", paramPack);
                            }

                            // The collection is replaced before the index is set, so the index
                            // always refers to the new list.
                            PackageCol = tempPack;
                            PackageSelectIndex = idx;
                        }
                       
                        // The edited parameters go back into the MCU object and then into pInfo,
                        // the same order as in OnParamFieldValueChanged.
                        IC_Manager_Agent.UpdateWriterParam(ref mcu, param);
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu, true);
                    }
                }

                
                PropertyChanged += OnParamFieldValueChanged;
                Settings.PropertyChanged += OnParamFieldValueChanged;

                // The package popup is told to close whenever no package applies, including when
                // no writer is selected.
                if (!HasPackage)
                {
                    IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePackagePopup" });
                }

            }
        }
        /// <summary>
        /// For the selected package, only names starting with "ICP" open a web page in the shell,
        /// parameterised with the current MCU name.
        /// </summary>
        public void PackageImageClick()
        {
            if(null!= PackageCol && PackageCol.Count>0 && PackageSelectIndex >= 0)
            {
                string pack=  PackageCol[PackageSelectIndex].Package;
                if(pack.StartsWith("ICP"))
                {
                    App.ShellExecute(IntPtr.Zero, "open", string.Format("https://www.vendor.example/page/vg/{0}", MCU), null, null, ShellExecuteShowCommand.ShowNormal);
                }
            }
        }
        #endregion

        #region HT32SubBaseSettingView
        /// <summary>
        /// Refresh order: MCU name, the CRC list (which also returns the MCU info), data size, the
        /// driver version with '_' replaced by '-', and the option format. Format0 maps to project
        /// setting 0, Format1 and Format2 map to 1, and other formats keep the old index. Writers,
        /// hex data and smart info follow. HasBuzzer is reset first and becomes true again only
        /// when OnDeviceChanged finds an em_eWriter32 writer.
        /// </summary>
        public override void UpdateMCUInfo()
        {
            Settings.HasBuzzer = false;
            MCU = self.mcuInfoNBit.mcuName;
            // UpdateRangeCRC returns null when the MCU info has no file type, and then the size,
            // driver and option settings are left unchanged.
            var tempMcu= UpdateRangeCRC();
            if (null!= tempMcu && tempMcu is MCU_Info_32Bit)
            {
                MCU_Info_32Bit mcuInfo = (MCU_Info_32Bit)tempMcu;
                Settings.DataSizeByBytes = mcuInfo.DataInfo.DataSizeByBytes;
                this.DRV = mcuInfo.DriverVersion.Replace('_', '-');

                emOptionType optionType = mcuInfo.OptionType;
                Settings.OptionType = optionType + "";
                if(emOptionType.emOptionFormat0== optionType)
                {
                    ProjSettingSelectIndex = 0;
                }
                else if (emOptionType.emOptionFormat1 == optionType || emOptionType.emOptionFormat2 == optionType)
                {
                    ProjSettingSelectIndex = 1;
                }
            }
            // Loads writers with history but keeps the current selection first; this triggers
            // OnDeviceChanged through WriterSelectIndex.
            UpdateWriterInfo(false, true);
            hexDataViewModel.UpdateMCUData(false);
            smartProgrammingViewModel.UpdateSmartInfo();
        }
        public override void OnTabChecked()
        {
            // Any tab change means the writer must be set again before it counts as configured.
            Settings.HasSetWriter = false;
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
        /// An empty error string from the smart programming view model means success; otherwise the
        /// message is shown with a "$" prefix and false is returned.
        /// </summary>
        public override bool SaveSetting()
        {
            bool ret = false;
           string errMsg= smartProgrammingViewModel.SaveSmartSetting();
           if(string.IsNullOrEmpty(errMsg))
            {
                ret = true;
            }
            else
            {
                ShowComplexInfo("$"+ errMsg);
            }
            return ret;
        }
        public override bool CheckSmartSetting()
        {
            // Saving runs only when the check passes, because && short-circuits.
            if(smartProgrammingViewModel.CheckSmartSetting(false)&& SaveSetting())
            {
                return true;
            }
            return false;
        }
        public override void AutoSmartSetting()
        {
            // Runs the smart programming action with the download flag off.
            ExecuteAction("ExecuteSmartProgramming", false);
        }
        /// <summary>
        /// WriterPro,DVKXX,...
        /// </summary>
        /// <returns></returns>
        public override WriterInfoModel GetSelectWriter()
        {
            // Returns null for the -1 index, an out-of-range index or a missing list.
            int selIdx = WriterSelectIndex;
            var writerList = WriterList;
            if(null!= writerList && selIdx >= 0 && selIdx < writerList.Count)
            {
                return writerList[selIdx];
            }
            return null;
        }
        /// <summary>
        /// The handler is removed and re-added around the list swap so exactly one OnDeviceChanged
        /// subscription exists. The following WriterSelectIndex assignment then runs it once
        /// against the new list, including when the returned index is -1.
        /// </summary>
        public override void UpdateWriterInfo(bool updatePackage = true, bool loadHistory = false)
        {
            int selIdx = -1;
            var tempList= GetNewWriterInfo(ref selIdx, loadHistory);
            PropertyChanged -= OnDeviceChanged;
            this.WriterList = tempList;
            PropertyChanged += OnDeviceChanged;
            WriterSelectIndex = selIdx;
        }

        /// <summary>
        /// 修改数据：code, data
        /// </summary>
        public override void ModifyProgramFile(IWindowManager windowManager)
        {
            // Opens the modify dialog on a copy of the current code, data and boot memory. On OK,
            // only buffers that differ from the current ones are taken over and sent to
            // HandleROMData, and then the CRC list is rebuilt. The download and writer-set states
            // are cleared on OK even when nothing changed.
            dynamic settings = new ExpandoObject();
            settings.Title = Lang.ModifyData;        
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            HT32HexDataModifyViewModel vm = new HT32HexDataModifyViewModel();
            hexDataViewModel.CopyTo(vm);

            if (true == windowManager.ShowDialog(vm, null, settings))
            {
                var map = new Dictionary<ManagerType.RomDataType, byte[]>(2);
                // Code is compared directly, while Data and BootMemory are taken only when the
                // dialog returns a non-null buffer.
                if(!hexDataViewModel.Code.SequenceEqual(vm.Code))
                {
                    hexDataViewModel.Code = vm.Code;
                    map.Add(ManagerType.RomDataType.emProgramROM, vm.Code);
                  
                }
                if(null!= vm.Data && !hexDataViewModel.Data.SequenceEqual(vm.Data))
                {
                    hexDataViewModel.Data = vm.Data;
                    map.Add(ManagerType.RomDataType.emDataROM, vm.Data);
                }

                if (null != vm.BootMemory && !hexDataViewModel.BootMemory.SequenceEqual(vm.BootMemory))
                {
                    hexDataViewModel.BootMemory = vm.BootMemory;
                    map.Add(ManagerType.RomDataType.emBootMemoryROM, vm.BootMemory);
                }

                // Edited data no longer matches what may already be on the writer, so the download
                // state is cleared; OnSettingChanged turns the hex view red.
                self.Settings.HasDownload = false;
                OnTabChecked();
                if (map.Count>0)
                {
                    IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref map);
                    UpdateRangeCRC();
                }
                
            }
        }

        /// <summary>
        /// The dialog receives this view model, the MCU info holder and the current download state,
        /// and is shown modally.
        /// </summary>
        public override void OpenReadLockICInfoView()
        {
            dynamic settings = new ExpandoObject();
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            settings.Title = Lang.ReadLockICInfo ;

            HT32ReadLockICInfoViewModel m = new HT32ReadLockICInfoViewModel();
            m.init(this, self.mcuInfoNBit, Settings.HasDownload);
            IoC.Get<IWindowManager>().ShowDialog(m, null, settings);
        }

        /// <summary>
        /// Tab 1 shows hex data and tab 2 shows smart programming; other values do nothing. Leaving
        /// for tab 1 clears HasDownload only when smart settings changed after a download that was
        /// not followed by setting the writer.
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
                this.ActivateItem(hexDataViewModel);
            }
            else if (2 == TabSelIndex)
            {              
                this.ActivateItem(smartProgrammingViewModel);
            }
        }
        public override bool IsNeedCheckSmartSetting()
        {
            return smartProgrammingViewModel.IsNeedCheckSmartSetting;
        }

        /// <summary>
        /// The warning and navigation flags are reset before checking, so results from an earlier
        /// check are not reported. On success without warnings, the smart check is marked as no
        /// longer needed, and with warnings it stays needed. On failure, the out value tells the
        /// caller whether to switch to the smart settings view.
        /// </summary>
        public override bool CheckSmartSettingAndSaveBeforeExecuteAction(out bool isGotoSmartSettingView)
        {
            isGotoSmartSettingView = false;
            smartProgrammingViewModel.HasSmartSettingWarring = false;
            smartProgrammingViewModel.IsGotoSmartSettingView = false;
            if ( smartProgrammingViewModel.CheckSmartSetting(true)&& SaveSetting())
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

        /// <summary>
        /// Go to page of Management
        /// </summary>
        public void OpenDocumentManageView()
        {
            // Closes the package popup and clears both states before handing over to the menu's
            // document management page.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePackagePopup" });
            Settings.HasDownload = false;
            OnTabChecked();
            MenuViewModel.OpenDocumentManageView(this);
        }

        #endregion

        #region Checksum Range && Range CRC
        /// <summary>
        /// Code,Data,Option,User System,AllCRC
        /// </summary>
        public ChecksumRangeCRCModel SelectRangeCRC
        {
            // Assigned only by OnRangeChanged when an item becomes selected, or set to null by
            // UpdateRangeCRC when the list is empty.
            get => _SelectRangeCRC;
            set
            {
                _SelectRangeCRC = value;
                NotifyOfPropertyChange(() => SelectRangeCRC);
            }
        }
        /// <summary>
        /// Code,Data,Option,User System,AllCRC
        /// </summary>
        public BindableCollection<ChecksumRangeCRCModel> RangeCRCList
        {
            get => _RangeCRCList;
            set
            {
                _RangeCRCList = value;
                NotifyOfPropertyChange(() => RangeCRCList);
            }
        }
        /// <summary>
        /// Rebuilds the CRC list from the option-format struct of the current MCU info and keeps
        /// the previous selection by name. If the info cannot be read or is not the 32-bit type, a
        /// newly constructed MCU_Info_32Bit is used instead. Returns null when FileType is 0;
        /// otherwise returns the MCU info used.
        /// </summary>
        public object UpdateRangeCRC()
        {
            MCU_Info_32Bit mcuInfo = new MCU_Info_32Bit();
            object tempMcOld = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref tempMcOld) && null != tempMcOld &&
                ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE == self.mcuInfoNBit.pInfo.InfoType)
            {
                mcuInfo = (MCU_Info_32Bit)tempMcOld;
            }
            if (0 == (int)mcuInfo.FileType)
            {
                return null;
            }
            var lastSel = SelectRangeCRC;
            object option = IC_Manager_Agent.HT32_GetOptionFormatStruct(mcuInfo);
            // Parallel arrays: itemsName1 holds field names in the option struct, and itemsName2
            // holds display labels at the same index. The last entry, AllCRC, gets a combined
            // label below.
            string[] itemsName1 = { "CodeCRC", "DataCRC", "OptionCRC", "UserSysDataCRC", "AllCRC" };
            string[] itemsName2 = { "Code", "Data", "Option", "User System Data", "AllCRC" };
            string allStr = "";
            var tempTarget = new BindableCollection<ChecksumRangeCRCModel>();
            for (int i = 0; i < itemsName1.Length; i++)
            {
                bool toTarget = false;
                uint crcVal = 0;
                // Format0 stores the CRC fields as uint and the other formats as ushort, which is
                // widened. In Format0 the DataCRC entry (index 1) is dropped when the MCU has no
                // data.
                if (mcuInfo.OptionType == emOptionType.emOptionFormat0)
                {
                    toTarget = Tool.GetFieldValue(option, itemsName1[i], ref crcVal);
                    if (1 == i && !mcuInfo.DataInfo.HasData)
                    {
                        toTarget = false;
                    }
                }
                else
                {
                    ushort val = 0;
                    toTarget = Tool.GetFieldValue(option, itemsName1[i], ref val);
                    crcVal = val;
                }
                if (toTarget)
                {
                    // Only the low 16 bits are kept, e.g. 0x1234ABCD becomes 0xABCD and is shown
                    // as "0xABCD" by the X4 format.
                    crcVal &= 0xFFFF;
                    // Each found item adds its label to allStr, joined with '+'. AllCRC takes that
                    // joined label only when at least two items contributed, otherwise its label
                    // is empty and it is left out. For example, Code and Option give
                    // "Code+Option", while Code alone gives no AllCRC row.
                    if (i < itemsName1.Length - 1)
                    {
                        if (allStr.Length > 0)
                        {
                            allStr += "+";
                        }
                        allStr += itemsName2[i];
                    }
                    else
                    {
                        if (allStr.Contains('+'))
                        {
                            itemsName2[i] = allStr;
                        }
                        else
                        {
                            itemsName2[i] = "";
                        }
                    }
                    if (!string.IsNullOrEmpty(itemsName2[i]))
                    {
                        ChecksumRangeCRCModel m = new ChecksumRangeCRCModel();
                        m.CRC = crcVal;
                        m.Name = itemsName2[i];
                        m.StrCRC = string.Format("0x{0}", crcVal.ToString("X4"));
                        // Each new row is subscribed so that selecting it updates SelectRangeCRC;
                        // the old rows are unsubscribed below before the list is replaced.
                        m.PropertyChanged += OnRangeChanged;
                        tempTarget.Add(m);
                    }
                }
            }
            //remove old 
            if (null != RangeCRCList && RangeCRCList.Count > 0)
            {
                foreach (var m in RangeCRCList)
                {
                    m.PropertyChanged -= OnRangeChanged;
                }
            }

            RangeCRCList = tempTarget;
            if (RangeCRCList.Count > 0)
            {
                int selIdx = -1;
                // The selection is restored by label; if that label is gone, the last row is
                // selected, which is the combined AllCRC row when it exists. SelectRangeCRC
                // follows through OnRangeChanged when the row raises IsSelected.
                if (null != lastSel && !string.IsNullOrEmpty(lastSel.Name))
                {
                    selIdx = RangeCRCList.IndexOf(m => m.Name == lastSel.Name);
                }
                if (selIdx < 0)
                {
                    selIdx = RangeCRCList.Count - 1;
                }
                RangeCRCList[selIdx].IsSelected = true;
            }
            else
            {
                SelectRangeCRC = null;
            }
            return mcuInfo;
        }
        /// <summary>
        /// Only a change to selected updates SelectRangeCRC; deselecting a row leaves it unchanged.
        /// </summary>
        public void OnRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("IsSelected" == e.PropertyName)
            {
                var m = sender as ChecksumRangeCRCModel;
                if (null != m && m.IsSelected)
                {
                    SelectRangeCRC = m;
                }
            }
        }

        #endregion

        #region Project Setting
        public int ProjSettingSelectIndex { 
            get => _ProjSettingSelectIndex;
            set
            {
                _ProjSettingSelectIndex = value;
                NotifyOfPropertyChange(() => ProjSettingSelectIndex);
            }
        }
        /// <summary>
        /// 0 opens the protected area dialog, 1 the user system data dialog and 2 the library
        /// dialog; any other value, including the initial -1, opens nothing.
        /// </summary>
        public void OpenProjSetting()
        {
            if(0== ProjSettingSelectIndex)
            {
                OpenProtectedAreaSetting();
            }
            else if (1 == ProjSettingSelectIndex)
            {
                OpenUserSystemDataSetting();
            }
            else if (2 == ProjSettingSelectIndex)
            {
                OpensLibSetting();
            }
        }
        public void OpenProtectedAreaSetting()
        {
            smartProgrammingViewModel.OpenProtectedAreaSetting();
        }
        public void OpenUserSystemDataSetting()
        {
            smartProgrammingViewModel.OpenUserSystemDataSetting();
        }
        public void OnClicksLibCheck()
        {
            smartProgrammingViewModel.OnClicksLibCheck();
        }
        public void OpensLibSetting()
        {
            smartProgrammingViewModel.OpensLibSetting();
        }
        #endregion

        #region Sync Other File
        /// <summary>
        /// Sync other file
        /// </summary>
        /// <param name="whichRom">0 Program Memory,1 Data Memory</param>
        /// <param name="arr"></param>
        public override void LoadBinFileData(int whichRom, byte[] arr)
        {
            // whichRom 0 targets program memory and 1 targets data memory; other values or an
            // empty array do nothing.
            if (whichRom >= 0 && whichRom <= 1
              && null != arr && arr.Length > 0)
            {
                object mcu = null;
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcu) && null != mcu && mcu is MCU_Info_32Bit)
                {
                    MCU_Info_32Bit mcuInfo = (MCU_Info_32Bit)mcu;
                    bool isRom = 0 == whichRom;
                    uint romSize = isRom ? mcuInfo.DataInfo.ProgramSizeByBytes : mcuInfo.DataInfo.DataSizeByBytes;
                    IntPtr romBuf = isRom ? mcuInfo.DataInfo.ProgramBuffer : mcuInfo.DataInfo.DataBuffer;

                    // At most the region size is copied into the unmanaged buffer, e.g. a
                    // 4096-byte region and a 5000-byte array copy 4096 bytes. A shorter array
                    // copies its full length and leaves the rest of the buffer as it was.
                    int copyLen = (null != arr && arr.Length > romSize ? (int)romSize : arr.Length);
                    if (copyLen > 0)
                    {
                        try
                        {
                            // A failed copy or update is only logged, and the CRC list and hex
                            // view are still refreshed below.
                            Marshal.Copy(arr, 0, romBuf, copyLen);
                            if (!isRom)
                            {
                                // Loading data memory marks the MCU as having data, which also
                                // lets DataCRC appear in the Format0 CRC list.
                                mcuInfo.DataInfo.HasData = true;
                            }
                            IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.StackTrace);
                        }
                    }
                }
                UpdateRangeCRC();

                hexDataViewModel.UpdateMCUData(false);//非常重要，解決文件拖入，選擇器件，點programming，故意關閉警告dlg,再点programming ,仍然是打不开文件.原因及解決见：HexDataViewModel.UpdateMCUData注释
            }
        }

        /// <summary>
        /// 主要用于IO econfig 设置异常解决
        /// </summary>
        /// <returns></returns>
        public bool ShowEnableBootMemoryAPModeView()
        {
            // Returns true only when the dialog result is true; false or null count as declined.
            bool ret = false;
            dynamic settings = new ExpandoObject();
            settings.Owner = WindowEx.GetTopWindow();

            // Unlike the other dialogs in this class, this one shows in the taskbar.
            settings.ShowInTaskbar = true;//must be here

            HT32BootMemoryAPModeViewModel m = new HT32BootMemoryAPModeViewModel();

            if (true == IoC.Get<IWindowManager>().ShowDialog(m, null, settings))
            {
                ret = true;
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Runs a writer action: a boot memory confirmation, a download decision, a firmware check,
        /// then a background task that may download the file, refreshes the writer and runs the
        /// action. Nothing happens when no named writer is selected or the writer manager is busy.
        /// </summary>
        public override void ExecuteAction(string strAction, bool bDownloadFlag)
        {
            // Program and Erase ask about boot memory AP mode until it is enabled;
            // DownloadSmartProgrammingSettings asks each time because accepting does not set the
            // flag for it. Declining aborts the action.
            bool checkBootMemory = ("Program" == strAction || "Erase" == strAction);

            if ((checkBootMemory && !Settings.IsEnableBootMemoryAPMode)
             || ("DownloadSmartProgrammingSettings" == strAction)
                )
            {               
                if(IC_Manager_Agent.HT32_HasBootMemory(self.mcuInfoNBit))
                {
                    if (!ShowEnableBootMemoryAPModeView())
                    {
                        return;
                    }
                    else if (checkBootMemory)
                    {                        
                        Settings.IsEnableBootMemoryAPMode = true;
                    }
                }
            }

            WriterInfoModel selectWriter = GetSelectWriter();
            
            bool writerSelected = null != selectWriter && false == string.IsNullOrEmpty(selectWriter.Name) && !Singleton<Writer_Manager_Agent>.Instance.IsBusy;

            if (writerSelected)
            {
                // With a non-zero authorization count on a writer that can use counters, smart
                // settings are always downloaded, even if a download already happened.
                if ("DownloadSmartProgrammingSettings" == strAction && 0!= IC_Manager_Agent.GetAuthorizationCount(self.mcuInfoNBit.pInfo) && Settings.canUseCounter)//屏蔽100%编程可以修改授权码
                {
                    bDownloadFlag = true;
                }
                else if ("ResetWriterFlash" != strAction)//ResetWriterFlash时需要识别老firmware自动升级
                {
                    // Any other action except ResetWriterFlash skips a download that has already
                    // succeeded; ResetWriterFlash keeps the caller's flag and also skips CheckFW.
                    if (bDownloadFlag && Settings.HasDownload)
                    {
                        bDownloadFlag = false;
                    }
                }

                ManagerType.WriterInformationStruct device = selectWriter.writerStruct;
                int fwUpdatable = 0;
                if ("ResetWriterFlash" != strAction)
                {
                    fwUpdatable = CheckFW( device);
                }
                bool isNeedUpdateFW = ErrorFailToFoundWriter == fwUpdatable;
                bool isReset = ErrorWriterReset == fwUpdatable;
                // The task starts only for 0 or the two special codes; any other value, including
                // -2 after the user declines in CheckFW, ends the method.
                if (0 == fwUpdatable || isNeedUpdateFW || isReset)
                {
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    this.OperationTime = "";
                    // Marks an action as running on the menu, and the task clears the mark when it
                    // finishes.
                    MenuViewModel.IsExecutingAction = true;//排他
                    try
                    {
                        Task.Factory.StartNew(() =>
                        {
                            int result = -2;
                            bool isContinueReadAction = true;
                            if (isNeedUpdateFW|| isReset)
                            {
                                // Turns off the "only check firmware" flag that CheckFW set to
                                // true, before the writer calls run.
                                IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, false);
                            }
                            Stopwatch sw = Stopwatch.StartNew();
                            int downloadResult = -2;
                            // The file is downloaded first, and a non-zero result means the main
                            // action is skipped.
                            if (bDownloadFlag)
                            {
                                downloadResult = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, "DownloadFile", ref device, true);
                                isContinueReadAction = 0 == downloadResult;
                            }

                            // The writer list is re-read after the download, and the action uses
                            // the struct of whatever writer is now selected; if none is selected,
                            // the action is skipped.
                            UpdateWriterInfo(true);
                            selectWriter = GetSelectWriter();
                            if (null != selectWriter)
                            {
                                device = selectWriter.writerStruct;
                            }
                            else
                            {
                                isContinueReadAction = false;
                            }

                            if (isContinueReadAction)
                            {
                                result = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, strAction, ref device, false);
                            }
                            Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;

                            // HasDownload changes only when a download was tried, so a skipped
                            // download keeps the earlier state.
                            if (bDownloadFlag)
                            {
                                Settings.HasDownload = (0 == downloadResult);
                            }
                            // result keeps -2 when the action was not run. A successful Read
                            // clears the download state, reloads hex data, CRC list and smart
                            // settings, and shows the boot memory tip on the UI thread when boot
                            // memory is visible.
                            if (0 == result)
                            {
                                if ("Read" == strAction)
                                {
                                    if(Settings.HasDownload)
                                    {
                                        Settings.HasDownload = false;
                                    }
                                    hexDataViewModel.UpdateMCUData(false);
                                    UpdateRangeCRC();

                                    smartProgrammingViewModel.UpdateAfterReadAction();
                                    Execute.OnUIThreadAsync(() =>
                                    {
                                        if (hexDataViewModel.IsShowBootMemory)
                                        {
                                            Settings.IsEnableBootMemoryAPMode = false;
                                            ShowComplexInfo(() => Lang.BootMemoryTip1);
                                            HandyControl.Controls.MessageBox.Show(System.Windows.Application.Current.MainWindow, Lang.BootMemoryTip1, Lang.Tip);
                                        }
                                    });                                   
                                }
                                // Only a successful settings download marks the writer as set;
                                // OnTabChecked and the field handler clear it again.
                                if ("DownloadSmartProgrammingSettings" == strAction)
                                {
                                    Settings.HasSetWriter = true;
                                }
                            }
                            else if (-1 == result)
                            {
                                ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                            }
                            MainViewModel.mainView.BusyHelper.IsBusy = false;
                            sw.Stop();
                            // Elapsed milliseconds become seconds with two decimals, e.g. 1534 ms
                            // gives 1.534 and is shown as "1.53s".
                            double t = sw.ElapsedMilliseconds / 1000.00;
                            this.OperationTime = string.Format("{0}s", t.ToString("F2"));
                            MenuViewModel.IsExecutingAction = false;
                        });
                    }
                    catch (Exception ex)
                    {
                        MainViewModel.mainView.BusyHelper.IsBusy = false;
                        MenuViewModel.IsExecutingAction = false;
                        Console.WriteLine("ExecuteAction-->" + ex.StackTrace);
                    }
                }
               
            }
        }

        /// <summary>
        /// Switches firmware checking to check-only, then asks the writer manager for a status
        /// code. For the two special codes the user is asked Yes/No: the document-management text
        /// when checkForManage is set, otherwise the update or reset text unless the menu
        /// suppresses the prompt. No turns the code into -2. Other positive codes show their error
        /// message and are returned unchanged, negative codes show the DLL failure message, and 0
        /// returns silently.
        /// </summary>
        public int CheckFW( ManagerType.WriterInformationStruct device, bool checkForManage = false)
        {
            int fwUpdatable = 0;
            IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, true);
            fwUpdatable = Writer_Manager_Agent.WMD_UpdateFirmware(ref device, ref self.mcuInfoNBit.pInfo);

            if (fwUpdatable > 0)
            {
                bool isReset = ErrorWriterReset == fwUpdatable;
                if (ErrorFailToFoundWriter == fwUpdatable || isReset)
                {
                    if(checkForManage)
                    {
                        if (System.Windows.MessageBoxResult.No == HandyControl.Controls.MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                                                                      Lang.DocManageTip0, Lang.Warning,
                                                                                      System.Windows.MessageBoxButton.YesNo))
                        {
                            fwUpdatable = -2;
                        }
                    }
                    else if (!menuViewModel.IsUpdateFWNoTip)
                    {
                        if (System.Windows.MessageBoxResult.No == HandyControl.Controls.MessageBox.Show(System.Windows.Application.Current.MainWindow,
                                                                                      isReset ? Lang.UpdateFWTip4 : Lang.UpdateFWTip3, Lang.Warning,
                                                                                      System.Windows.MessageBoxButton.YesNo))
                        {
                            fwUpdatable = -2;
                        }
                    }
                }
                else
                {
                    HandyControl.Controls.MessageBox.Show(Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(fwUpdatable, ""));
                }
            }
            else if (fwUpdatable < 0)
            {
                ShowComplexInfo(() => Lang.WriterManagerDllfailed);
            }
            return fwUpdatable;
        }
        /// <summary>
        /// Blue marks data that has been downloaded and red marks data that has not.
        /// </summary>
        public void UpdateHexDataColor(bool hasDownload)
        {
            hexDataViewModel.HexDataColor = hasDownload ? System.Windows.Media.Brushes.Blue : System.Windows.Media.Brushes.Red;
        }
        /// <summary>
        /// Handles three broadcast actions and ignores the rest; "UpdateWriterInfo" reloads writers
        /// without the selection history.
        /// </summary>
        public void Handle(MyActionMessage message)
        {
            switch (message.sAction)
            {
                case "ShowInfo":
                    this.ShowInfo((string)message.sMessage); break;
                case "UpdateWriterInfo":
                    {
                        this.UpdateWriterInfo(false);
                        break;
                    }
                case "UpdateComplexInfo":
                    {
                        this.UpdateComplexInfo();
                        break;
                    }
            }
        }

    }
}

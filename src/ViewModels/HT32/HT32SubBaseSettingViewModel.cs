/*
 * Manages a settings page for a 32-bit MCU programming target: it lists the connected writer
 * devices, tracks which one is selected, and writes the user's choices (package, file position,
 * buzzer) into the writer-parameter struct held inside the MCU info handle
 * `self.mcuInfoNBit.pInfo` through IC_Manager_Agent. The constructor picks music or plain child
 * view-models for hex data and smart programming, subscribes to the event aggregator and hooks the
 * handlers for settings and device-name changes. UpdateMCUInfo then refreshes the music data, the
 * CRC range list, the writer list and the children. Selecting a writer runs OnDeviceChanged, which
 * backs up and restores parameter structs per parameter type, rebuilds the package list and sets
 * feature flags on the shared SettingModel. ExecuteAction checks boot memory and firmware, then
 * runs the optional download and the action on a background task; Clear detaches every handler and
 * drops all references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Windows;
using Caliburn.Micro;
using System.Runtime.InteropServices;
using HOPE5000.Core;
using HOPE5000.Model;
using Syvadex.Util;
using UICoreFramework.Util;
using System.Diagnostics;
using HandyControl.Controls;
using MessageBox = HandyControl.Controls.MessageBox;
using Dict = System.Collections.Generic.Dictionary<string, object>;
using System.Threading.Tasks;
using System.Management;
using HOPE5000.Message;
using HOPE5000.ViewModels.HT32.Music;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// 新設計的上位機 The View-Model ViewModelBase:
    /// HT32SubBaseSettingViewModel
    /// </summary>
    public class HT32SubBaseSettingViewModel : ConductorViewModelBase, IHandle<MyActionMessage>
    {
        #region Properties

        private int _FileIndex;
        public int FileIndex
        {
            get { return _FileIndex; }
            set
            {
                // Only values from 0 to 14 that differ from the current one are stored. Anything
                // else is silently dropped and raises no notification, so setting 15 keeps the old
                // index. When OnParamFieldValueChanged is attached, an accepted value is written
                // to the FilePos field as a byte.
                if (value != _FileIndex && value >= 0 && value <= 14)
                {
                    _FileIndex = value;
                    NotifyOfPropertyChange(() => FileIndex);
                }
            }
        }

        /// <summary>
        /// -1 means no writer is selected, and GetSelectWriter then returns null. The setter
        /// notifies even when the value is unchanged, so every assignment re-runs OnDeviceChanged
        /// while that handler is attached.
        /// </summary>
        private int _WriterSelectIndex = -1;
        public int WriterSelectIndex
        {
            get => _WriterSelectIndex;
            set
            {
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
            }
        }
     

        /// <summary>
        /// Replaced as a whole by UpdateWriterInfo. WriterSelectIndex indexes into this list, and
        /// GetNewWriterInfo reads it to skip devices that are already shown.
        /// </summary>
        private BindableCollection<WriterInfoModel> _WriterList;
        public BindableCollection<WriterInfoModel> WriterList
        {
            get { return _WriterList; }
            set
            {
                _WriterList = value;
                NotifyOfPropertyChange(() => WriterList);
            }
        }

        /// <summary>
        /// -1 means no package is selected. A real change notifies, and through
        /// OnParamFieldValueChanged the package string at this index is stored as
        /// UserSelectProgrammingPackage.
        /// </summary>
        private int _PackageSelectIndex = -1;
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


        /// <summary>
        /// Rebuilt by OnDeviceChanged from the MCU's supported-package string, and only when the
        /// writer type actually changes.
        /// </summary>
        private BindableCollection<PackageModel> _PackageCol;
        public BindableCollection<PackageModel> PackageCol
        {
            get { return _PackageCol; }
            set
            {
                _PackageCol = value;
                NotifyOfPropertyChange(() => PackageCol);
            }
        }

        /// <summary>
        /// Shared with `self.Settings` and with the child view-models. This class listens to its
        /// PropertyChanged for HasDownload and BuzzerSelectIndex, and writes flags such as
        /// HasDownload, HasSetWriter and HasBuzzer into it.
        /// </summary>
        private SettingModel _Settings;
        public SettingModel Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }

        #endregion

        #region private Properties

        /// <summary>
        /// Read through the static main view on every access. CheckFW uses it to decide whether
        /// firmware prompts are suppressed.
        /// </summary>
        private MenuViewModel menuViewModel { get { return MainViewModel.mainView.ActiveMenu; } }

        /// <summary>
        /// Source of `mcuInfoNBit.pInfo`, the MCU info handle passed by ref to both agents
        /// throughout this class. Clear sets it to null, so no method that touches it may run after
        /// Clear.
        /// </summary>
        private CheckFileInfoModel self;
        /// <summary>
        /// Backing field for ProjSettingSelectIndex. -1 makes OpenProjSetting do nothing until
        /// UpdateMCUInfo picks 0 or 1 from the option type.
        /// </summary>
        private int _ProjSettingSelectIndex = -1;

        #endregion

        #region CTOR
        /// <summary>
        /// Settings must be assigned before SupportMusic is read. OnDeviceChanged and
        /// OnParamFieldValueChanged are not attached here; UpdateWriterInfo and OnDeviceChanged
        /// attach them later.
        /// </summary>
        public HT32SubBaseSettingViewModel(CheckFileInfoModel self)
        {
            this.self = self;
            Settings = self.Settings;
            // The subscription lets HandleAsync receive MyActionMessage. It stays in place until
            // Unsubscribe is called, which Clear does not do.
            IoC.Get<IEventAggregator>().Subscribe(this);
            // The same SupportMusic choice decides the editor type in ModifyProgramFile and the
            // CRC builder in UpdateRangeCRC, so all the hex views stay the same kind.
            if (Settings.SupportMusic)
            {
                hexDataViewModel = new HT32.Music.HT32MusicHexDataViewModel(self);
                smartProgrammingViewModel = new Music.HT32MusicSmartProgrammingViewModel(self);
            }
            else
            {
                hexDataViewModel = new HT32HexDataViewModel(self);
                smartProgrammingViewModel = new HT32SmartProgrammingViewModel(self);
            }

            Settings.PropertyChanged += OnSettingChanged;
            this.PropertyChanged += OnCurrentDeviceChanged;
        }
        /// <summary>
        /// The finalizer only logs whether the object was still attached to a parent when it was
        /// collected.
        /// </summary>
        ~HT32SubBaseSettingViewModel()
        {
            Console.WriteLine("~HT32SubBaseSettingViewModel, parent is null= {0}", Parent == null);
        }
        #endregion CTOR

        #region 
        /// <summary>
        /// The hex view turns blue once HasDownload becomes true and red when it is cleared. Every
        /// place that resets HasDownload therefore also recolors the view.
        /// </summary>
        public void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasDownload")
            {
                //隨著Settings.HasDownload 狀態Hex View內顏色切換
                this.UpdateHexDataColor(Settings.HasDownload);
            }
        }
        /// <summary>
        /// Listens to this object's own notifications. When the CurrentDeviceName notification
        /// arrives (OnDeviceChanged assigns that property), the previous download counts as stale
        /// and the writer-setup flag is cleared.
        /// </summary>
        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentDeviceName")
            {
                Settings.HasDownload = false;
                OnTabChecked();
                Console.WriteLine("OnCurrentDeviceChanged...");
            }
        }

        /// <summary>
        /// Every handler is removed from both event sources before the references are dropped, so a
        /// late notification cannot reach handlers whose `self` or `Settings` is already null.
        /// Removing a handler that was never attached has no effect, so this works whatever state
        /// the object is in.
        /// </summary>
        public override  void Clear()
        {
            this.PropertyChanged -= OnDeviceChanged;

            this.PropertyChanged -= this.OnParamFieldValueChanged;
            this.PropertyChanged -= OnCurrentDeviceChanged;
            Settings.PropertyChanged -= OnSettingChanged;
            Settings.PropertyChanged -= this.OnParamFieldValueChanged;

            // Each child is cleared and detached from this conductor before it is released. After
            // this point the hexDataViewModel and smartProgrammingViewModel properties are null.
            hexDataViewModel.Clear();
            hexDataViewModel.Parent = null;
            hexDataViewModel = null;
            smartProgrammingViewModel.Clear();
            smartProgrammingViewModel.Parent = null;
            smartProgrammingViewModel = null;
            // The active item is deactivated with close set to true before the item list is
            // emptied.
            DeactivateItemAsync(this.ActiveItem, true);
            ActiveItem = null;
            if (Items != null && Items.Count > 0)
                Items.Clear();
            self = null;
            Settings = null;
            WriterList = null;
            PackageCol = null;
        }
        /// <summary>
        /// Kept apart from Clear, so a caller must call both to stop aggregator messages and
        /// release the object.
        /// </summary>
        public override void Unsubscribe()
        {
            IoC.Get<IEventAggregator>().Unsubscribe(this);
        }
        #endregion 

        #region private functions

        /// <summary>
        /// Builds a fresh list of supported, connected writers and reports through selWriterIdx
        /// which one to select. It keeps the current choice when it can: first by DevicePath,
        /// ignoring case; then by device ID; then by a DeviceName match among newly appeared
        /// writers. With no current choice it can try the history; otherwise it falls back to the
        /// first writer. When the list is null or empty, selWriterIdx becomes -1. For example, if
        /// the selected writer's path now sits at position 2, the result is 2.
        /// </summary>
        private BindableCollection<WriterInfoModel> GetNewWriterInfo(ref int selWriterIdx, bool loadHistory = false)
        {
            // The current selection must be read here, before the caller replaces WriterList, or
            // the old choice is lost.
            WriterInfoModel model = GetSelectWriter();
            List<WriterInfoModel> writers = Writer_Manager_Agent.Instance.GetSupportAndConnectedDevice(self.mcuInfoNBit);
            int index = -1;
            if (writers != null && writers.Count > 0)
            {
                if (model != null)
                {
                    index = writers.IndexOf(m => m.writerStruct.DevicePath.Equals(model.writerStruct.DevicePath, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                    {
                        // An ID whose bytes are all 0x00 or all 0xFF is not used for matching. For
                        // example, {0,0,0,0} sets isZero, so ID matching is skipped and the code
                        // goes straight to the name search.
                        var isZero = model.writerStruct.DeviceID != null && model.writerStruct.DeviceID.All(x => x == 0);
                        if (!isZero)
                        {
                            isZero = model.writerStruct.DeviceID != null && model.writerStruct.DeviceID.All(x => x == 0XFF);
                        }

                        if (!isZero)
                        {
                            index = writers.IndexOf(m => WriterInfoModel.IsMatchDeviceID(model, m));
                        }

                        if (index < 0)
                        {
                            // A second list is fetched with the extra argument set to true.
                            // Entries whose DevicePath already appears in WriterList are then
                            // removed, so only writers that were not shown before can be matched
                            // by the old DeviceName. A match is then mapped back into `writers` by
                            // Name.
                            var otherWriters = Writer_Manager_Agent.Instance.GetSupportAndConnectedDevice(self.mcuInfoNBit, true);

                            otherWriters.RemoveAll(item => WriterList.Any(x => x.writerStruct.DevicePath == item.writerStruct.DevicePath));

                            if (otherWriters != null && otherWriters.Count > 0)
                            {
                                var newOne = otherWriters.FindIndex(m => m.writerStruct.DeviceName.Equals(model.writerStruct.DeviceName));


                                if (newOne >= 0)
                                {
                                    var newDevice = otherWriters[newOne];
                                    index = writers.IndexOf(m => m.Name.Equals(newDevice.Name));
                                }
                            }
                        }
                    }
                    if (index >= 0)
                    {
                        Console.WriteLine("DeviceType select="+writers[index].Name);
                    }
                }
              else  if(loadHistory)
                {

                    // History entries are tried in order, and the first one whose DeviceType
                    // string equals a connected writer's type wins. For example, with history
                    // ["A","B"] and only a type-B writer connected, that writer is selected.
                    var selList = Settings.HistoryDeviceSelectionList;
                    if (selList != null && selList.Count > 0)
                    {
                        foreach (var item in selList)
                        {
                            index = writers.IndexOf(m => m.writerStruct.DeviceType.ToString() == item);
                            if (index >= 0)
                            {
                                Console.WriteLine("History select=" + writers[index].Name);
                                break;
                            }
                        }
                    }
                }
                

                // Any non-empty list ends with a valid selection: index 0 when every match failed.
                if (index < 0)
                {
                    index = 0;
                }
            }

            // Stays -1 only when no supported writer is connected.
            selWriterIdx = index;

            return new BindableCollection<WriterInfoModel>(writers);
        }

        //MCU相關參數的更新
        public void OnParamFieldValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps the changed property to a writer-param field: PackageSelectIndex gives
            // UserSelectProgrammingPackage (the package string), FileIndex gives FilePos and
            // Settings.BuzzerSelectIndex gives BuzzerControl, the last two as bytes. The handler
            // is attached to both this object and Settings, so it sees names from either source.
            // Any other name leaves fieldName empty and changes nothing.
            string fieldName = "";
            object fieldValue = null;
            #region setting
            if (e.PropertyName == "PackageSelectIndex")
            {
                // An index of -1 or one past the end of the list is ignored, so no package field
                // is written.
                if (this.PackageCol != null && this.PackageSelectIndex >= 0 && PackageCol.Count > PackageSelectIndex)
                {
                    fieldName = "UserSelectProgrammingPackage";
                    fieldValue = this.PackageCol[this.PackageSelectIndex].Package;
                }
            }
            else if (e.PropertyName == "FileIndex")
            {
                fieldName = "FilePos";
                // The FileIndex setter limits the value to 0–14, so the byte cast cannot overflow.
                fieldValue = (byte)this.FileIndex;
            }
            else if (e.PropertyName == "BuzzerSelectIndex")
            {
                fieldName = "BuzzerControl";
                fieldValue = (byte)this.Settings.BuzzerSelectIndex;
            }
            #endregion


            // Any tracked change marks the download and the writer setup as stale. The update is
            // then read-modify-write: get the MCU info, get its param struct, set the field, put
            // the struct back into the MCU info object and write that object back to pInfo. The
            // struct must be stored into mcuInfoObj before mcuInfoObj is written back, or the
            // change never reaches pInfo.
            if (!string.IsNullOrEmpty(fieldName))
            {
                object mcuInfoObj = null;
                Settings.HasDownload = false;
                Settings.HasSetWriter = false;
                
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcuInfoObj) && mcuInfoObj != null)
                {
                    object paramStructObj = null;
                    if (IC_Manager_Agent.GetWriterParam(mcuInfoObj, ref paramStructObj) && paramStructObj != null)
                    {
                        // When the field update fails, nothing is written back, but the two flags
                        // above have already been cleared.
                        if (paramStructObj.TryUpdateFieldValueEx(fieldName, fieldValue))
                        {
                          
                            IC_Manager_Agent.UpdateWriterParam(ref mcuInfoObj, paramStructObj);
                            IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcuInfoObj, true);
                            Console.WriteLine("OnParamFieldValueChanged-->UpdateWriterParam, {0}={1}", fieldName, fieldValue.ToString());
                        }
                    }
                }
            }

        }

        //Device的相關參數的更新
        public void OnDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs when WriterSelectIndex notifies (UpdateWriterInfo attaches it). It refreshes
            // the displayed writer details and capability flags and saves the old parameter
            // struct. When the writer type changed, it also restores values for the new type and
            // rebuilds the package list. With no device, every text field becomes empty and the
            // device type becomes enum value 0.
            if (e.PropertyName == "WriterSelectIndex")
            {
                Console.WriteLine("WriterSelectIndex changed...");
                var device = GetSelectWriter();
                bool hasDevice = device != null;
                bool hasPackage = false;
                CurrentDeviceName = hasDevice ? device.Name : "";
                FW = hasDevice ? Writer_Manager_Agent.GetWriterFW(device.writerStruct) : "";
                WriterIDStr = hasDevice ? Writer_Manager_Agent.GetWriterIDStr(device.writerStruct) : "";
                ManagerType.DeviceEnumType deviceType = (ManagerType.DeviceEnumType)(hasDevice ?(int)device.writerStruct.DeviceType:0);
                // FirmwareMode 1 or 4 is required, together with the device type tests below, for
                // both the reset-flash and the document-management flags.
                bool isNeedUpdate = hasDevice && (device.writerStruct.FirmwareMode == 1 || device.writerStruct.FirmwareMode == 4);
                Settings.HasWriterConnect = hasDevice;
                // Only the em_eWriter32 type enables the buzzer option. UpdateMCUInfo also clears
                // this flag before the writer list is rebuilt.
                Settings.HasBuzzer = (deviceType == ManagerType.DeviceEnumType.em_eWriter32 );
                Settings.IsBootloaderSate = hasDevice ? device.writerStruct.DeviceSubType == ManagerType.DeviceEnumSubType.em_Bootloader : false;
                // Both this flag and CanManageDoc use the same rule: eWriterPro2_8, eWriterPro2_32
                // or GangWriter00_32, or GangWriter00_8 only with firmware major version above 4,
                // plus isNeedUpdate. For example, a GangWriter00_8 at major version 4 gives false
                // even in mode 1.
                Settings.HasResetWriterFlash =
                    (deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8
                    || deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_32
                    || (deviceType == ManagerType.DeviceEnumType.em_GangWriter00_8 && device.writerStruct.FirmwareMajorVersion > 4)
                    || deviceType == ManagerType.DeviceEnumType.em_GangWriter00_32)
                    && isNeedUpdate;

                Settings.CanManageDoc =
                    (deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8
                    || deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_32
                    || (deviceType == ManagerType.DeviceEnumType.em_GangWriter00_8 && device.writerStruct.FirmwareMajorVersion > 4)
                    || deviceType == ManagerType.DeviceEnumType.em_GangWriter00_32)
                    && isNeedUpdate;

                // Matches on the enum name prefix, so every type whose name starts with
                // em_eWriterPro qualifies, such as em_eWriterPro2_8 and em_eWriterPro2_32 as well
                // as em_eWriterPro itself.
                Settings.SupportAutoSetting =deviceType.ToString().StartsWith(ManagerType.DeviceEnumType.em_eWriterPro.ToString());

                // A new writer selection forces the smart-setting check to run again before the
                // next action.
                smartProgrammingViewModel.IsNeedCheckSmartSetting = true;

                object mcuInfo = null;
                object paramStruct = null;

                List<string> CurrPackages = new List<string>();
                string strSupportFWVersion = "";

                bool hasReflashedParam = false;
                ManagerType.emParamType prevType = ManagerType.emParamType.emNoneParam;
                // The rest runs only for 32-bit MCU info. The local `self` below hides the field,
                // so `this.self` is written where the CheckFileInfoModel is meant.
                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcuInfo)
                    && mcuInfo != null && mcuInfo is MCU_INFO_32BIT.MCU_Info_32Bit)
                {
                    var self = (MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfo;

                    //備份即將更改的param struct
                    if (self.ParameterType != ManagerType.emParamType.emNoneParam)
                    {
                        // Before any switch, the current struct is saved in WriterParamBackupMap
                        // under its ParameterType, replacing any older backup for that type.
                        // Returning to an earlier writer type can then restore the values the user
                        // last set for it.
                        object oldParamStruct = null;

                        if (IC_Manager_Agent.GetWriterParam(self, ref oldParamStruct))
                        {
                            var dict = Settings.WriterParamBackupMap;
                            var backup = new WriterParamBackupModel(self.ParameterType, oldParamStruct, false);

                            if (dict.ContainsKey(self.ParameterType))
                            {
                                dict[self.ParameterType] = backup;
                            }
                            else
                            {
                                dict.Add(self.ParameterType, backup);
                            }
                        }
                    }

                     // True only when the selected writer's type differs from the type stored in
                     // the MCU info. Reselecting the same type skips the restore, the field
                     // loading and the package rebuild below.
                     hasReflashedParam = self.DeviceType != deviceType;
                    if (hasReflashedParam)
                    {
                        self.DeviceType = deviceType;
                        // The new device type is written back to pInfo before the param struct is
                        // fetched, so the struct below is read from the updated info.
                        IC_Manager_Agent.UpdateMcuInfo(ref this.self.mcuInfoNBit.pInfo, ref self, true);
                    }


                    //4.拷貝不同型號保存的參數至即將要更新的型號上，
                    //5.以及刷新頁面
                    if (hasReflashedParam && self.DeviceType != ManagerType.DeviceEnumType.em_NoWriter && IC_Manager_Agent.GetWriterParam(self, ref paramStruct))
                    {
                        //有保存的，從保存的保存的拷貝至，MCU相關參數
                        if (Settings.WriterParamBackupMap.ContainsKey(self.ParameterType))
                        {
                            // A backup for this parameter type takes precedence. Only when none
                            // exists is WriterParamHistoryMap consulted, keyed by the type's name
                            // string.
                            var backup = Settings.WriterParamBackupMap[self.ParameterType];

                            backup.ParamStructObj.TryCopyFiledsValue(
                                paramStruct,
                                new string[] { "SW_Version", "SubParamType", "Param" });
                        }
                        else
                        {
                            var key = self.ParameterType.ToString();
                            //從歷史DOC裡取所有參數至缺失的欄位
                            if (Settings.WriterParamHistoryMap.ContainsKey(key))
                            {
                                var doc = Settings.WriterParamHistoryMap[key];
                                doc.TryCopyFiledsValue(paramStruct, null);
                            }
                        }
                    }

                    // Keeps the parameter type for the counter and file-position flags below. It
                    // stays emNoneParam when the MCU info is missing or not 32-bit, which turns
                    // both flags off.
                    prevType = self.ParameterType;

                    // The supported packages come as a comma-separated string. Entries are split,
                    // trimmed, and empties and duplicates are dropped, so "A, B ,A," gives
                    // ["A","B"].
                    var packages = self.OptionalItems.SupportProgrammingPackages;
                    hasPackage = !string.IsNullOrEmpty(packages);
                    if (hasPackage)
                        Console.WriteLine("packages:" + packages);
                    var packsList = hasPackage ? packages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                    foreach (var item in packsList)
                    {
                        var pack = item.Trim();
                        if (!string.IsNullOrEmpty(pack) && !CurrPackages.Contains(pack))
                            CurrPackages.Add(pack);
                    }

                    // This version string is later stored in the struct's SW_Version field.
                    strSupportFWVersion = BaseSettingViewModel.GetSWVersionStr(self.ParameterType);
                    // Puts the cast local back into mcuInfo, so UpdateWriterParam below receives
                    // this same object.
                    mcuInfo = self;
                }

                // Packages are never offered while no writer is connected.
                HasPackage = !hasDevice ? false : hasPackage;

                // Both the counter and the file position are enabled only for the
                // emeWriterPro2_32Param and emGangWriter00_32Param types.
                Settings.canUseCounter = (prevType == ManagerType.emParamType.emeWriterPro2_32Param
                                        || prevType == ManagerType.emParamType.emGangWriter00_32Param);


                HasFilePos = prevType == ManagerType.emParamType.emeWriterPro2_32Param
                                        || prevType == ManagerType.emParamType.emGangWriter00_32Param;

                //取消監聽裝置相關的參數的更新，修改為="手動更新"
                this.PropertyChanged -= this.OnParamFieldValueChanged;
                // Both sources are detached while BuzzerSelectIndex, FileIndex, PackageCol and
                // PackageSelectIndex are loaded from the struct. Otherwise each assignment would
                // run OnParamFieldValueChanged, clear HasDownload and HasSetWriter, and write the
                // value straight back one field at a time. Because the handlers are always
                // detached and re-attached as a pair, they stay attached once, never twice.
                Settings.PropertyChanged -= this.OnParamFieldValueChanged;

                if (hasReflashedParam)
                {
                    if (paramStruct != null)
                    {

                        #region BUZZER

                        if (Settings.HasBuzzer)
                        {
                            // Starts at 2 and keeps that value unless GetFieldValue writes the
                            // BuzzerControl field into it.
                            byte buzzVal = 2;

                            paramStruct.GetFieldValue<object, byte>("BuzzerControl", ref buzzVal);
                            Settings.BuzzerSelectIndex = buzzVal;
                        }

                        #endregion
                        #region FILE POS

                        if (this.HasFilePos)
                        {
                            byte filePos = 0;

                            paramStruct.GetFieldValue<object, byte>("FilePos", ref filePos);
                            // The FileIndex setter ignores values above 14, so an out-of-range
                            // stored FilePos leaves the previous index shown.
                            FileIndex = filePos;
                        }

                        #endregion


                        #region SW Vesrion
                        paramStruct.TryUpdateFieldValue("SW_Version", strSupportFWVersion);
                        #endregion
                        #region PACKAGE

                        // Both operands are bool, so `&` gives the same result as `&&` here, only
                        // without short-circuiting.
                        if (hasPackage & CurrPackages.Count > 0)
                        {
                            var pacs = new BindableCollection<PackageModel>();

                            foreach (var item in CurrPackages)
                            {
                                // Each package model receives the MCU info type, the MCU name and
                                // the current device name. That is why CurrentDeviceName is set
                                // before this point.
                                var pm = new PackageModel(item,
                                    self.mcuInfoNBit.pInfo.InfoType,
                                    this.MCU, false, CurrentDeviceName);

                                pacs.Add(pm);
                            }


                            string paramPack = "";
                            // The package saved in the struct is used to restore the selection.
                            paramStruct.GetFieldValue<object, string>("UserSelectProgrammingPackage", ref paramPack);

                            int selPackIndex = pacs.IndexOf((m) => m.Package == paramPack);

                            // The fallback order is the exact name "ICP(e-CON12C)", then any name
                            // starting with "ICP", then the first package. The choice is written
                            // into the struct so it is saved with the parameters. For example,
                            // ["QFN48","ICP(x)"] with nothing saved selects index 1.
                            if (selPackIndex < 0) //in case the last selection of package is not set.
                            {
                                selPackIndex = pacs.IndexOf(s => s.Package == "ICP(e-CON12C)");

                                if (selPackIndex < 0)
                                {
                                    selPackIndex = pacs.IndexOf(m => m.Package.StartsWith("ICP"));
                                }

                                if (selPackIndex < 0)
                                {
                                    selPackIndex = 0;
                                }


                                paramPack = pacs[selPackIndex].Package;
                                paramStruct.TryUpdateFieldValue("UserSelectProgrammingPackage", paramPack);
                                
                            }

                            // The list is replaced before the index, so the index refers to the
                            // new list. Neither assignment writes to the struct, because the
                            // handlers are detached.
                            PackageCol = pacs;
                            PackageSelectIndex = selPackIndex;
                        }

                        // The struct is stored into the MCU info first and the info is then
                        // written back to pInfo, saving the buzzer, file position, version and
                        // package in one step.
                        IC_Manager_Agent.UpdateWriterParam(ref mcuInfo, paramStruct);                           
                        IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcuInfo, true);

                        #endregion

                    }



                }

                // Re-attached, so later user edits to these properties are written to the struct
                // again.
                this.PropertyChanged += this.OnParamFieldValueChanged;
                Settings.PropertyChanged += this.OnParamFieldValueChanged;

                // Without packages, any open package popup is closed through the aggregator.
                if (!HasPackage)
                {
                    IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MyActionMessage() { sAction = "closePackagePopup" });
                }
            }
        }
        /// <summary>
        /// Only packages whose name starts with "ICP" open a web page for the current MCU in the
        /// system shell. Any other package, an empty list or index -1 does nothing.
        /// </summary>
        public void PackageImageClick()
        {
            if (this.PackageCol != null && PackageCol.Count > 0 && this.PackageSelectIndex >= 0)
            {
                var pack = this.PackageCol[this.PackageSelectIndex].Package;

                if (pack.StartsWith("ICP"))
                {
                    App.ShellExecute(IntPtr.Zero, "open", string.Format("https://www.mcu-vendor.example/page/vg/{0}", MCU), null, null, 1);

                }
            }
        }
        /// <summary>
        /// When the MCU info holds both music and data, the data region (DataSizeByBytes bytes from
        /// DataBuffer) is copied out of unmanaged memory. HasData is cleared and written back. If
        /// the copy is not all 0xFF, a tip shows the region's first and last address in hex. For
        /// example, start 0x1000 with size 0x200 gives end 0x11FF. If the copy throws, isAllFF
        /// stays false and the tip is still shown.
        /// </summary>
        public void UpdateMusicInfo()
        {
            byte[] buffer = null;

            object mcuInfoObj = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcuInfoObj) && mcuInfoObj != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    var mcu_32Bit = (MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfoObj;

                    if (mcu_32Bit.DataInfo.HasMusic && mcu_32Bit.DataInfo.HasData)
                    {
                        bool isAllFF = false;
                        try
                        {
                            var musicROM_Size = mcu_32Bit.DataInfo.DataSizeByBytes;
                            buffer = new byte[musicROM_Size];
                            Marshal.Copy(mcu_32Bit.DataInfo.DataBuffer, buffer, 0, buffer.Length);
                            isAllFF = buffer.All(b => b == 0xFF);
                            mcu_32Bit.DataInfo.HasData = false;
                            IC_Manager_Agent.UpdateMcuInfo(ref this.self.mcuInfoNBit.pInfo, ref mcu_32Bit, true);
                        }
                        catch (Exception error)
                        {
                            Console.WriteLine(error.StackTrace);
                        }

                        if (!isAllFF)
                        {
                            uint end = mcu_32Bit.DataInfo.DataStartAddress + mcu_32Bit.DataInfo.DataSizeByBytes - 1;
                            string str = String.Format(Langs.Lang.DataTips, mcu_32Bit.DataInfo.DataStartAddress.ToString("X"), end.ToString("X"));
                            this.ShowComplexInfo(() => { return str; });
                            MessageBox.Show(Application.Current.MainWindow, str, Langs.Lang.Tip, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The order matters. Music info comes first because it can clear HasData. The buzzer flag
        /// is reset and the MCU name set. UpdateRangeCRC then returns the MCU info, or null when no
        /// file is loaded, which supplies the driver version and option type. The writer list, hex
        /// data and smart info are refreshed last.
        /// </summary>
        public override void UpdateMCUInfo()
        {
            UpdateMusicInfo();
            Settings.HasBuzzer = false;
            this.MCU = self.mcuInfoNBit.mcuName;
            var mcuInfoObj = UpdateRangeCRC();

            if (mcuInfoObj != null && mcuInfoObj is MCU_INFO_32BIT.MCU_Info_32Bit)
            {
                var mcu_32Bit = (MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfoObj;
              
                // Underscores become hyphens, so "1_2_3" is shown as "1-2-3".
                DRV = mcu_32Bit.DriverVersion.Replace('_', '-');
                MCU_INFO_32BIT.emOptionType optionType = mcu_32Bit.OptionType;
                Settings.OptionType = optionType.ToString();
                // Format0 selects the protected-area setting (0) and Format1 or Format2 the
                // user-system-data setting (1). Any other option type keeps the previous index.
                if (optionType == MCU_INFO_32BIT.emOptionType.emOptionFormat0)
                {
                    //保護區
                    ProjSettingSelectIndex = 0;
                }
                else if (optionType == MCU_INFO_32BIT.emOptionType.emOptionFormat1 || optionType == MCU_INFO_32BIT.emOptionType.emOptionFormat2)
                {
                    //用戶系統資料
                    ProjSettingSelectIndex = 1;
                }
            }


            // Passing loadHistory true lets a device type used earlier be preselected when no
            // writer is currently chosen.
            this.UpdateWriterInfo(updatePackage: false, loadHistory: true);

            this.hexDataViewModel.UpdateMCUData(false);

            this.smartProgrammingViewModel.UpdateSmartInfo();
        }
        #endregion
         
        #region other utils by each page

        /// <summary>
        /// Switching tabs only clears HasSetWriter. Several methods call this after a change so
        /// that the writer setup must be sent again.
        /// </summary>
        public override void OnTabChecked()
        {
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
        /// An empty string from SaveSmartSetting means success. Any other text is shown through
        /// ShowComplexInfo with a leading "$", and false is returned.
        /// </summary>
        public override bool SaveSetting()
        {
            var result = false;
            var ss= smartProgrammingViewModel.SaveSmartSetting();
            if (string.IsNullOrEmpty(ss))
            {
                result = true;
            }
            else
            {
                ShowComplexInfo( "$"+ss);
            }
            return result;
        }

        /// <summary>
        /// Checks with the argument set to false and saves only when the check passes. A failed
        /// check or a failed save both return false.
        /// </summary>
        public override bool CheckSmartSetting()
        {
            if (smartProgrammingViewModel.CheckSmartSetting(false))
            {
                if (SaveSetting())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the smart-programming action without asking for a download first.
        /// </summary>
        public override void AutoSmartSetting()
        {
            this.ExecuteAction("ExecuteSmartProgramming", false);
        }

        /// <summary>
        /// Returns null when the list is null, the index is -1 or the index is beyond the list, so
        /// callers must check for null.
        /// </summary>
        public override WriterInfoModel GetSelectWriter()
        {
            int selIdx = WriterSelectIndex;
            BindableCollection<WriterInfoModel> writers = WriterList;
            if (writers != null && selIdx >= 0 && selIdx < writers.Count)
            {
                return writers[selIdx];
            }

            return null;
        }

       

        /// <summary>
        /// GetNewWriterInfo runs first because it reads the old selection from the current
        /// WriterList. OnDeviceChanged is detached while the list is swapped and re-attached before
        /// the index is set. Since the index setter always notifies, OnDeviceChanged runs exactly
        /// once per call, even when the index is unchanged.
        /// </summary>
        public override void UpdateWriterInfo(bool updatePackage=true,bool loadHistory=false)
        {
            int selIndex = -1;
            var writers = GetNewWriterInfo(ref selIndex, loadHistory);

            PropertyChanged -= OnDeviceChanged;

            WriterList = writers;

            PropertyChanged += OnDeviceChanged;

            WriterSelectIndex = selIndex;
        }
      
        /// <summary>
        /// Opens the internal-function dialog with the shared Settings. On OK, the settings are
        /// stored into the param struct, an optional BDA read dialog follows, and a non-negative
        /// ChangeValue rewrites the program ROM. The download and writer-setup flags are then
        /// cleared. Cancelling changes nothing.
        /// </summary>
        public override void OpenInternalFunction(IWindowManager windowManager)
        {
            if (Settings!=null)
            {
                dynamic windowModel = new ExpandoObject();

                windowModel.Owner = WindowEx.GetTopWindow();
                windowModel.ShowInTaskbar = false;
                windowModel.ReadBDA = false;
                var structVM = new HT32InternalFunctionViewModel();

                structVM.Settings = this.Settings;

                // ShowDialog returns a nullable bool, so a closed dialog (null) counts the same as
                // Cancel.
                if (windowManager.ShowDialog(structVM, null, windowModel) == true)
                {
                    //更新至MCU 參數model內
                   
                    Settings.UpdateWriterParamInfo(SettingModel.UPDATE_OPTION.toStruct);

                    if (structVM.ReadBDA)
                    {
                        // The same window settings are reused for the BDA dialog, with only the
                        // title replaced.
                        windowModel.Title = Langs.Lang.ReadBDA_Info;
                        var bdaVM = new HT32BDAReadViewModel();
                        bdaVM.init(this,self.mcuInfoNBit, Settings.HasDownload);
                        IoC.Get<IWindowManager>().ShowDialog(bdaVM, null, windowModel); 
                    }

                    // Every byte of a copy of the code is set to tmp[0], the first byte that
                    // BitConverter gives for the 16-bit ChangeValue (its low byte on little-endian
                    // machines). For example, ChangeValue 0x00FF fills the whole copy with 0xFF.
                    // The copy is passed to the agent as program ROM and becomes the displayed
                    // code, and the CRC list is rebuilt.
                    if (structVM.ChangeValue >=0 && hexDataViewModel.Code != null)
                    {
                        var dict = new Dictionary<ManagerType.RomDataType, byte[]>();
                        var arr = hexDataViewModel.Code.ToArray();
                        var count = arr.Length;
                        ushort changedValue = (UInt16)structVM.ChangeValue;
                        var tmp = BitConverter.GetBytes(changedValue);
                        for (int i = 0; i < count; i++)
                        {
                            arr[i] = tmp[0];
                        }

                        dict.Add(ManagerType.RomDataType.emProgramROM, arr);
                        IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref dict);

                        hexDataViewModel.Code = arr;

                        this.UpdateRangeCRC();

                    }
                    Settings.HasDownload = false;
                    //更新HEX code
                    OnTabChecked();
                }
            }
        }

        /// <summary>
        /// An editor of the same kind as the hex view gets a copy of the current regions. On OK,
        /// each region that differs is copied back into the hex view and collected in the
        /// dictionary. Only changed regions go to HandleROMData. Data, boot memory and music are
        /// compared only when the editor returns them as non-null.
        /// </summary>
        public override void ModifyProgramFile(IWindowManager windowManager)
        {
            dynamic windowModel = new ExpandoObject();

            windowModel.Title = Langs.Lang.ModifyData;

            windowModel.Owner = WindowEx.GetTopWindow();
            windowModel.ShowInTaskbar = false;

            HT32HexDataViewModelBase modifyVM = null;
            if (Settings.SupportMusic)
            {
                modifyVM = new HT32.Music.HT32MusicHexDataModifyViewModel();
            }
            else
            {
                modifyVM = new HT32HexDataModifyViewModel();
            }
            hexDataViewModel.CopyTo(modifyVM);

            if (windowManager.ShowDialog(modifyVM, null, windowModel) == true)
            {
                // The capacity is only a starting size; up to four regions can be added.
                var dict = new Dictionary<ManagerType.RomDataType, byte[]>(2);
                
                if (!hexDataViewModel.Code.SequenceEqual(modifyVM.Code))
                {
                    hexDataViewModel.Code = modifyVM.Code;
                    dict.Add(ManagerType.RomDataType.emProgramROM, modifyVM.Code);
                }

                if (modifyVM.Data != null && !hexDataViewModel.Data.SequenceEqual(modifyVM.Data))
                {
                    hexDataViewModel.Data = modifyVM.Data;
                    dict.Add(ManagerType.RomDataType.emDataROM, modifyVM.Data);
                }
                if (modifyVM.BootMemory != null && !hexDataViewModel.BootMemory.SequenceEqual(modifyVM.BootMemory))
                {
                    hexDataViewModel.BootMemory = modifyVM.BootMemory;
                    dict.Add(ManagerType.RomDataType.emBootMemoryROM, modifyVM.BootMemory);
                }
                if (modifyVM.Music != null && !hexDataViewModel.Music.SequenceEqual(modifyVM.Music))
                {
                    hexDataViewModel.Music = modifyVM.Music;
                    dict.Add(ManagerType.RomDataType.emMusicROM, modifyVM.Music);
                }
                // Any accepted edit marks the download as stale, even when no region actually
                // changed.
                self.Settings.HasDownload = false;

                //更新HEX code
                OnTabChecked();

                // The agent and the CRC list are updated only when at least one region changed.
                if (dict.Count > 0)
                {
                    IC_Manager_Agent.HandleROMData(ref self.mcuInfoNBit.pInfo, ref dict);

                    this.UpdateRangeCRC();
                }
            }
        }
        public override void OpenReadLockICInfoView()
        {
            dynamic windowModel = new ExpandoObject();

            windowModel.Owner = WindowEx.GetTopWindow();
            windowModel.ShowInTaskbar = false;
            windowModel.Title = Langs.Lang.ReadLockICInfo;
            HT32ReadLockICInfoViewModel infoVM = new HT32ReadLockICInfoViewModel();
            // The dialog receives this view-model, the MCU info and the current download state.
            infoVM.init(this, self.mcuInfoNBit,Settings.HasDownload);
            IoC.Get<IWindowManager>().ShowDialog(infoVM, null, windowModel);
        }

        /// <summary>
        /// Tab 1 shows the hex data and tab 2 the smart-programming view; any other index does
        /// nothing. On tab 1, a smart setting changed after a download but before the writer setup
        /// was sent invalidates the download. HasSetWriter is always cleared there.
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
                this.ActivateItemAsync(this.hexDataViewModel);
            }
            else if ((2 == TabSelIndex))
            {
                this.ActivateItemAsync(smartProgrammingViewModel);
            }
        }

        public override bool IsNeedCheckSmartSetting()
        {
            return smartProgrammingViewModel.IsNeedCheckSmartSetting;
        }

        /// <summary>
        /// The smart-programming warning flags are reset, then the settings are checked strictly
        /// (argument true) and saved. On success, the need to check again is cleared only when no
        /// warning came up, so a warning makes the check run again next time. On failure, the out
        /// value tells the caller whether to switch to the smart-setting view.
        /// </summary>
        public override bool CheckSmartSettingAndSaveBeforeExecuteAction(out bool isGotoSmartSettingView)
        {
            bool result = false;
            isGotoSmartSettingView = false;
            smartProgrammingViewModel.HasSmartSettingWarring = false;
            smartProgrammingViewModel.IsGotoSmartSettingView = false;

            if (smartProgrammingViewModel.CheckSmartSetting(true)
                    && this.SaveSetting())
            {
                if (!smartProgrammingViewModel.HasSmartSettingWarring)
                {
                    smartProgrammingViewModel.IsNeedCheckSmartSetting = false;
                }
                result = true;
            }
            else
            {
                isGotoSmartSettingView = smartProgrammingViewModel.IsGotoSmartSettingView;
            }

            return result;
        }

        /// <summary>
        /// Closes the package popup and marks the download and writer setup as stale before the
        /// document view opens.
        /// </summary>
        public void OpenDocumentManageView()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MyActionMessage() { sAction = "closePackagePopup" });
            Settings.HasDownload = false;
            OnTabChecked();
            MenuViewModel.OpenDocumentManageView(this);
        }
        #endregion
        #region 

        /// <summary>
        /// Set by OnRangeChanged when an item becomes selected, and cleared when a rebuilt list is
        /// empty.
        /// </summary>
        private ChecksumRangeCRCModel _SelectRangeCRC;
        public ChecksumRangeCRCModel SelectRangeCRC
        {
            get { return _SelectRangeCRC; }
            set
            {
                _SelectRangeCRC = value;
                NotifyOfPropertyChange(() => SelectRangeCRC);
            }
        }

        /// <summary>
        /// Each item in this list has OnRangeChanged attached. UpdateRangeCRC detaches it from the
        /// old items before the list is replaced.
        /// </summary>
        private BindableCollection<ChecksumRangeCRCModel> _RangeCRCList;

        public BindableCollection<ChecksumRangeCRCModel> RangeCRCList
        {
            get { return _RangeCRCList; }
            set
            {
                _RangeCRCList = value;
                NotifyOfPropertyChange(() => RangeCRCList);
            }
        }

        /// <summary>
        /// Builds the checksum list from the MCU's option-format struct and returns the MCU info
        /// for callers, or null when no file is loaded. If the info cannot be read or is not
        /// 32-bit, the default-constructed struct is checked instead. Music MCUs use
        /// UpdateMusicRangeCRC.
        /// </summary>
        public object UpdateRangeCRC()
        {
            if (this.Settings.SupportMusic)
            {
                return UpdateMusicRangeCRC();
            }

            MCU_INFO_32BIT.MCU_Info_32Bit mcu_32Bit=new MCU_INFO_32BIT.MCU_Info_32Bit();

            object mcuInfoObj = null;
            
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcuInfoObj) && mcuInfoObj != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    mcu_32Bit = (MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfoObj;
                }
            }
           

            if (mcu_32Bit.FileType == ManagerType.emFileType.emNoneFileType)
            {
                return null;
            }
            ChecksumRangeCRCModel lastSel = SelectRangeCRC;
            var option = IC_Manager_Agent.HT32_GetOptionFormatStruct(mcu_32Bit);


            // The two arrays are parallel: the field name to read and its display name. The first
            // four names are joined with "+" for every field read. The final AllCRC entry is shown
            // under that joined name only when it holds a "+", meaning at least two parts were
            // read; otherwise it is left out. For example, reading only Code and Option gives
            // items "Code", "Option" and "Code+Option".
            string[] propertyNames = new string[] {   "CodeCRC","DataCRC","OptionCRC", "UserSysDataCRC", "AllCRC" };
            string[] rangeNames = new string[] {"Code", "Data", "Option","User System Data", "AllCRC" };

            
            
            string tmp = "";

            BindableCollection<ChecksumRangeCRCModel> rangeList = new BindableCollection<ChecksumRangeCRCModel>();

            for (int i = 0; i < propertyNames.Length; i++)
            {
                bool isGet = false;
                uint valueCrc = 0;

                // Format0 stores these fields as uint, while the other formats store them as
                // ushort and widen the value. In Format0 the Data entry is also dropped while the
                // MCU info has no data.
                if (mcu_32Bit.OptionType == MCU_INFO_32BIT.emOptionType.emOptionFormat0)
                {
                    isGet = option.GetFieldValue(propertyNames[i], ref valueCrc);
                    if (i == 1)
                    { //Data
                        if (!mcu_32Bit.DataInfo.HasData)
                        {
                            isGet = false;
                        }
                    }
                }
                else
                {
                    ushort tmpvalueCrc = 0;
                    isGet = option.GetFieldValue(propertyNames[i], ref tmpvalueCrc);
                    valueCrc = tmpvalueCrc;
                }
               
                if (isGet)
                {
                    // Only the low 16 bits are kept and shown with four hex digits, so 0x12345678
                    // becomes "0x5678".
                    valueCrc = (UInt16)(valueCrc & 0x0000FFFFUL);
                    if (i < propertyNames.Length -1)
                    {
                        // Two statements share this line: the "+" is added only when tmp is
                        // already non-empty, but the name is always appended.
                        if (tmp.Length > 0) tmp += "+"; tmp += rangeNames[i];
                    }
                    else if(tmp.Contains('+'))
                    {
                        rangeNames[i] = tmp;
                    }
                    else
                    {
                        rangeNames[i] = "";
                      
                    }
                    if (!string.IsNullOrEmpty(rangeNames[i]))
                    {
                        var cm = new ChecksumRangeCRCModel();
                        cm.CRC = valueCrc;
                        cm.Name = rangeNames[i];
                        cm.StrCRC = string.Format("0x{0}", valueCrc.ToString("X4"));
                        cm.PropertyChanged += OnRangeChanged;
                        rangeList.Add(cm);
                    }
                }
            }

            // Old items lose their handler, so items that are thrown away can no longer change
            // SelectRangeCRC.
            if (RangeCRCList != null && RangeCRCList.Count>0)
            {
                foreach(var range in RangeCRCList)
                {
                    range.PropertyChanged -= OnRangeChanged;
                }
            }
            RangeCRCList = rangeList;

            // The previous selection is restored by name, or the last item (normally the combined
            // checksum) is chosen. Setting IsSelected triggers OnRangeChanged, which updates
            // SelectRangeCRC. For example, a previous "Option" in [Code, Option, Code+Option]
            // gives index 1.
            if (RangeCRCList.Count > 0)
            {
                  int selIndex = -1;

                  if (lastSel != null && !string.IsNullOrEmpty(lastSel.Name))
                  {
                      selIndex = RangeCRCList.IndexOf(m => m.Name == lastSel.Name);
                  }

                  if (selIndex < 0)
                  {
                      selIndex = RangeCRCList.Count - 1;
                  }
                  RangeCRCList[selIndex].IsSelected = true;
              
            }
            else
            {
                SelectRangeCRC = null;
            }
         
          
            return mcu_32Bit;
        }

        /// <summary>
        /// Works like UpdateRangeCRC with six fields, all read as uint, and without the HasData
        /// check. "Code+Option" already holds a "+", so it is listed under its own name but not
        /// added to tmp, and the last field takes the joined name. For example, reading Code,
        /// Music, Option, AllCRC and AllCRC_AddMusic gives "Code", "Music", "Option", "Code+Option"
        /// and "Code+Music+Option".
        /// </summary>
        public object UpdateMusicRangeCRC()
        {
            MCU_INFO_32BIT.MCU_Info_32Bit mcu_32Bit = new MCU_INFO_32BIT.MCU_Info_32Bit();

            object mcuInfoObj = null;

            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcuInfoObj) && mcuInfoObj != null)
            {
                if (self.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    mcu_32Bit = (MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfoObj;
                }
            }


            if (mcu_32Bit.FileType == ManagerType.emFileType.emNoneFileType)
            {
                return null;
            }
            ChecksumRangeCRCModel lastSel = SelectRangeCRC;
            var option = IC_Manager_Agent.HT32_GetOptionFormatStruct(mcu_32Bit);


            string[] propertyNames = new string[] { "CodeCRC", "MusicCRC", "OptionCRC", "UserSysDataCRC", "AllCRC","AllCRC_AddMusic" };
            string[] rangeNames = new string[] { "Code", "Music", "Option", "User System Data","Code+Option", "AllCRC" };



            string tmp = "";

            BindableCollection<ChecksumRangeCRCModel> rangeList = new BindableCollection<ChecksumRangeCRCModel>();

            for (int i = 0; i < propertyNames.Length; i++)
            {
                bool isGet = false;
                uint valueCrc = 0;
  
                {
                    isGet = option.GetFieldValue(propertyNames[i], ref valueCrc);
                  
                }
               
                if (isGet)
                {
                    valueCrc = (UInt16)(valueCrc & 0x0000FFFFUL);
                    if (i < propertyNames.Length - 1)
                    {
                        //避免重複+
                        if (!rangeNames[i].Contains('+'))
                        {
                            if (tmp.Length > 0) tmp += "+"; tmp += rangeNames[i];
                        }
                      
                    }
                    else if (tmp.Contains('+'))
                    {
                        rangeNames[i] = tmp;
                    }
                    else
                    {
                        rangeNames[i] = "";
                    }
                    if (!string.IsNullOrEmpty(rangeNames[i]))
                    {
                        var cm = new ChecksumRangeCRCModel();
                        cm.CRC = valueCrc;
                        cm.Name = rangeNames[i];
                        cm.StrCRC = string.Format("0x{0}", valueCrc.ToString("X4"));
                        cm.PropertyChanged += OnRangeChanged;
                        rangeList.Add(cm);
                    }
                }
            }

            if (RangeCRCList != null && RangeCRCList.Count > 0)
            {
                foreach (var range in RangeCRCList)
                {
                    range.PropertyChanged -= OnRangeChanged;
                }
            }
            RangeCRCList = rangeList;

            if (RangeCRCList.Count > 0)
            {
                int selIndex = -1;

                if (lastSel != null && !string.IsNullOrEmpty(lastSel.Name))
                {
                    selIndex = RangeCRCList.IndexOf(m => m.Name == lastSel.Name);
                }

                if (selIndex < 0)
                {
                    selIndex = RangeCRCList.Count - 1;
                }
                RangeCRCList[selIndex].IsSelected = true;

            }
            else
            {
                SelectRangeCRC = null;
            }


            return mcu_32Bit;
        }
        /// <summary>
        /// Only reacts to an item becoming selected. Deselecting an item never clears
        /// SelectRangeCRC.
        /// </summary>
        public void OnRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                ChecksumRangeCRCModel range = sender as ChecksumRangeCRCModel;
                if (range != null && range.IsSelected)
                {
                    SelectRangeCRC = range;
                }
            }
        }

        #endregion


        #region Project Setting

        /// <summary>
        /// 0 opens the protected-area setting, 1 the user-system-data setting and 2 the sLib
        /// setting. The setter notifies even for the same value.
        /// </summary>
        public int ProjSettingSelectIndex
        {
            get => _ProjSettingSelectIndex;
            set
            {
                _ProjSettingSelectIndex = value; NotifyOfPropertyChange(() => ProjSettingSelectIndex);
            }
        }
        /// <summary>
        /// Any other index, including the initial -1, does nothing.
        /// </summary>
        public void OpenProjSetting()
        {
            if (ProjSettingSelectIndex == 0)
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
        /// <summary>
        /// 保護區
        /// </summary> 
        public void OpenProtectedAreaSetting()
        {
            smartProgrammingViewModel.OpenProtectedAreaSetting(false);
        }
        /// <summary>
        /// 用戶系統資料
        /// </summary>
        public void OpenUserSystemDataSetting()
        {
            smartProgrammingViewModel.OpenUserSystemDataSetting(false);
        }

        public void OnClicksLibCheck()
        {
            smartProgrammingViewModel.OnClicksLibCheck();
        }

        public void OpensLibSetting()
        {
            smartProgrammingViewModel.OpensLibSetting();
        }

        /// <summary>
        /// whichRom 0 copies into ProgramBuffer, 2 into MusicBuffer (also setting HasMusic), and 1
        /// into the option buffer and then the data buffer. Each copy is cut to the smaller of the
        /// buffer size and the file length, and that count is recorded as the valid size. For
        /// example, a 0x10000-byte program buffer and a 0x400-byte file copy 0x400 bytes. Other
        /// whichRom values and empty arrays are ignored.
        /// </summary>
        public override void LoadBinFileData(int whichRom, string path, byte[] arr)
        {
            if (whichRom >= 0 && whichRom <= 2 && arr != null && arr.Length > 0)
            {
                object mcuInfoObj = null;

                if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref mcuInfoObj) && mcuInfoObj != null)
                {
                    if (mcuInfoObj is MCU_INFO_32BIT.MCU_Info_32Bit)
                    {
                        var mcu_32Bit = (MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfoObj;

                        bool loadFromBootMemROM = whichRom == 0;
                        bool loadFromMusicROM = whichRom == 2;
                        if (loadFromBootMemROM)
                        {
                            var codeSize = mcu_32Bit.DataInfo.ProgramSizeByBytes;
                            IntPtr temp = mcu_32Bit.DataInfo.ProgramBuffer;
                            // The file length is used whenever it is below the buffer size, so the
                            // copy never runs past either side.
                            int num = codeSize > (uint)arr.Length ? arr.Length : (int)codeSize;

                            if (num > 0)
                            {
                                try
                                {
                                    Marshal.Copy(arr, 0, temp, num);
                                    mcu_32Bit.DataInfo.ProgramAvalidSizeByBytes = (UInt32)num;
                                    IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu_32Bit, true);
                                }
                                catch (Exception error)
                                {
                                    Console.WriteLine(error.StackTrace);
                                }
                            }
                        }

                        if (loadFromMusicROM)
                        {
                            var musicSize = mcu_32Bit.DataInfo.MusicSizeByBytes;
                            IntPtr temp = mcu_32Bit.DataInfo.MusicBuffer;
                            int num = musicSize > (uint)arr.Length ? arr.Length : (int)musicSize;

                            if (num > 0)
                            {
                                try
                                {
                                    Marshal.Copy(arr, 0, temp, num);
                                    mcu_32Bit.DataInfo.MusicAvalidSizeByBytes = (UInt32)num;

                                    mcu_32Bit.DataInfo.HasMusic = true;

                                    IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu_32Bit, true);
                                }
                                catch (Exception error)
                                {
                                    Console.WriteLine(error.StackTrace);
                                }
                            }
                        }

                        if(!loadFromBootMemROM && ! loadFromMusicROM)
                        {
                            // The option and data capacities together are tested first only to
                            // skip the branch when nothing can be copied.
                            var codeSize = mcu_32Bit.DataInfo.DataSizeByBytes + mcu_32Bit.DataInfo.OptionSizeByBytes;
                            int num = codeSize > (uint)arr.Length ? arr.Length : (int)codeSize;

                            if (num > 0)
                            {
                                try
                                {
                                    //option
                                    IntPtr temp = mcu_32Bit.DataInfo.OptionBuffer;
                                    // The option bytes come first in the file: up to
                                    // OptionSizeByBytes bytes from offset 0.
                                    codeSize = mcu_32Bit.DataInfo.OptionSizeByBytes;
                                    num = codeSize > (uint)arr.Length ? arr.Length : (int)codeSize;
                                    mcu_32Bit.DataInfo.OptionAvalidSizeByBytes = (UInt32)num;
                                    Marshal.Copy(arr, 0, temp, num);
                                    // Four bytes starting at offset 16 and four starting at offset
                                    // 32 of the option buffer are then overwritten with 0xFF,
                                    // whatever the file held there.
                                    var tmp = IntPtr.Add(temp, 16);

                                    Marshal.WriteByte(tmp, 0xFF);
                                    Marshal.WriteByte(tmp, 1, 0xFF);
                                    Marshal.WriteByte(tmp, 2, 0xFF);
                                    Marshal.WriteByte(tmp, 3, 0xFF);
                                    tmp = IntPtr.Add(temp, 32);
                                    Marshal.WriteByte(tmp, 0xFF);
                                    Marshal.WriteByte(tmp, 1, 0xFF);
                                    Marshal.WriteByte(tmp, 2, 0xFF);
                                    Marshal.WriteByte(tmp, 3, 0xFF);

                                    if (arr.Length > (long)codeSize)
                                    {
                                        //data
                                        temp = mcu_32Bit.DataInfo.DataBuffer;
                                        // Data follows the option bytes, starting at offset
                                        // OptionSizeByBytes, and is cut to whatever the file has
                                        // left. For example, option 0x400, data 0x1000 and a
                                        // 0x600-byte file copy 0x200 data bytes.
                                        codeSize = mcu_32Bit.DataInfo.DataSizeByBytes;
                                        //數量不超過 source arr 剩餘數量
                                        num = (int)(codeSize > (arr.Length - mcu_32Bit.DataInfo.OptionSizeByBytes) ? arr.Length- mcu_32Bit.DataInfo.OptionSizeByBytes : codeSize);
                                        Marshal.Copy(arr, (int)mcu_32Bit.DataInfo.OptionSizeByBytes, temp, num);
                                        mcu_32Bit.DataInfo.DataAvalidSizeByBytes = (UInt32)num;
                                        mcu_32Bit.DataInfo.HasData = true;
                                    }

                                    IC_Manager_Agent.UpdateMcuInfo(ref self.mcuInfoNBit.pInfo, ref mcu_32Bit, true);
                                }
                                catch (Exception error)
                                {
                                    Console.WriteLine(error.StackTrace);
                                }
                            }
                        }
                    }

                    // Runs whenever the MCU info was read, whichever branch ran, so the CRC list
                    // and hex view show the new buffers.
                    this.UpdateRangeCRC();

                    hexDataViewModel.UpdateMCUData(false);
                }
            }
        }

        /// <summary>
        /// Returns true only when the boot-memory AP-mode dialog is accepted.
        /// </summary>
        public bool ShowEnableBootMemoryAPModeView()
        {
            bool result = false;
            dynamic windowModel = new ExpandoObject();

            windowModel.Owner = WindowEx.GetTopWindow();
            windowModel.ShowInTaskbar = true;
          
            var apmodeVM = new HT32BootMemoryAPModeViewModel();

            if(IoC.Get<IWindowManager>().ShowDialog(apmodeVM, null, windowModel) == true)
            {            
                result = true;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Download to writer or trigger action by writer!
        /// </summary>
        /// <param name="strAction"></param>
        public override void ExecuteAction(string strAction, bool bDownloadFlag)
        {
            // `&&` binds before `||`, so the boot-memory prompt applies to Program or Erase while
            // AP mode is off, and to DownloadSmartProgrammingSettings always. Declining it aborts
            // the action. Accepting sets AP mode only for Program or Erase, so a settings download
            // asks every time.
            bool actionForProgram = "Program" == strAction || "Erase" == strAction;
            if (actionForProgram && !Settings.IsEnableBootMemoryAPMode || "DownloadSmartProgrammingSettings" == strAction)
            {
                if (IC_Manager_Agent.HT32_HasBootMemory(self.mcuInfoNBit))
                {                                                
                    if (!this.ShowEnableBootMemoryAPModeView())
                    {
                        return;
                    }
                    if (actionForProgram)
                    {
                        Settings.IsEnableBootMemoryAPMode = true;
                    }
                }
            }


            var model = GetSelectWriter();
            // Nothing happens without a selected, named writer, or while the writer agent reports
            // busy.
            if (model != null && !string.IsNullOrEmpty(model.Name) && !Writer_Manager_Agent.Instance.IsBusy)
            {
                // A settings download forces the file download when an authorization count exists
                // and the counter is usable. For every action but ResetWriterFlash, a requested
                // download is dropped once HasDownload is already true. For example, Program with
                // bDownloadFlag true after a successful download runs only Program.
                if (strAction == "DownloadSmartProgrammingSettings"
                    && IC_Manager_Agent.GetAuthorizationCount(self.mcuInfoNBit.pInfo) > 0 
                    && Settings.canUseCounter)
                {
                    bDownloadFlag = true;
                }
                else if(strAction!="ResetWriterFlash")
                {
                    if (bDownloadFlag & Settings.HasDownload)
                    {
                        bDownloadFlag = false;
                    }
                }               
                var device = model.writerStruct;

                // ResetWriterFlash skips the firmware check and keeps 0. The action continues only
                // on 0 or one of the two firmware-update warnings. Any other code, including
                // Terminated from a declined prompt or a negative value, stops it.
                int flag = 0;

                if (strAction != "ResetWriterFlash")
                {
                    flag = CheckFW(device);
                }

                bool isNeedUpdateFW = flag == ErrorCode.SW_WARNING_UPDATE_FIRMWARE;
                bool isReset = flag == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                if (flag == 0 || isNeedUpdateFW || isReset)
                {
                    // The busy state is set on the calling thread before the task starts. It is
                    // cleared at the end of the task or by ClearBusyAfterFault when the task
                    // faults. The catch only covers exceptions raised while starting the task.
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    OperationTime = "";
                    MenuViewModel.IsExecutingAction = true;

                    try
                    {
                        Task.Factory.StartNew(() =>

                        {
                            int result = (int)ManagerType.OperationResult.Uninitialized;

                            bool nextProcess = true;

                            // When a firmware update is accepted, the check-only mode set by
                            // CheckFW is turned off, so the agent can perform the update.
                            if (isNeedUpdateFW || isReset )
                            {
                                IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, false);
                            }
                            Stopwatch sw = Stopwatch.StartNew();
                            var dwResult = (int)ManagerType.OperationResult.Uninitialized;
                            // The file download comes first, and the action runs only if the
                            // download returned NoError or was not requested.
                            if (bDownloadFlag)
                            {                           
                                dwResult = Writer_Manager_Agent.Instance.ExecuteWriterAction(
                                    ref self.mcuInfoNBit.pInfo, "DownloadFile", ref device,  true);
                                nextProcess = dwResult == (int)ManagerType.OperationResult.NoError;
                            }
                          
                        
                            // The writer list is rebuilt after the download, and the device struct
                            // is taken again from the new selection, because the list entries can
                            // be recreated.
                            UpdateWriterInfo(true, false);
                            //有可能device 會重建.所以param要重來
                            model = GetSelectWriter();
                            if (model != null)
                            {
                                 device = model.writerStruct;
                            }
                          
                            if (nextProcess)
                            {                             

                                result = Writer_Manager_Agent.Instance.ExecuteWriterAction(ref self.mcuInfoNBit.pInfo, strAction, ref device, false);                            
                            }
                         
                               Writer_Manager_Agent.Instance.IsBusy = false;

                            // HasDownload records the download result only when a download was
                            // attempted; otherwise it keeps its value.
                            if (bDownloadFlag)
                            {                                         
                                Settings.HasDownload = dwResult == (int)ManagerType.OperationResult.NoError;
                            }
                          
                            if (result == (int)ManagerType.OperationResult.NoError)
                            {
                                // After a successful read, the download counts as stale, the hex
                                // view and CRC list are refreshed, and if boot memory is shown, AP
                                // mode is reset and a tip appears on the UI thread.
                                if ("Read" == strAction)
                                {
                                      if (Settings.HasDownload)
                                    {
                                        //讀取後會自動顯示LOCK框，讀取則為尚未DOWNLOAD
                                        Settings.HasDownload = false;
                                     }

                                 hexDataViewModel.UpdateMCUData(false);
                                 this.UpdateRangeCRC();
                                    Execute.OnUIThreadAsync(async () =>
                                    {
                                        if(hexDataViewModel.IsShowBootMemory)
                                        {
                                            Settings.IsEnableBootMemoryAPMode = false;
                                            this.ShowComplexInfo(() => { return Langs.Lang.BootMemoryTip1; });

                                            HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, Langs.Lang.BootMemoryTip1, Langs.Lang.Tip, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                                        }
                                    });
                                }
                             
                                // A successful settings download marks the writer as set up, until
                                // OnTabChecked or a parameter change clears the flag.
                                if ("DownloadSmartProgrammingSettings" == strAction)
                                {
                                    //下載後會自動顯示LOCK框，下載則為下載窗體
                                    Settings.HasSetWriter = true;
                                }
                            }
                            else if (result == (int)ManagerType.OperationResult.ERROR_DLL)
                            {
                                this.ShowComplexInfo(() => { return Langs.Lang.WriterManagerDllfailed; });
                            }
                          
                           MainViewModel.mainView.BusyHelper.IsBusy = false;
                            sw.Stop();
                            
                            // Elapsed time in seconds with two decimals, so 1234 ms shows as
                            // "1.23s".
                            var tt = sw.ElapsedMilliseconds / 1000.0;
                            OperationTime = string.Format("{0}s", tt.ToString("F2"));
                            MenuViewModel.IsExecutingAction = false;
                        }).ContinueWith(ClearBusyAfterFault, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    catch (Exception error)
                    {
                        MainViewModel.mainView.BusyHelper.IsBusy = false;
                        MenuViewModel.IsExecutingAction = false;
                        Console.WriteLine("ExecuteAction-->" + error.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the agent in check-only mode whether firmware must change. 0 means no change.
        /// Either update warning brings up a Yes/No prompt, and No turns the result into
        /// Terminated. The document-management path always asks, while other callers ask only when
        /// firmware prompts are not suppressed. Other positive codes show the agent's error message
        /// and are returned as they are; negative codes show the DLL failure message.
        /// </summary>
        public int CheckFW(ManagerType.WriterInformationStruct device, bool checkForManage = false)
        {
            int add_FW_Flag = 0;

            // Check-only mode is switched on before the query. ExecuteAction switches it off again
            // when an update is to go ahead.
            IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref self.mcuInfoNBit.pInfo, true);

            add_FW_Flag = Writer_Manager_Agent.WMD_UpdateFirmware(ref device, ref self.mcuInfoNBit.pInfo);

            if (add_FW_Flag > 0)
            {
                bool isNeedReset = add_FW_Flag == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                if (add_FW_Flag == ErrorCode.SW_WARNING_UPDATE_FIRMWARE || isNeedReset)
                {
                    if (checkForManage)
                    {
                        if (MessageBox.Show(Application.Current.MainWindow, Langs.Lang.DocManageTip0, Langs.Lang.Warning, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.None) == MessageBoxResult.No)
                        {
                            add_FW_Flag = (int)ManagerType.OperationResult.Terminated;
                        }
                    }
                    else if (!menuViewModel.IsUpdateFWNoTip)
                    {
                          if (MessageBox.Show(Application.Current.MainWindow, isNeedReset? Langs.Lang.UpdateFWTip4: Langs.Lang.UpdateFWTip3, Langs.Lang.Warning, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.None) == MessageBoxResult.No)
                          {
                              add_FW_Flag = (int)ManagerType.OperationResult.Terminated;
                          }
                    }
                }
                else
                {
                    MessageBox.Show(Writer_Manager_Agent.Instance.GetLastErrorMessage(add_FW_Flag, ""));
                }
            }
            else if (add_FW_Flag < 0)
            {
                this.ShowComplexInfo(() => { return Langs.Lang.WriterManagerDllfailed; });
            }

            return add_FW_Flag;

        }


        #region Root views

        /// <summary>
        /// The concrete types (music or plain) are chosen in the constructor. Both properties are
        /// null after Clear.
        /// </summary>
        public HT32HexDataViewModelBase hexDataViewModel { get; private set; }

        public HT32SmartProgrammingViewModelBase smartProgrammingViewModel { get; private set; }

        /// <summary>
        /// Blue marks code that has been downloaded and red code that has not.
        /// </summary>
        public void UpdateHexDataColor(bool hasDownload)
        {
            hexDataViewModel.HexDataColor = hasDownload ? System.Windows.Media.Brushes.Blue : System.Windows.Media.Brushes.Red;
        }

        #endregion



        #region IHandle<MyActionMessage>

        /// <summary>
        /// Handles three actions synchronously and ignores any other action, including the
        /// closePackagePopup message this class publishes itself. The writer refresh passes
        /// loadHistory false, so it keeps the current writer or falls back to the first one.
        /// </summary>
        public Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            switch (message.sAction)
            {
                case "ShowInfo":
                    {
                        this.ShowInfo((string)message.sMessage);
                    }
                    break;
                case "UpdateWriterInfo":
                    {
                        this.UpdateWriterInfo(updatePackage: false, loadHistory: false);
                    }
                    break;
                case "UpdateComplexInfo":
                    {
                        this.UpdateComplexInfo();
                    }
                    break;
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}

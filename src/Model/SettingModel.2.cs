/*
 * Holds the writer-programming options of one CheckFileInfoModel as bindable properties, plus
 * history of writer parameters. init copies MCU facts such as file type, ROM sizes and support
 * flags from IC_Manager_Agent.GetMcuInfo, using the owner's mcuInfoNBit.pInfo.
 * UpdateWriterParamInfo moves seven option flags and the buzzer setting between these properties
 * and the writer parameter struct, in either direction. BuzzerSelectChange pushes only the buzzer
 * value. HandleHistory loads saved history lines into WriterParamHistoryMap, and
 * GetWriterParamHistory merges them with live snapshots into a string array. Every agent call
 * depends on the owner reference, which Clear sets to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static HOPE5000.Core.MCU_INFO_8BIT;
using static HOPE5000.Core.MCU_INFO_32BIT;
using Caliburn.Micro;
using HOPE5000.Core;
using Syvadex.Util;

using HOPE5000.Common;
namespace HOPE5000.Model
{
    /// <summary>
    ///  writer param 
    /// </summary>
    public class SettingModel : PropertyChangedBase
    {
        /// <summary>
        /// Back-reference to the owning file model; every agent call reads self.mcuInfoNBit from
        /// it. It is null after Clear.
        /// </summary>
        CheckFileInfoModel self;

        public SettingModel(CheckFileInfoModel self)
        {
            this.self = self;
            // Starts at 2, the same as the _BuzzerSelectIndex default, so both agree before the
            // first set.
            lasBuzzerSelectIndex = 2;
        }

        ///   setting => Selection buzzer  emBuzzerFlag Enum Index
        int _BuzzerSelectIndex = 2;
        public int lasBuzzerSelectIndex { get; private set; }
        /// <summary>
        /// The previous value is recorded on every set, even when nothing changes. Example: current
        /// 2, set 3 gives lasBuzzerSelectIndex 2; setting 3 again gives lasBuzzerSelectIndex 3. A
        /// change notice is raised only when the value differs.
        /// </summary>
        public int BuzzerSelectIndex
        {
            get => _BuzzerSelectIndex;
            set
            {
                lasBuzzerSelectIndex = _BuzzerSelectIndex;
                if (_BuzzerSelectIndex != value)
                {
                    _BuzzerSelectIndex = value;
                    NotifyOfPropertyChange(() => BuzzerSelectIndex);
                }
            }
        }

        ///   setting => Selection LCM  emLCM_LCMFlag Enum Index
        int _LCMSelectIndex = 0;
        public int LCMSelectIndex
        {
            get => _LCMSelectIndex;
            set
            {
                _LCMSelectIndex = value;
                NotifyOfPropertyChange(() => LCMSelectIndex);
            }
        }

        ///   setting => Selection PasswordMode  emPasswordModeFlag Enum Index
        int _PasswordModeIndex = 0;
        public int PasswordModeIndex
        {
            get => _PasswordModeIndex;
            set
            {
                _PasswordModeIndex = value;
                NotifyOfPropertyChange(() => PasswordModeIndex);
            }
        }
        ///   setting => SupportUserCode
        bool _SupportUserCode;
        public bool SupportUserCode
        {
            get => _SupportUserCode;
            set
            {
                _SupportUserCode = value;
                NotifyOfPropertyChange(() => SupportUserCode);
            }
        }

        ///   setting => SupportReadICInfo
        bool _SupportReadICInfo;
        public bool SupportReadICInfo
        {
            get => _SupportReadICInfo;
            set
            {
                _SupportReadICInfo = value;
                NotifyOfPropertyChange(() => SupportReadICInfo);
            }
        }

        ///   setting => IdentifyCode 0/1
        int _HasUserCode;
        public int HasUserCode
        {
            get => _HasUserCode;
            set
            {
                _HasUserCode = value;
                NotifyOfPropertyChange(() => HasUserCode);
            }
        }

        /// <summary>
        /// setting => ShowUpdateFW
        /// </summary>
        bool _ShowUpdateFW;
        public bool ShowUpdateFW
        {
            get => _ShowUpdateFW;
            set
            {
                _ShowUpdateFW = value;
                NotifyOfPropertyChange(() => ShowUpdateFW);
            }
        }

        ///   setting => SupportDetectVDD
        bool _SupportDetectVDD;
        public bool SupportDetectVDD
        {
            get => _SupportDetectVDD;
            set
            {
                _SupportDetectVDD = value;
                NotifyOfPropertyChange(() => SupportDetectVDD);
            }
        }
        int _DetectVDDIndex = 1;

        public int DetectVDDIndex
        {
            get => _DetectVDDIndex;
            set
            {
                _DetectVDDIndex = value;
                NotifyOfPropertyChange(() => DetectVDDIndex);
            }
        }
        bool _SupportAutoSetting;
        public bool SupportAutoSetting
        {
            get => _SupportAutoSetting;
            set
            {
                _SupportAutoSetting = value;
                NotifyOfPropertyChange(() => SupportAutoSetting);
            }
        }

        /// <summary>
        /// Stored as 0/1. UpdateWriterParamInfo maps 0 to a true SerialMode in the writer struct
        /// and 1 to false.
        /// </summary>
        int _ProgrammingMode;
        ///   setting => ProgrammingMode || 
        public int ProgrammingMode
        {
            get => _ProgrammingMode;
            set
            {
                _ProgrammingMode = value;
                NotifyOfPropertyChange(() => ProgrammingMode);
            }
        }

        /// <summary>
        /// 1 means WriteProtection is true in the writer struct.
        /// </summary>
        int _WriteICProtectionArea;
        ///   setting => WriteProtection|| 
        public int WriteICProtectionArea
        {
            get => _WriteICProtectionArea;
            set
            {
                _WriteICProtectionArea = value;
                NotifyOfPropertyChange(() => WriteICProtectionArea);
            }
        }
        int _DisplayOption;
        ///   setting => DisplayOption || 
        public int DisplayOption
        {
            get => _DisplayOption;
            set
            {
                _DisplayOption = value;
                NotifyOfPropertyChange(() => DisplayOption);
            }
        }

        int _WriteIdentify;
        ///   setting => Write Identify (int) 
        public int WriteIdentify
        {
            get => _WriteIdentify;
            set
            {
                _WriteIdentify = value;
                NotifyOfPropertyChange(() => WriteIdentify);
            }
        }

        /// <summary>
        /// 1 means LoadLockICsOption is true in the writer struct; the default is 1.
        /// </summary>
        int _ICLockDetectionMechanism = 1;
        ///   setting => ICLockDetectionMechanism (int) 
        public int ICLockDetectionMechanism
        {
            get => _ICLockDetectionMechanism;
            set
            {
                _ICLockDetectionMechanism = value;
                NotifyOfPropertyChange(() => ICLockDetectionMechanism);
            }
        }

        /// <summary>
        /// 1 means TrimLDO_RCode is true in the writer struct.
        /// </summary>
        int _LODTrimRCode;
        ///   setting => LODTrimRCode (int) 
        public int LODTrimRCode
        {
            get => _LODTrimRCode;
            set
            {
                _LODTrimRCode = value;
                NotifyOfPropertyChange(() => LODTrimRCode);
            }
        }
        /// <summary>
        /// Inverted against the struct: 1 writes NoDetectID false, 0 writes it true.
        /// </summary>
        int _CheckID = 1;
        ///   setting => Auto Check ID (int) 
        public int CheckID
        {
            get => _CheckID;
            set
            {
                _CheckID = value;
                NotifyOfPropertyChange(() => CheckID);
            }
        }

        /// <summary>
        /// Inverted against the struct: 1 writes ManualTrim false, 0 writes it true.
        /// </summary>
        int _TrimIC = 1;
        ///   setting => TrimIC (int) 
        public int TrimIC
        {
            get => _TrimIC;
            set
            {
                _TrimIC = value;
                NotifyOfPropertyChange(() => TrimIC);
            }
        }

        /// <summary>
        /// 1 means the struct's MessageSimpleMode flag is true; the default is 1.
        /// </summary>
        int _MessageSimpleMode = 1;
        ///   setting => MessageSimpleMode (int) 
        public int MessageSimpleMode
        {
            get => _MessageSimpleMode;
            set
            {
                _MessageSimpleMode = value;
                NotifyOfPropertyChange(() => MessageSimpleMode);
            }
        }

        /// <summary>
        /// Index 0 is skipped. Index 1 is added to HistoryDeviceSelectionList as given. Each entry
        /// from index 2 is parsed into a HistoryDocWriterSettingModel, and only entries with a
        /// ParamType are kept, keyed by it. A later line with the same ParamType replaces an
        /// earlier one. A null array, or one of length 0 or 1, changes nothing.
        /// </summary>
        public void HandleHistory(string[] history)
        {
            if (history != null)
            {
                for (int i = 1; i < history.Length; i++)
                {
                    if (i == 1)
                    {
                        HistoryDeviceSelectionList.Add(history[i]);
                    }
                    else if (i > 1)
                    {
                        HistoryDocWriterSettingModel model = new HistoryDocWriterSettingModel(history[i]);
                        if (!string.IsNullOrEmpty(model.ParamType))
                        {
                            if (WriterParamHistoryMap.ContainsKey(model.ParamType))
                            {
                                WriterParamHistoryMap[model.ParamType] = model;
                            }
                            else
                            {
                                WriterParamHistoryMap.Add(model.ParamType, model);
                            }
                            HistoryDocWriterSettingModel.AddDeviceEnumType(HistoryDeviceSelectionList, model.ParamType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One snapshot per parameter type, refreshed by GetWriterParamHistory from the current MCU
        /// info.
        /// </summary>
        public readonly Dictionary<ManagerType.emParamType, WriterParamBackupModel> WriterParamBackupMap = new Dictionary<ManagerType.emParamType, WriterParamBackupModel>();

        public List<string> HistoryDeviceSelectionList =new List<string>();

 
        /// <summary>
        /// Keyed by the ParamType string of models loaded in HandleHistory.
        /// </summary>
        public readonly Dictionary<string,HistoryDocWriterSettingModel> WriterParamHistoryMap = new Dictionary<string, HistoryDocWriterSettingModel>();
        /// <summary>
        /// The result begins with two empty strings, so model strings start at index 2, the layout
        /// HandleHistory reads. The live snapshot goes into WriterParamBackupMap first. Each valid
        /// backup becomes a model, and loaded history is added only for types not already present,
        /// so live and backup values win over loaded history.
        /// </summary>
        public string[] GetWriterParamHistory()
        {
            List<string> result = new List<string>(new string[] { string.Empty ,string.Empty});
            Dictionary<string, HistoryDocWriterSettingModel> history = new Dictionary<string, HistoryDocWriterSettingModel>();
            object pParam = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pParam)
                && pParam != null)
            {
                ManagerType.emParamType paramType = ManagerType.emParamType.emNoneParam;
                // paramType starts as emNoneParam; the zero test below skips the snapshot for any
                // type whose value is 0.
                Tool.GetFieldValue(pParam, "ParameterType", ref paramType);
                object pWriterParam = null;
                if ((int)paramType != 0 &&
                    IC_Manager_Agent.GetWriterParam(pParam, ref pWriterParam)
                    && pWriterParam != null)
                {
                    var Open3vProgrammingFlag = false;
                    // The 3V programming flag applies only to 8-bit info, and only when the part
                    // supports it and the option is on.
                    if(pParam is MCU_Info_8Bit mi)
                    {
                        Open3vProgrammingFlag = mi.OptionalItems.Support3V_ProgramForICP && mi.OptionInfo.Open3vProgrammingFlag;
                    }
                    var v = new WriterParamBackupModel(paramType, pWriterParam, Open3vProgrammingFlag);
                    // Replace-or-add keeps one backup per type, the most recent snapshot.
                    if (WriterParamBackupMap.ContainsKey(paramType))
                    {
                        WriterParamBackupMap[paramType] = v;
                    }
                    else
                    {
                        WriterParamBackupMap.Add(paramType, v);
                    }
                }
            }
            if (WriterParamBackupMap.Count > 0)
            {
                foreach (var kv in WriterParamBackupMap)
                {
                    // Skips empty backups, backups without a struct, and those whose type value is
                    // 0.
                    if (kv.Value != null && kv.Value.ParamStructObj != null && (int)kv.Value.ParamType != 0)
                    {
                        // The key is ParamType.ToString(), so a loaded history entry under the
                        // same name is left out by the merge below.
                        HistoryDocWriterSettingModel model = new HistoryDocWriterSettingModel("");
                        model.ParamType = kv.Value.ParamType.ToString();
                        model.Open3vProgrammingFlag = kv.Value.Open3vProgrammingFlag;
                        // Field values are copied from the struct snapshot onto the model by
                        // matching names.
                        Tool.TryCopyFiledsValue(kv.Value.ParamStructObj, model, null);
                        if (history.ContainsKey(model.ParamType))
                        {
                            history[model.ParamType] = model;
                        }
                        else
                        {
                            history.Add(model.ParamType, model);
                        }
                    }
                }
            }
            // Adds loaded history only for types the backups did not already supply.
            if (WriterParamHistoryMap.Count > 0)
            {
                foreach(var kv in WriterParamHistoryMap)
                {
                    if (!history.ContainsKey(kv.Key))
                    {
                        history.Add(kv.Key, kv.Value);
                    }

                }
            }

            if (history.Count > 0)
            {
                foreach (var kv in history)
                {
                    result.Add(kv.Value.ToString());
                }
            }
            return result.ToArray();
        }


        bool _CanErase=true;
        ///   setting => Erase (bool) 
        public bool CanErase
        {
            get => _CanErase;
            set
            {
                _CanErase = value;
                NotifyOfPropertyChange(() => CanErase);
            }
        }
        bool _CanLock =true;
        ///   setting => IC lock (bool) 
        public bool CanLock
        {
            get => _CanLock;
            set
            {
                _CanLock = value;
                NotifyOfPropertyChange(() => CanLock);
            }
        }
        private bool _HasWriterConnect;
        /// <summary>
        /// Going to false clears _HasDownload directly, with no change notice for HasDownload;
        /// going to true leaves it unchanged.
        /// </summary>
        public bool HasWriterConnect
        {
            get => _HasWriterConnect; set
            {
                _HasWriterConnect = value;
                NotifyOfPropertyChange(() => HasWriterConnect);
                if (!_HasWriterConnect)
                {
                    _HasDownload = false;
                }
            }
        }

        private bool _HasDownload;
        /// <summary>
        ///  HasDownload = true      has connect
        ///  HasDownload = false  and HasWriterConnect=true    not connect
        ///  HasDownload = false  and HasWriterConnect=false   PC no settings
        /// </summary>
        public bool HasDownload
        {
            get => _HasDownload; set
            {
                _HasDownload = value;
                NotifyOfPropertyChange(() => HasDownload);
            }
        }
        /// <summary>
        /// Force Lock
        /// </summary>
        public bool ForceLockAfterProgram
        {
            get => _ForceLockAfterProgram;
            set
            {
                _ForceLockAfterProgram = value;
                NotifyOfPropertyChange(() => ForceLockAfterProgram);
            }
        }
        bool _HasBuzzer = true;

        public bool HasBuzzer { get => _HasBuzzer;set
            {
                _HasBuzzer = value;
                NotifyOfPropertyChange(() => HasBuzzer);
            }
        }
        bool _HasSimplyLCM;

        public bool HasSimplyLCM { get => _HasSimplyLCM;set
            {
                _HasSimplyLCM = value;
                NotifyOfPropertyChange(() => HasSimplyLCM);
            }
        }
        bool _IsVoiceIC;

        public bool IsVoiceIC { get => _IsVoiceIC;set
            {
                _IsVoiceIC = value;
                NotifyOfPropertyChange(() => IsVoiceIC);
            }
        }

        /// <summary>
        /// IMD ICP 
        /// </summary>
        public bool IsGenerateByIDE3000 { get; private set; }

        /// <summary>
        /// This and the size and bootloader properties below are set by init only for 8-bit MCU
        /// info; for 32-bit info they keep their earlier values.
        /// </summary>
        public bool EmulatedData { get; private set; }
        public bool HideROM_Data { get; private set; }
        public string PartialLock { get; private set; }

        public uint ProgramROMSize { get; private set; }
        public byte ProgramROM_Width { get; private set; }
        public uint DataROMSize { get; private set; }

        public bool IsEnableBootMemoryAPMode;


        public uint BootloaderSizeByBytes { get; private set; }

        bool _HasResetWriterFlash;
        public bool HasResetWriterFlash
        {
            get => _HasResetWriterFlash;
            set
            {
                _HasResetWriterFlash = value;
                NotifyOfPropertyChange(() => HasResetWriterFlash);
            }
        }

        bool _IsBootloaderSate;
        //  bootloader   false    bootloader flash true  bootloader
        public bool IsBootloaderSate
        {
            get => _IsBootloaderSate;
            set
            {
                _IsBootloaderSate = value;
                NotifyOfPropertyChange(() => IsBootloaderSate);
            }
        }
        public string mcuName { get; private set; }

        bool _HasSetWriter;
        //  doc  false    IMD ICP UI HasSetWriter = true
        public bool HasSetWriter
        {
            get => _HasSetWriter;
            set
            {
                _HasSetWriter = value;
                NotifyOfPropertyChange(() => HasSetWriter);
            }
        }

        /// <summary>
        /// A plain public field with no change notice.
        /// </summary>
        public bool canUseCounter;

        bool _CanSaveSmartSetting = true;
        public bool CanSaveSmartSetting
        {
            get => _CanSaveSmartSetting;
            set
            {
                _CanSaveSmartSetting = value;
                NotifyOfPropertyChange(() => CanSaveSmartSetting);
            }
        }
        bool _CanManageDoc;
        public bool CanManageDoc
        {
            get => _CanManageDoc;
            set
            {
                _CanManageDoc = value;
                NotifyOfPropertyChange(() => CanManageDoc);
            }
        }

        ManagerType.emFileType _fileType;
        /// <summary>
        /// The private setter raises no change notice, and init writes the backing field directly.
        /// </summary>
        public ManagerType.emFileType FileType
        {
            get => _fileType;private set
            {
                _fileType = value;
            }
        }
        string _OptionType = "";

        public string OptionType { get => _OptionType; set {
                _OptionType = value;
                NotifyOfPropertyChange(() => OptionType);
            } }


        bool _ForceLockAfterProgram;
        /// <summary>
        /// _fileType is reset first, so it stays emNoneFileType when GetMcuInfo fails. Only
        /// properties in the matching branch are set; the rest keep earlier values. CanLock, for
        /// example, is only ever set to false here, so after a new file is loaded it keeps a false
        /// left from before.
        /// </summary>
        public void init()
        {
            _fileType = ManagerType.emFileType.emNoneFileType;
            object pInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pInfo))
            {
                mcuName = self.mcuInfoNBit.mcuName;
                if (pInfo is MCU_Info_8Bit mcu_8bit)
                {
                    IsGenerateByIDE3000 = mcu_8bit.OptionalItems.GenerateByIDE3000;
                    EmulatedData = mcu_8bit.OptionalItems.EmulatedData;
                    HideROM_Data = mcu_8bit.OptionalItems.HideROM_Data;
                    PartialLock = mcu_8bit.OptionalItems.PartialLock;
                    // Counts as emulated for OTP files, or for PND files with ProgrammingIndex
                    // 0x15; erase is turned off for those.
                    var mcuEmulated = ((mcu_8bit.FileType == ManagerType.emFileType.emOTP_FileType) ||
                       (mcu_8bit.FileType == ManagerType.emFileType.emPND_FileType &&
                       mcu_8bit.OptionalItems.ProgrammingIndex == 0x15));
                    CanErase = !mcuEmulated;
                    _fileType = mcu_8bit.FileType;
                    // True only for PND files.
                    IsVoiceIC = ( mcu_8bit.FileType== ManagerType.emFileType.emPND_FileType );

                    ForceLockAfterProgram = mcu_8bit.OptionalItems.ForceLockAfterProgram;
                    // Sizes are 0 when the info reports no program or data area.
                    ProgramROMSize = (uint)(mcu_8bit.DataInfo.HasProgram ? mcu_8bit.DataInfo.ProgramSizebyBytes : 0);
                    ProgramROM_Width = mcu_8bit.OptionalItems.ProgramROM_Width;
                    DataROMSize = (uint)(mcu_8bit.DataInfo.HasData ? mcu_8bit.DataInfo.DataSizeByBytes : 0);
                    BootloaderSizeByBytes = mcu_8bit.OptionalItems.BootloaderSizeByBytes;
                    SupportReadICInfo = mcu_8bit.OptionalItems.SupportReadIcChecksum;
                    SupportUserCode = mcu_8bit.OptionalItems.SupportIdentifyCode;
                    // 1 only when identify codes are supported and the stored user-code type is
                    // emIdentifyCode; otherwise 0.
                    HasUserCode = (SupportUserCode && mcu_8bit.OptionInfo.UserCodeType == emUserCodeType.emIdentifyCode) ? 1:0;

                }
                else if (pInfo is MCU_Info_32Bit mcu_32bit)
                {
                    SupportReadICInfo = mcu_32bit.OptionalItems.SupportReadIC_CRC;
                    // Lock is turned off for IC_Type 4; other values leave CanLock as it was.
                    if(mcu_32bit.OptionalItems.IC_Type == 4)
                    {
                        CanLock = false;
                    }
                    _fileType = mcu_32bit.FileType;
                }
            }
        }
        public enum UPDATE_OPTION
        {
            toUI,
            toStruct
        }

        /// <summary>
        /// Mcu_struct ->    UI
        /// UI  => ParamStructObj    copy
        /// </summary>
        public object UpdateWriterParamInfo(UPDATE_OPTION option = UPDATE_OPTION.toUI)
        {
            object pWriterParam = null;
            object pParam = null;
            if (self.mcuInfoNBit.pInfo.InfoType != ManagerType.emMCU_InfoType.emNONE_INFO_TYPE &&
              IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pParam) && pParam != null)
            {
                ManagerType.emParamType paramType= ManagerType.emParamType.emNoneParam;
                IntPtr WI_Data = IntPtr.Zero;
                Tool.GetFieldValue(pParam, "WI_Data", ref WI_Data);
                Tool.GetFieldValue(pParam, "ParameterType", ref paramType);
                if (WI_Data != IntPtr.Zero && IC_Manager_Agent.GetWriterParam(pParam, ref pWriterParam))
                {
                    if (paramType== ManagerType.emParamType.emeWriterProParam ||
                        paramType== ManagerType.emParamType.emeWriterPro2Param ||
                        paramType== ManagerType.emParamType.emGangWriter00Param ||
                        paramType== ManagerType.emParamType.emElinkPro2Param) {
                        
                        //MessageSimpleMode 
                        var settingFlag = new bool[7] {
                            MessageSimpleMode == 1,
                             //IMP ICP:Basic !=  WriteProtection (bool)
                             WriteICProtectionArea == 1,
                             //IMP ICP:Basic !=  LoadLockICsOption (bool)
                             ICLockDetectionMechanism == 1,
                             //IMP ICP:Basic !=  TrimLDO_RCode (bool)
                             LODTrimRCode == 1,
                             //IMP ICP:Basic !=  NoDetectID (bool)
                             CheckID == 0,
                             //IMP ICP:Basic !=  ManualTrim (bool)
                             TrimIC == 0,
                             //IMP ICP:Basic !=  SerialMode (bool)
                             ProgrammingMode == 0
                           };
                        // Field names must stay in the same order as settingFlag; index i of one
                        // pairs with index i of the other.
                        var emneedupdatefileds = new string[7] {
                            "MessageSimpleMode",
                            "WriteProtection",
                            "LoadLockICsOption",
                            "TrimLDO_RCode",
                            "NoDetectID",
                            "ManualTrim",
                            "SerialMode"
                        };
                        for (var i = 0; i < settingFlag.Length; ++i)
                        {
                            switch (option)
                            {
                                case UPDATE_OPTION.toUI:
                                    // The slot is passed by ref, so a successful read replaces the
                                    // value built from the current properties.
                                    Tool.GetFieldValue(pWriterParam, emneedupdatefileds[i], ref settingFlag[i]);
                                    break;
                                case UPDATE_OPTION.toStruct:
                                    Tool.TryUpdateFieldValue(pWriterParam, emneedupdatefileds[i], settingFlag[i]);
                                    break;
                            }
                        }
                        switch (option)
                        {
                            case UPDATE_OPTION.toUI:
                                MessageSimpleMode = settingFlag[0] ? 1 : 0;
                                WriteICProtectionArea = settingFlag[1] ? 1 : 0;
                                ICLockDetectionMechanism = settingFlag[2] ? 1 : 0;
                                LODTrimRCode = settingFlag[3] ? 1 : 0;
                                // Undoes the inversion: a NoDetectID of true gives CheckID 0.
                                CheckID = settingFlag[4] ? 0 : 1;
                                TrimIC = settingFlag[5] ? 0 : 1;
                                ProgrammingMode = settingFlag[6] ? 0 : 1;
                                // The default 2 matches the buzzer default, and BuzzerSelectIndex
                                // is changed only if the field is read.
                                byte buzzerControl = 2;
                                if (Tool.GetFieldValue(pWriterParam, "BuzzerControl", ref buzzerControl))
                                {
                                    BuzzerSelectIndex = buzzerControl;
                                }
                                break;
                            case UPDATE_OPTION.toStruct:
                                // The buzzer is written after the seven flags. The whole writer
                                // struct is then committed back into the MCU parameters, which
                                // toUI never does.
                                Tool.TryUpdateFieldValue(pWriterParam, "BuzzerControl", (byte)BuzzerSelectIndex);
                                // IMP ICP
                                IC_Manager_Agent.UpdateWriterParam(ref pParam, pWriterParam);
                                break;
                        }
                    }
                }
            }
            return pWriterParam;
        }
        /// <summary>
        ///  Buzzer SELECTION DONE 调用 
        /// </summary>
        /// <returns></returns>
        public bool BuzzerSelectChange()
        {
            bool result = false;
            object pParam = null;
            if (self.mcuInfoNBit.pInfo.InfoType != ManagerType.emMCU_InfoType.emNONE_INFO_TYPE)
            {
                if (BuzzerSelectIndex >= 0
                    && BuzzerSelectIndex <= 3)
                {
                    byte Buzzer = (byte)BuzzerSelectIndex;
                    if (IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, ref pParam)&& pParam != null)
                    {
                        ManagerType.emParamType paramType = ManagerType.emParamType.emNoneParam;
                        IntPtr WI_Data = IntPtr.Zero;
                        Tool.GetFieldValue(pParam, "WI_Data", ref WI_Data);
                        Tool.GetFieldValue(pParam, "ParameterType", ref paramType);
                        object pWriterParam = null;
                        if (WI_Data != IntPtr.Zero&&IC_Manager_Agent.GetWriterParam(pParam, ref pWriterParam))
                        {
                            result = Tool.TryUpdateFieldValue(pWriterParam, "BuzzerControl", Buzzer);
                            if (result)
                            {
                                IC_Manager_Agent.UpdateWriterParam(ref pParam, pWriterParam);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The device list is emptied and set to null. The two maps are only emptied, since they
        /// are readonly. The owner reference is dropped last.
        /// </summary>
        public void Clear()
        {
            if (HistoryDeviceSelectionList != null)
            {
                HistoryDeviceSelectionList.Clear();
                HistoryDeviceSelectionList = null;
            }
            if (WriterParamBackupMap != null)
            {
                WriterParamBackupMap.Clear();
            }
            if (WriterParamHistoryMap != null)
            {
                WriterParamHistoryMap.Clear();
            }
            self = null;
        }
    }




}

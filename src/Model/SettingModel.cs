/*
 * Keeps the per-document settings that the UI binds to through change notifications: writer
 * options, capability flags and ROM sizes. init fills the capability and size values from the MCU
 * info it fetches through IC_Manager_Agent, using the owner's mcuInfoNBit. UpdateWriterParamInfo
 * and BuzzerSelectChange move values between these properties and the writer parameter structure,
 * then push the structure back with UpdateWriterParam. HandleHistory loads saved writer-parameter
 * history, and GetWriterParamHistory merges it with fresh backups into a string array. The owner
 * builds this object and calls init before use; Clear drops the owner link.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_8BIT;
using static HOPE5000.Core.MCU_INFO_32BIT;
using HOPE5000.ViewModels;
using Syvadex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HOPE5000.Model
{
    /// <summary>
    /// The owner reference self is the only route to the MCU info, and every method that reads IC
    /// data goes through self.mcuInfoNBit.pInfo.
    /// </summary>
    public class SettingModel : PropertyChangedBase
    {
        #region Enums

        /// <summary>
        /// 同步參數方向
        /// </summary>
        public enum UPDATE_OPTION
        {
            /// <summary>
            /// toUI copies writer struct fields into these properties; toStruct writes these
            /// properties into the struct and pushes it back.
            /// </summary>
            toUI,
            toStruct
        }

        #endregion //Enums

        #region Constructors

        /// <param name="self">自己</param>
        public SettingModel( CheckFileInfoModel self )
        {
            // The owner is kept rather than its info, so later calls read whatever mcuInfoNBit the
            // owner holds at that moment, including one replaced by UpdateSaveAs.
            this.self = self;
            // Starts equal to the default buzzer index 2 held in _BuzzerSelectIndex.
            lasBuzzerSelectIndex = 2;
        }

        #endregion //Constructors

        #region Public Properties

        /// <summary>
        /// 上一次選擇buzzer類型
        /// </summary>
        public int lasBuzzerSelectIndex { get; private set; }

        /// <summary>
        /// 選擇buzzer類型
        /// </summary>
        public int BuzzerSelectIndex
        {
            get
            {
                return _BuzzerSelectIndex;
            }

            // The previous value is recorded on every assignment, before the equality check, so
            // assigning the same value also updates it. Starting from 2, setting 0 gives
            // lasBuzzerSelectIndex 2 and a notification; setting 0 again gives
            // lasBuzzerSelectIndex 0 and no notification.
            set
            {
                //2024.10.08 for SettingsWindowDirtyBitTest
                lasBuzzerSelectIndex = _BuzzerSelectIndex;
                if ( _BuzzerSelectIndex != value )
                {
                    _BuzzerSelectIndex = value;
                    NotifyOfPropertyChange(() => BuzzerSelectIndex);
                }
            }
        }

        /// <summary>
        /// Unlike BuzzerSelectIndex, this and the other plain properties notify on every
        /// assignment, even when the value does not change.
        /// </summary>
        public int LCMSelectIndex
        {
            get
            {
                return _LCMSelectIndex;
            }

            set
            {
                _LCMSelectIndex = value;
                NotifyOfPropertyChange(() => LCMSelectIndex);
            }
        }

        public int PasswordModeIndex
        {
            get
            {
                return _PasswordModeIndex;
            }

            set
            {
                _PasswordModeIndex = value;
                NotifyOfPropertyChange(() => PasswordModeIndex);
            }
        }

        /// <summary>
        /// 是否有User Code這個欄位
        /// </summary>
        public bool SupportUserCode
        {
            get
            {
                return _SupportUserCode;
            }

            set
            {
                _SupportUserCode = value;
                NotifyOfPropertyChange(() => SupportUserCode);
            }
        }

        /// <summary>
        /// 是否可以顯示Read IC Info按鈕
        /// </summary>
        public bool SupportReadICInfo
        {
            get
            {
                return _SupportReadICInfo;
            }

            set
            {
                _SupportReadICInfo = value;
                NotifyOfPropertyChange(() => SupportReadICInfo);
            }
        }

        /// <summary>
        /// 是否有User Code
        /// </summary>
        public int HasUserCode
        {
            get
            {
                return _HasUserCode;
            }

            // Used as a 0/1 flag: init sets it to 1 only when user code is supported and the
            // option's user code type is the identify code, and to 0 otherwise.
            set
            {
                _HasUserCode = value;
                NotifyOfPropertyChange(() => HasUserCode);
            }
        }

        /// <summary>
        /// 顯示Update FW Button給UV4使用
        /// </summary>
        public bool ShowUpdateFW
        {
            get
            {
                return _ShowUpdateFW;
            }

            set
            {
                _ShowUpdateFW = value;
                NotifyOfPropertyChange(() => ShowUpdateFW);
            }
        }

        /// <summary>
        /// 是否有Detect VDD類型
        /// </summary>
        public bool SupportDetectVDD
        {
            get
            {
                return _SupportDetectVDD;
            }

            set
            {
                _SupportDetectVDD = value;
                NotifyOfPropertyChange(() => SupportDetectVDD);
            }
        }

        /// <summary>
        /// 2020.10.21 自動設定燒錄器
        /// </summary>
        public bool SupportAutoSetting
        {
            get
            {
                return _SupportAutoSetting;
            }

            set
            {
                _SupportAutoSetting = value;
                NotifyOfPropertyChange(() => SupportAutoSetting);
            }
        }
        /// <summary>
        /// 選擇Detect VDD類型
        /// </summary>
        public int DetectVDDIndex
        {
            get
            {
                return _DetectVDDIndex;
            }

            set
            {
                _DetectVDDIndex = value;
                NotifyOfPropertyChange(() => DetectVDDIndex);
            }
        }

        /// <summary>
        /// 2020.10.22 自動模式下
        /// 選讀Serial Mode
        /// 0：ICP，1：Parallel，2：Mask，3：SNOR
        /// </summary>
        public int ProgrammingMode
        {
            get
            {
                return _ProgrammingMode;
            }

            // UpdateWriterParamInfo maps this to the SerialMode field: 0 means SerialMode true and
            // any other value means false. Reading back from the struct only ever yields 0 or 1.
            set
            {
                _ProgrammingMode = value;
                NotifyOfPropertyChange(() => ProgrammingMode);
            }
        }

        /// <summary>
        /// 選擇Write IC時的保護區域類型
        /// 由FWR_8bit_param裡的WriteICProtectionArea來決定,為U8類型
        /// </summary>
        public int WriteICProtectionArea
        {
            get
            {
                return _WriteICProtectionArea;
            }

            // UpdateWriterParamInfo maps this to the WriteProtection field: 1 means true and any
            // other value means false.
            set
            {
                _WriteICProtectionArea = value;
                NotifyOfPropertyChange(() => WriteICProtectionArea);
            }
        }

        /// <summary>
        /// 選擇ElinkPro與ElinkPro2的訊息顯示類別
        /// 由FWR_8bit_param裡的DisplayOption來決定,為U8類型
        /// 0 : 0xFF (Detailed, Old version)
        /// 1 : Simple Mode
        /// 2 : Detailed
        /// </summary>
        public int DisplayOption
        {
            get
            {
                return _DisplayOption;
            }

            set
            {
                _DisplayOption = value;
                NotifyOfPropertyChange( () => DisplayOption );
            }
        }

        /// <summary>
        /// 選擇要寫入的資訊類型
        /// 0：none
        /// 1：id
        /// 2：user code
        /// </summary>
        public int WriteIdentify
        {
            get
            {
                return _WriteIdentify;
            }

            set
            {
                _WriteIdentify = value;
                NotifyOfPropertyChange( () => WriteIdentify );
            }
        }

        /// <summary>
        /// 選擇IC LOCK Detection Mechanism
        /// 0 : Real Chip Info
        /// 1 : 0xFF
        /// </summary>
        public int ICLockDetectionMechanism
        {
            get
            {
                return _ICLockDetectionMechanism;
            }

            // In UpdateWriterParamInfo a value of 1 corresponds to the LoadLockICsOption field
            // being true, and any other value to false.
            set
            {
                _ICLockDetectionMechanism = value;
                NotifyOfPropertyChange( () => ICLockDetectionMechanism );
            }
        }

        /// <summary>
        /// 選擇 Trim LDO R CODE
        /// </summary>
        public int LODTrimRCode
        {
            get
            {
                return _LODTrimRCode;
            }

            // In UpdateWriterParamInfo a value of 1 corresponds to the TrimLDO_RCode field being
            // true, and any other value to false.
            set
            {
                _LODTrimRCode = value;
                NotifyOfPropertyChange( () => LODTrimRCode );
            }
        }

        /// <summary>
        /// 選擇 Check Chip ID
        /// 0 : Enable : BufferOption[0] = 0x0000;
        /// 1 : Disable : BufferOption[0] = 0x1000;
        /// </summary>
        public int CheckID
        {
            get
            {
                return _CheckID;
            }

            // In UpdateWriterParamInfo the mapping is inverted: CheckID 0 corresponds to the
            // NoDetectID field being true, and any other value to false. It is synced for both the
            // 8-bit and the 32-bit writer groups.
            set
            {
                _CheckID = value;
                NotifyOfPropertyChange( () => CheckID );
            }
        }

        /// <summary>
        /// 選擇 Trim IC
        /// 0 : I_Trim : BufferOption[0] |= 0x3000;
        /// 1 : No_Trim : BufferOption[0] &= ~0x3000;
        /// </summary>
        public int TrimIC
        {
            get
            {
                return _TrimIC;
            }

            // Inverted like CheckID: TrimIC 0 corresponds to ManualTrim true, and any other value
            // to false.
            set
            {
                _TrimIC = value;
                NotifyOfPropertyChange( () => TrimIC );
            }
        }

        /// <summary>
        /// 選擇 Messgae Mode
        /// 0 : I_Mode : BufferOption[0] |= 0x00F0;
        /// 1 : Display Mode : BufferOption[0] &= ~0x00F0;
        /// </summary>
        public int MessageSimpleMode
        {
            get
            {
                return _MessageSimpleMode;
            }

            // A value of 1 corresponds to the MessageSimpleMode field being true; this is the one
            // flag synced for every writer group.
            set
            {
                _MessageSimpleMode = value;
                NotifyOfPropertyChange( () => MessageSimpleMode );
            }
        }

        #endregion //Public Properties

        #region public methods

        /// <summary>
        /// Reads a saved history array. Entry 0 is skipped, entry 1 is a device selection added to
        /// HistoryDeviceSelectionList, and each later entry is parsed into a
        /// HistoryDocWriterSettingModel keyed by its ParamType. A null array does nothing, an entry
        /// whose ParamType is empty is dropped, and a later entry with the same ParamType replaces
        /// an earlier one. Neither collection is emptied here, so repeated calls accumulate.
        /// </summary>
        public void HandleHistory( string[] history )
        {
            if ( history != null )
            {
                //Get Device Selection List
                for ( int i = 1; i < history.Length; i++ )
                {
                    if ( i == 1 )
                    {
                        HistoryDeviceSelectionList.Add( history[i] );
                    }
                    else if ( i > 1 )
                    {
                        HistoryDocWriterSettingModel historyItem = new HistoryDocWriterSettingModel( history[i] );

                        if ( !string.IsNullOrEmpty( historyItem.ParamType ) )
                        {
                            if ( WriterParamHistoryMap.ContainsKey( historyItem.ParamType ) )
                            {
                                WriterParamHistoryMap[historyItem.ParamType] = historyItem;
                            }
                            else
                            {
                                WriterParamHistoryMap.Add( historyItem.ParamType, historyItem );
                            }

                            //更新DeviceSelection
                            HistoryDocWriterSettingModel.AddDeviceEnumType( HistoryDeviceSelectionList, historyItem.ParamType );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the history array in the layout HandleHistory reads: two leading slots, then one
        /// string per parameter type. It first backs up the current writer parameters from the MCU
        /// info, then merges the backups with the loaded history, with backups winning on the same
        /// key.
        /// </summary>
        public string[] GetWriterParamHistory()
        {
            // Both leading slots are returned as empty strings, because nothing in this method
            // fills them.
            List<string> result = new List<string>() { "", "" };//offest 0 : canUseCounter, offest 1 : HistoryDeviceSelectionList;
            Dictionary<string, HistoryDocWriterSettingModel> copyWriterParamHistoryMap = new Dictionary<string, HistoryDocWriterSettingModel>();

            //將MCU_INFO.WI_Data轉成HistoryItem存入WriterParamBackupMap
            object tmp = null;
            // If the info lookup fails or the parameter type is none, no new backup is taken, and
            // only earlier backups and loaded history are returned.
            if ( IC_Manager_Agent.GetMcuInfo( self.mcuInfoNBit.pInfo, out tmp ) && tmp != null )
            {
                emParamType paramType = emParamType.emNoneParam;
                Tool.GetFieldValue<object, emParamType>( tmp, "ParameterType", ref paramType );

                object paramStructObj = null;
                if ( paramType != emParamType.emNoneParam && IC_Manager_Agent.GetWriterParam( tmp, out paramStructObj ) && paramStructObj != null )
                {
                    bool open3vProgrammingFlag = false;
                    // The 3 V flag is true only for 8-bit info where the optional items support 3
                    // V ICP programming and the option info has it turned on; for 32-bit info it
                    // stays false.
                    if ( tmp is MCU_Info_8Bit )
                    {
                        MCU_Info_8Bit t8least = (MCU_Info_8Bit)tmp;

                        open3vProgrammingFlag = t8least.OptionalItems.Support3V_ProgramForICP && t8least.OptionInfo.Open3vProgrammingFlag;
                    }

                    WriterParamBackupModel backupModel = new WriterParamBackupModel( paramType, paramStructObj, open3vProgrammingFlag );
                    // One backup is kept per parameter type, and a newer read replaces the older
                    // one.
                    if (WriterParamBackupMap.ContainsKey( paramType ))
                    {
                        WriterParamBackupMap[paramType] = backupModel;
                    }
                    else
                    {
                        WriterParamBackupMap.Add( paramType, backupModel );
                    }
                }
            }

            //複製WriterParamBackupMap的參數複製到copyWriterParamHistoryMap
            if ( WriterParamBackupMap.Count > 0 )
            {
                foreach ( var backupPair in WriterParamBackupMap )
                {
                    // Entries with no struct or with the none type are skipped, so they never
                    // reach the output.
                    if ( backupPair.Value != null && backupPair.Value.ParamStructObj != null && backupPair.Value.ParamType != emParamType.emNoneParam )
                    {
                        HistoryDocWriterSettingModel home = new HistoryDocWriterSettingModel( "" );
                        // The key is the enum value's name, so it lines up with the ParamType
                        // strings used as keys in WriterParamHistoryMap.
                        home.ParamType = backupPair.Value.ParamType.ToString();
                        home.Open3vProgrammingFlag = backupPair.Value.Open3vProgrammingFlag;

                        Tool.TryCopyFiledsValue( backupPair.Value.ParamStructObj, home );


                        if ( copyWriterParamHistoryMap.ContainsKey( home.ParamType ) )
                        {
                            copyWriterParamHistoryMap[home.ParamType] = home;
                        }
                        else
                        {
                            copyWriterParamHistoryMap.Add( home.ParamType, home );
                        }
                    }
                }
            }

            //複製WriterParamHistoryMap的參數複製到copyWriterParamHistoryMap
            //Key沒有的才新增
            if ( WriterParamHistoryMap.Count > 0 )
            {
                foreach ( var item in WriterParamHistoryMap )
                {
                    // Loaded history only fills types that have no current backup. For example,
                    // history for types A and B plus a backup of B yields A from history and B
                    // from the backup.
                    if ( !copyWriterParamHistoryMap.ContainsKey( item.Key ) )
                    {
                        copyWriterParamHistoryMap.Add( item.Key, item.Value );
                    }
                }
            }

            //字串化
            if ( copyWriterParamHistoryMap.Count > 0 )
            {
                foreach ( var item in copyWriterParamHistoryMap )
                {
                    // Each merged entry becomes one string appended after the two leading slots.
                    result.Add( item.Value.ToString() );
                }
            }

            return result.ToArray();
        }

        #endregion //public methods

        #region Private Attributes

        private CheckFileInfoModel self;

        /// <summary>
        /// The default of 2 matches lasBuzzerSelectIndex set in the constructor.
        /// </summary>
        private int _BuzzerSelectIndex = 2;
        private int _LCMSelectIndex;
        private int _PasswordModeIndex;
        private bool _SupportUserCode;
        private bool _SupportReadICInfo;
        private int _HasUserCode;
        private bool _ShowUpdateFW;
        private bool _SupportDetectVDD;
        private bool _SupportAutoSetting; //2020.10.21 自動設定燒錄器
        private int _DetectVDDIndex = 1;
        private int _ProgrammingMode;
        private int _WriteICProtectionArea;
        private int _DisplayOption;
        private int _WriteIdentify;
        /// <summary>
        /// With these field defaults, a toStruct sync that runs before any toUI writes
        /// MessageSimpleMode true, WriteProtection false, LoadLockICsOption true, TrimLDO_RCode
        /// false, NoDetectID false, ManualTrim false and SerialMode true.
        /// </summary>
        private int _ICLockDetectionMechanism = 1;
        private int _LODTrimRCode;
        private int _CheckID = 1;
        private int _TrimIC = 1;
        private int _MessageSimpleMode = 1;
        private bool _ForceLockAfterProgram;
        private bool _IsVoiceIC;
        private bool _IsHT32;
        private bool _HideHT8Menu;
        private bool _HasWriterConnect;
        private bool _HasDownload;
        private bool _HasSimplyLCM;
        private bool _HasResetWriterFlash;
        private bool _IsBootloaderSate;
        private bool _HasSetWriter;
        private bool _CanManageDoc;

        /// <summary>
        /// 記錄上次燒錄器參數
        /// </summary>
        public readonly Dictionary< emParamType, WriterParamBackupModel > WriterParamBackupMap = new Dictionary< emParamType, WriterParamBackupModel >();
        /// <summary>
        /// 歷史記錄-建檔歷程
        /// </summary>
        public List< string > HistoryDeviceSelectionList = new List< string >();
        /// <summary>
        /// 歷史記錄-寫入器參數
        /// </summary>
        public readonly Dictionary< string, HistoryDocWriterSettingModel > WriterParamHistoryMap = new Dictionary< string, HistoryDocWriterSettingModel >();

        #endregion //Private Attributes

        #region 註冊設定

        public bool IsEnableBootMemoryAPMode;
        public bool canUseCounter;

        #endregion //註冊設定

        /// <summary>
        /// IC是否可清除
        /// </summary>
        private bool _CanErase = true;
        /// <summary>
        /// IC是否為OTPType
        /// </summary>
        private bool _OtpType = true;
        /// <summary>
        /// IC是否可鎖住
        /// </summary>
        private bool _CanLock = true;
        /// <summary>
        /// uV2是否可設定IC CLock
        /// </summary>
        public bool IsGenerateByIDE3000 { get; private set; }
        /// <summary>
        /// UV2是否為使用類比Data，É to E功能
        /// </summary>
        public bool EmulatedData { get; private set; }
        /// <summary>
        /// UV2是否HIDE Data ROM數值
        /// </summary>
        public bool HideROM_Data { get; private set; }
        /// <summary>
        /// UV2Partial Lock功能
        /// </summary>
        public string PartialLock { get; private set; }
        /// <summary>
        /// Program ROM Size
        /// </summary>
        public uint ProgramROMSize { get; private set; }
        /// <summary>
        /// Program ROM Width
        /// </summary>
        public byte ProgramROM_Width { get; private set; }
        /// <summary>
        /// Data ROM Size
        /// </summary>
        public uint DataROMSize { get; private set; }

        /// <summary>
        /// Set only by the 32-bit branch of init, where it equals DataROMSize; 8-bit info leaves it
        /// at its earlier value.
        /// </summary>
        public uint DataSizeByBytes;
        /// <summary>
        /// Bootloader Size
        /// </summary>
        public uint BootloaderSizeByBytes { get; private set; }
        /// <summary>
        /// 是否有語音IC
        /// </summary>
        private bool _HasBuzzer = true;
        /// <summary>
        /// 是否可以顯示Save Smart Setting
        /// </summary>
        private bool _CanSaveSmartSetting = true;
        /// <summary>
        /// IC Name
        /// </summary>
        public string mcuName { get; private set; }
        /// <summary>
        /// 燒錄類型
        /// </summary>
        public emFileType FileType { get; private set; }

        /// <summary>
        /// MUSIC size
        /// </summary>
        public uint MusicROMSize { get; private set; }

        /// <summary>
        /// 支持Music功能
        /// </summary>
        public bool SupportMusic { get; private set; }

        private string _OptionType = "";

        #region Public Methods

        /// <summary>
        /// 文件初始化，解析後使用
        /// </summary>
        public void init()
        {
            // FileType is reset first, so a failed lookup leaves it as the none type. Every other
            // property keeps its earlier value, and each branch below sets only its own subset, so
            // flags such as IsHT32 or CanLock stay as previous calls left them.
            FileType = emFileType.emNoneFileType;
            object tmp = null;
            if ( IC_Manager_Agent.GetMcuInfo( self.mcuInfoNBit.pInfo, out tmp ) )
            {
                // mcuName is copied only when the lookup succeeds.
                mcuName = self.mcuInfoNBit.mcuName;

                if ( tmp is MCU_Info_8Bit )
                {
                    MCU_Info_8Bit t8least = (MCU_Info_8Bit)tmp;

                    IsGenerateByIDE3000 = t8least.OptionalItems.GenerateByIDE3000;
                    EmulatedData = t8least.OptionalItems.EmulatedData;
                    HideROM_Data = t8least.OptionalItems.HideROM_Data;
                    PartialLock = t8least.OptionalItems.PartialLock;
                    // Erase is disabled for OTP files and for PND files whose ProgrammingIndex is
                    // 21; OtpType is true only in the OTP case.
                    bool isOTPMTP = t8least.FileType == emFileType.emOTP_FileType || ( t8least.FileType == emFileType.emPND_FileType && t8least.OptionalItems.ProgrammingIndex == 21 );
                    //是OTP或MTP類型則不能做clear
                    CanErase = !isOTPMTP;
                    OtpType = t8least.FileType == emFileType.emOTP_FileType;
                    FileType = t8least.FileType;
                    IsVoiceIC = t8least.FileType == emFileType.emPND_FileType;
                    ForceLockAfterProgram = t8least.OptionalItems.ForceLockAfterProgram;

                    // Program and data sizes are zero when the data info reports no program or no
                    // data area.
                    ProgramROMSize = (uint)( t8least.DataInfo.HasProgram ? t8least.DataInfo.ProgramSizebyBytes : 0 );
                    ProgramROM_Width = t8least.OptionalItems.ProgramROM_Width;
                    DataROMSize = (uint)( t8least.DataInfo.HasData ? t8least.DataInfo.DataSizeByBytes : 0 );
                    BootloaderSizeByBytes = t8least.OptionalItems.BootloaderSizeByBytes;

                    SupportReadICInfo = t8least.OptionalItems.SupportReadIcChecksum;
                    SupportUserCode = t8least.OptionalItems.SupportIdentifyCode;
                    // SupportUserCode is assigned just above, so this test uses the freshly read
                    // value.
                    HasUserCode = ( SupportUserCode && t8least.OptionInfo.UserCodeType == emUserCodeType.emIdentifyCode ) ? 1 : 0;
                }
                else if ( tmp is MCU_Info_32Bit )
                {
                    MCU_Info_32Bit t32 = (MCU_Info_32Bit)tmp;

                    IsHT32 = true;

                    SupportReadICInfo = t32.OptionalItems.SupportReadIC_CRC;
                    // IC_Type 4 turns locking off; other types leave CanLock as it was, which is
                    // true by default.
                    if ( t32.OptionalItems.IC_Type == 4 )
                    {
                        CanLock = false;
                    }

                    FileType = t32.FileType;
                    ProgramROMSize = (uint)( t32.DataInfo.HasProgram ? t32.DataInfo.ProgramSizeByBytes : 0 );
                    // The 32-bit data size is taken without a HasData check, and both DataROMSize
                    // and DataSizeByBytes receive it.
                    DataROMSize = t32.DataInfo.DataSizeByBytes;
                    DataSizeByBytes = t32.DataInfo.DataSizeByBytes;
                    MusicROMSize = t32.DataInfo.MusicSizeByBytes;
                    SupportMusic = t32.OptionalItems.HasMusicFunction;
                }
            }
        }

        /// <summary>
        /// 更新燒錄器的參數
        /// </summary>
        /// <param name="option">
        /// 參數更新方向
        /// toUI : 從燒錄器參數更新到CS
        /// toStruct : 從CS動態更新燒錄器參數
        /// </param>
        public object UpdateWriterParamInfo( UPDATE_OPTION option = UPDATE_OPTION.toUI)
        {
            // This stays null, and null is returned, when the info type is zero, the lookup fails
            // or WI_Data is zero. GetWriterParam is not called in that last case.
            object paramStructObj = null;

            object tmp = null;
            if ( (int)self.mcuInfoNBit.pInfo.InfoType != 0 && IC_Manager_Agent.GetMcuInfo(self.mcuInfoNBit.pInfo, out tmp) && tmp!=null)
            {
                emParamType paramType = emParamType.emNoneParam;
                IntPtr WI_Data = IntPtr.Zero;
                // Fields that cannot be read leave WI_Data at zero and the type at none, which
                // skips all syncing below.
                Tool.GetFieldValue<object, IntPtr>( tmp, "WI_Data", ref WI_Data );
                Tool.GetFieldValue<object, emParamType>( tmp, "ParameterType", ref paramType );

                if ( WI_Data != IntPtr.Zero && IC_Manager_Agent.GetWriterParam( tmp, out paramStructObj ) )
                {
                    //所有燒錄器參數
                    if ( paramType == emParamType.emeWriterProParam || paramType == emParamType.emeWriterPro2Param || paramType == emParamType.emGangWriter00Param || paramType == emParamType.emElinkPro2Param )
                    {
                        // Each entry pairs with the field name at the same index in fileNames and
                        // is seeded from the current property. toStruct writes these values, and
                        // toUI reads over them. For example, CheckID 1 writes NoDetectID false,
                        // while reading NoDetectID true sets CheckID to 0.
                        bool[] values = new bool[] {
                            MessageSimpleMode == 1,
                            WriteICProtectionArea == 1,
                            ICLockDetectionMechanism == 1,
                            LODTrimRCode == 1,
                            CheckID == 0,
                            TrimIC == 0,
                            ProgrammingMode == 0
                        };
                        // The two arrays must keep the same length and order, because the
                        // conversions after the loop read values by index 0 to 6.
                        string[] fileNames = new string[]{
                            "MessageSimpleMode",
                            "WriteProtection",
                            "LoadLockICsOption",
                            "TrimLDO_RCode",
                            "NoDetectID",
                            "ManualTrim",
                            "SerialMode"
                        };
                        for ( int i = 0; i < values.Length; i++ )
                        {
                            switch ( option )
                            {
                                case UPDATE_OPTION.toUI:
                                    Tool.GetFieldValue<object, bool>( paramStructObj, fileNames[i], ref values[i] );
                                    break;
                                case UPDATE_OPTION.toStruct:
                                    Tool.TryUpdateFieldValue<object, bool>( paramStructObj, fileNames[i], values[i] );
                                    break;
                                default:
                                    break;
                            }
                        }
                        //如果要把資料寫入參數結構的話
                        switch ( option )
                        {
                            case UPDATE_OPTION.toUI:
                                MessageSimpleMode = values[0] ? 1 : 0;
                                WriteICProtectionArea = values[1] ? 1 : 0;
                                ICLockDetectionMechanism = values[2] ? 1 : 0;
                                LODTrimRCode = values[3] ? 1 : 0;
                                CheckID = values[4] ? 0 : 1;
                                TrimIC = values[5] ? 0 : 1;
                                ProgrammingMode = values[6] ? 0 : 1;
                                // If BuzzerControl cannot be read, BuzzerSelectIndex keeps its
                                // current value; the local 2 is only the starting value for the
                                // read.
                                byte buzzerControl = 2;
                                if ( Tool.GetFieldValue<object, byte>( paramStructObj, "BuzzerControl", ref buzzerControl ))
                                {
                                    BuzzerSelectIndex = buzzerControl;
                                }
                                break;
                            case UPDATE_OPTION.toStruct:
                                // The buzzer index is narrowed to a byte. UpdateWriterParam then
                                // pushes the edited struct back into the MCU info, so both the
                                // flags and the buzzer take effect.
                                Tool.TryUpdateFieldValue<object, byte>( paramStructObj, "BuzzerControl", (byte)BuzzerSelectIndex );
                                IC_Manager_Agent.UpdateWriterParam( ref tmp, paramStructObj );
                                break;
                            default:
                                break;
                        }
                    }
                    
                    // This group syncs only MessageSimpleMode and NoDetectID and has no buzzer
                    // field. Its type list does not overlap the first group's, so at most one
                    // block runs.
                    if ( paramType == emParamType.emeWriterPro2_32Param || paramType == emParamType.emGangWriter00_32Param )
                    {
                        bool[] values = new bool[] {
                            MessageSimpleMode == 1,
                            CheckID == 0, };
                        string[] fileNames = new string[]{
                            "MessageSimpleMode",
                            "NoDetectID" };
                        for ( int i = 0; i < values.Length; i++ )
                        {
                            switch ( option )
                            {
                                case UPDATE_OPTION.toUI:
                                    Tool.GetFieldValue<object, bool>( paramStructObj, fileNames[i], ref values[i] );
                                    break;
                                case UPDATE_OPTION.toStruct:
                                    Tool.TryUpdateFieldValue<object, bool>( paramStructObj, fileNames[i], values[i] );
                                    break;
                                default:
                                    break;
                            }
                        }
                        switch ( option )
                        {
                            case UPDATE_OPTION.toUI:
                                MessageSimpleMode = values[0] ? 1 : 0;
                                CheckID = values[1] ? 0 : 1;
                                break;
                            case UPDATE_OPTION.toStruct:
                                IC_Manager_Agent.UpdateWriterParam( ref tmp, paramStructObj );
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            // The struct is returned for both directions, so callers get the struct that was read
            // or written.
            return paramStructObj;
        }

        /// <summary>
        /// 蜂鳴器三種模式
        /// </summary>
        /// <returns></returns>
        public bool BuzzerSelectChange()
        {
            bool ret = false;

            object tmp = null;

            // A zero info type, or an index outside 0 to 3, returns false without touching the
            // struct.
            if ( (int)self.mcuInfoNBit.pInfo.InfoType != 0 && BuzzerSelectIndex >= 0 && BuzzerSelectIndex <= 3 )
            {
                byte newBuzzerSelect = (byte)BuzzerSelectIndex;
                if ( IC_Manager_Agent.GetMcuInfo( self.mcuInfoNBit.pInfo, out tmp ) && tmp != null )
                {
                    emParamType paramType = emParamType.emNoneParam;
                    IntPtr WI_Data = IntPtr.Zero;
                    Tool.GetFieldValue<object, IntPtr>( tmp, "WI_Data", ref WI_Data );
                    Tool.GetFieldValue<object, emParamType>( tmp, "ParameterType", ref paramType );

                    object paramStructObj = null;
                    if ( WI_Data != IntPtr.Zero && IC_Manager_Agent.GetWriterParam( tmp, out paramStructObj ) )
                    {
                        // ret is true only when the BuzzerControl field was updated, and only then
                        // is the struct pushed back, so a failed update leaves the MCU info as it
                        // was.
                        ret = Tool.TryUpdateFieldValue( paramStructObj, "BuzzerControl", newBuzzerSelect );
                        if ( ret )
                        {
                            IC_Manager_Agent.UpdateWriterParam( ref tmp, paramStructObj );
                        }
                    }
                }

            }

            return ret;
        }

        #endregion //public methods

        /// <summary>
        /// 燒錄器是否有連接
        /// </summary>
        public bool HasWriterConnect
        {
            get
            {
                return _HasWriterConnect;
            }

            set
            {
                // Setting this to false also resets the download flag through its backing field,
                // so HasDownload reads false after a disconnect.
                _HasWriterConnect = value;
                NotifyOfPropertyChange( () => HasWriterConnect );
                //2021.03.27 沒有連接則清除下載旗標
                if ( !_HasWriterConnect )
                {
                    _HasDownload = false;
                }
            }
        }

        /// <summary>
        /// 是否已下載過一次
        /// </summary>
        public bool HasDownload
        {
            get
            {
                return _HasDownload;
            }

            set
            {
                _HasDownload = value;
                NotifyOfPropertyChange( () => HasDownload );
            }
        }

        /// <summary>
        /// 有蜂鳴器的IC
        /// </summary>
        public bool HasBuzzer
        {
            get
            {
                return _HasBuzzer;
            }

            set
            {
                _HasBuzzer = value;
                NotifyOfPropertyChange( () => HasBuzzer );
            }
        }

        /// <summary>
        /// 燒錄器是否支援簡單液晶顯示功能
        /// </summary>
        public bool HasSimplyLCM
        {
            get
            {
                return _HasSimplyLCM;
            }

            set
            {
                _HasSimplyLCM = value;
                NotifyOfPropertyChange( () => HasSimplyLCM );
            }
        }

        /// <summary>
        /// 是否有復歸指令
        /// </summary>
        public bool HasResetWriterFlash
        {
            get
            {
                return _HasResetWriterFlash;
            }

            set
            {
                _HasResetWriterFlash = value;
                NotifyOfPropertyChange( () => HasResetWriterFlash );
            }
        }

        /// <summary>
        /// 燒錄器忙碌旗標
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
                NotifyOfPropertyChange( () => IsBootloaderSate );
            }
        }

        /// <summary>
        /// (功能) - 燒錄器設定
        /// </summary>
        public bool HasSetWriter
        {
            get
            {
                return _HasSetWriter;
            }

            set
            {
                _HasSetWriter = value;
                NotifyOfPropertyChange( () => HasSetWriter );
            }
        }

        public bool CanSaveSmartSetting
        {
            get
            {
                return _CanSaveSmartSetting;
            }

            set
            {
                _CanSaveSmartSetting = value;
                NotifyOfPropertyChange( () => CanSaveSmartSetting );
            }
        }

        /// <summary>
        /// 文件管理
        /// </summary>
        public bool CanManageDoc
        {
            get
            {
                return _CanManageDoc;
            }

            set
            {
                _CanManageDoc = value;
                NotifyOfPropertyChange( () => CanManageDoc );
            }
        }

        public bool CanErase
        {
            get
            {
                return _CanErase;
            }

            set
            {
                _CanErase = value;
                NotifyOfPropertyChange( () => CanErase );
            }
        }

        //2021.01.28
        //IC是否為OTPType
        public bool OtpType
        {
            get
            {
                return _OtpType;
            }

            set
            {
                _OtpType = value;
                NotifyOfPropertyChange( () => OtpType );
            }
        }

        public bool CanLock
        {
            get
            {
                return _CanLock;
            }

            set
            {
                _CanLock = value;
                NotifyOfPropertyChange( () => CanLock );
            }
        }

        public bool ForceLockAfterProgram
        {
            get
            {
                return _ForceLockAfterProgram;
            }

            set
            {
                _ForceLockAfterProgram = value;
                NotifyOfPropertyChange( () => ForceLockAfterProgram );
            }
        }

        /// <summary>
        /// init sets this to true for 8-bit info whose file type is PND.
        /// </summary>
        public bool IsVoiceIC
        {
            get
            {
                return _IsVoiceIC;
            }

            set
            {
                _IsVoiceIC = value;
                NotifyOfPropertyChange( () => IsVoiceIC );
            }
        }

        /// <summary>
        /// init sets this to true for 32-bit info, and no method here sets it back to false.
        /// </summary>
        public bool IsHT32
        {
            get
            {
                return _IsHT32;
            }

            set
            {
                _IsHT32 = value;
                NotifyOfPropertyChange( () => IsHT32 );
            }
        }

        public bool HideHT8Menu
        {
            get
            {
                // The value is derived from IsVoiceIC and IsHT32, so it reads true for PND-file
                // 8-bit info or for 32-bit info seen by init.
                return IsVoiceIC || IsHT32;
            }

            set
            {
                _HideHT8Menu = value;
                NotifyOfPropertyChange( () => HideHT8Menu );
            }
        }

        public String OptionType
        {
            get
            {
                return _OptionType;
            }

            set
            {
                _OptionType = value;
                NotifyOfPropertyChange( () => OptionType );
            }
        }

        /// <summary>
        /// Empties the history and backup collections and drops the owner reference.
        /// HistoryDeviceSelectionList becomes null, so neither HandleHistory nor any method that
        /// reads self may run after this.
        /// </summary>
        public void Clear()
        {
            if ( HistoryDeviceSelectionList != null )
            {
                HistoryDeviceSelectionList.Clear();
                HistoryDeviceSelectionList = null;
            }
            if ( WriterParamBackupMap != null )
            {
                WriterParamBackupMap.Clear();
            }
            if ( WriterParamHistoryMap != null )
            {
                WriterParamHistoryMap.Clear();
            }
            // self is dropped last; it is the only link from this object to its owner's MCU info.
            self = null;
        }
    }
}

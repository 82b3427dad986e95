/*
 * A dialog reads the lock checksum, verify code and identification code of an 8-bit MCU through
 * the selected writer and shows them as text. init must run first: it stores the sub-setting view
 * model and MCU info and subscribes to device changes. ReadLockInfo checks the writer firmware
 * with CheckFW, then on a background task downloads the file once if needed, runs the read action
 * and passes the return code to HandleReadLock, which fills the bound properties. WindowClosing
 * refuses to close while that task is busy, and otherwise unsubscribes and drops both references.
 */
namespace HOPE5000.ViewModels.HT8
{
    using Caliburn.Micro;
    using HOPE5000.Core;
    using HOPE5000.Langs;
    using HOPE5000.Model;
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using UICoreFramework.Util;

    public class ReadLockICInfoViewModel : Screen
    {
        public ReadLockICInfoViewModel()
        {
            this.Title = Lang.IdentificationCode;
        }

        // Public Methods
        public void init(HT8SubBaseSettingViewModel sub, MCU_INFO_NBIT mcuinfo, bool isDownload)
        {
            this.subBaseSetting = sub;
            this.mcuInfoNBit = mcuinfo;
            this.hasDownload = isDownload;
            this.IsVoice = sub.Settings.IsVoiceIC;
            if (this.subBaseSetting != null)
            {
                // This subscription is removed again in WindowClosing.
                this.subBaseSetting.PropertyChanged += this.OnCurrentDeviceChanged;
            }
        }

        public void LoadView(object obj)
        {
            // Voice ICs get a fixed 350-wide window; other ICs keep the window's own width.
            if (this.IsVoice && obj is Window)
            {
                Window o = obj as Window;
                o.Width = 350;
            }
        }

        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // A writer change disables the read button and sets hasWriterChange, so a read still
            // running will not re-enable the button when it finishes.
            if (e.PropertyName == "CurrentDeviceName")
            {
                this.IsEnable = false;
                this.hasWriterChange = true;
            }
        }

        private void HandleReadLock(int ret)
        {
            string title = Lang.FWVersion;
            string message2 = Lang.ReadLockInfoTip;
            string message = Lang.ReadLockInfoTip2;
            // The shared writer busy flag is cleared for every return code before anything else is
            // handled.
            Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
            if (ret == -1)
            {
                this.ErrorMessage = "WriterManager.dll failed!";
            }
            else if (ret > 0)
            {
                // Only the low byte is compared, so for example ret 0x1238 gives code 0x38 and the
                // package-mismatch message; other positive codes use the writer's own error text.
                int code = ret & 0xff;
                if (code == 0x38)
                {
                    this.ErrorMessage = Singleton<Writer_Manager_Agent>.Instance.GetMessage("The selected IC package is not matched to the e-Socket", "");
                }
                else
                {
                    this.ErrorMessage = Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(ret, "");
                }
            }
            else if (ret == 0)
            {
                object obj2 = null;
                if (IC_Manager_Agent.GetMcuInfo(this.mcuInfoNBit.pInfo, ref obj2))
                {
                    MCU_INFO_8BIT.MCU_Info_8Bit bit = (MCU_INFO_8BIT.MCU_Info_8Bit)obj2;
                    // When both checksum and verify code are 0xFFFF, every field shows N/A and no
                    // range message is set.
                    if ((bit.OptionalItems.ReadIC_CheckSum == 0xffff) && (bit.OptionalItems.ReadIC_VerifyCode == 0xffff))
                    {
                        this.CheckSum = "N/A";
                        this.CheckCode = "N/A";
                        this.IdentifyCode = "N/A";
                    }
                    else
                    {
                        // The value is printed as four hex digits plus "H", so 0x1A2B becomes
                        // "1A2BH".
                        this.CheckSum = bit.OptionalItems.ReadIC_CheckSum.ToString("X4") + "H";
                        this.CheckCode = bit.OptionalItems.SupportReadVerifyCode ? bit.OptionalItems.ReadIC_VerifyCode.ToString("X4") + "H" : "N/A";
                        bool flag = bit.OptionalItems.UserCodeType == MCU_INFO_8BIT.emUserCodeType.emFW_Version;
                        if (flag)
                        {
                            this.Title = title;
                            string str2 = "";
                            int num2 = 0;
                            byte[] userCode = bit.OptionalItems.UserCode;
                            int index = 0;
                            // Each byte is printed with "X1", which gives one or two digits, so
                            // {0x01, 0x00, 0x12} becomes "1012". num2 counts the nonzero bytes,
                            // and an all-zero code shows N/A.
                            while (index < userCode.Length)
                            {
                                byte num = userCode[index];
                                if (num != 0)
                                {
                                    num2++;
                                }
                                str2 = str2 + num.ToString("X1");
                                index++;
                            }
                            this.IdentifyCode = (num2 > 0) ? str2 : "N/A";
                        }
                        else if (bit.OptionalItems.SupportIdentifyCode && (bit.OptionalItems.UserCodeType == MCU_INFO_8BIT.emUserCodeType.emIdentifyCode))
                        {
                            // The user code bytes are decoded as ASCII and stripped of surrounding
                            // whitespace.
                            this.IdentifyCode = new ASCIIEncoding().GetString(bit.OptionalItems.UserCode).Trim();
                        }
                        else
                        {
                            this.IdentifyCode = "N/A";
                        }
                        // These labels match calculation ranges 1 to 3. Only the last label is
                        // changed, to the emulated EEPROM or voice wording, and data takes
                        // precedence over voice.
                        string[] strArray = new string[] { "Program", "Program+Option", "Program+Option+Data" };
                        int index2 = (int)bit.OptionalItems.ReadIC_CalcuteRange;
                        bool hasData = bit.DataInfo.HasData;
                        bool hasVoice = bit.DataInfo.HasVoice;
                        if (hasData)
                        {
                            if (bit.OptionalItems.EmulatedData)
                            {
                                strArray[strArray.Length - 1] = "Program+Option+Data(Emulated EEPROM)";
                            }
                        }
                        else if (hasVoice)
                        {
                            message2 = Lang.ReadLockInfoTip1;
                            strArray[strArray.Length - 1] = "Program+Option+Voice";
                        }
                        // A range of 1 to 3 picks array entry range minus one; for example 3 on a
                        // voice IC formats ReadLockInfoTip1 with "Program+Option+Voice". A range
                        // of 0 uses ReadLockInfoTip2, and any other value leaves ErrorMessage
                        // empty.
                        if ((index2 >= 1) && (index2 <= 3))
                        {
                            this.ErrorMessage = string.Format(message2, strArray[index2 - 1]);
                        }
                        else if (index2 == 0)
                        {
                            this.ErrorMessage = message;
                        }
                    }
                }
            }
            // This tail runs for every return code, including -1 and -2, so the busy state is
            // always released after a read attempt.
            this.isBusy = false;
            this.subBaseSetting.UpdateWriterInfo(true, false);
            if (!this.hasWriterChange)
            {
                // The button stays disabled if the selected writer changed during the read.
                this.IsEnable = true;
            }
        }

        public void ReadLockInfo()
        {
            this.CheckSum = "";
            this.CheckCode = "";
            this.IdentifyCode = "";
            this.ErrorMessage = "";
            // Counts read attempts; WindowClosing calls OnTabChecked only when at least one was
            // made.
            this._ReadLock++;
            // Only 8-bit MCU info is handled; any other info type leaves the fields cleared and
            // does nothing more.
            if ((this.subBaseSetting != null) && (this.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE))
            {
                // -2 is the same value CheckFW returns when the user declines the firmware update.
                int downloadCode = -2;
                bool ok = true;
                WriterInfoModel selectWriter = this.subBaseSetting.GetSelectWriter();
                if (selectWriter == null)
                {
                    this.ErrorMessage = Lang.WriterNotConnected;
                }
                else if (!string.IsNullOrEmpty(selectWriter.Name) && !Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                {
                    ManagerType.WriterInformationStruct device = selectWriter.writerStruct;
                    downloadCode = this.CheckFW(device);
                    // Both firmware-update warnings count as permission to go on, in the same way
                    // as a zero result.
                    bool flag2 = downloadCode == ErrorCode.SW_WARNING_UPDATE_FIRMWARE;
                    bool flag3 = downloadCode == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                    if ((downloadCode == 0) || (flag2 || flag3))
                    {
                        if (flag2 || flag3)
                        {
                            // CheckFW leaves the only-check-firmware flag set to true; it is
                            // turned back off here only when an update is pending.
                            IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref this.mcuInfoNBit.pInfo, false);
                        }
                        TaskFactory factory = Task.Factory;
                        // The delegate captures downloadCode, ok, device and selectWriter, and
                        // runs on a thread-pool task started below.
                        Action readLockAction = delegate
                        {
                            this.isBusy = true;
                            this.IsEnable = false;
                            // The file is downloaded only once per dialog; the result is stored
                            // both here and in the shared settings.
                            if (!this.hasDownload)
                            {
                                downloadCode = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref this.mcuInfoNBit.pInfo, "DownloadFile", ref device, true);
                                ok = downloadCode == 0;
                                this.subBaseSetting.UpdateWriterInfo(true, false);
                                selectWriter = this.subBaseSetting.GetSelectWriter();
                                if (selectWriter != null)
                                {
                                    // The writer struct is read again after the writer info
                                    // refresh, so the read action gets the current device data.
                                    device = selectWriter.writerStruct;
                                }
                                this.subBaseSetting.Settings.HasDownload = ok;
                                this.hasDownload = ok;
                            }
                            // If the download failed, the read is skipped and HandleReadLock gets
                            // the download's error code.
                            if (ok)
                            {
                                downloadCode = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref this.mcuInfoNBit.pInfo, "ReadLockIC_CheckSum", ref device, false);
                            }
                            this.HandleReadLock(downloadCode);
                        };
                        factory.StartNew(readLockAction);
                    }
                    else
                    {
                        // This path also covers -2. HandleReadLock then sets no message and only
                        // clears the busy flags.
                        this.HandleReadLock(downloadCode);
                    }
                }
            }
        }

        public void WindowClosing(object send, CancelEventArgs e)
        {
            // Closing is blocked while the background read sets isBusy; HandleReadLock clears it
            // at the end.
            if (this.isBusy)
            {
                e.Cancel = true;
            }
            else
            {
                if (this.subBaseSetting != null)
                {
                    this.subBaseSetting.PropertyChanged -= this.OnCurrentDeviceChanged;
                    if (this._ReadLock > 0)
                    {
                        this.subBaseSetting.OnTabChecked();
                    }
                }
                // The references are dropped only after the handler is unhooked, so later device
                // changes cannot reach this instance.
                this.mcuInfoNBit = null;
                this.subBaseSetting = null;
            }
        }

        /// <summary>
        /// The method sets the only-check-firmware flag and asks the writer for its firmware
        /// status. A positive code other than the two update warnings shows an error box. A warning
        /// asks Yes/No unless the no-tip menu option is set, and No turns the code into -2. A
        /// negative code shows the DLL-failure info. The code, possibly changed, is returned to
        /// ReadLockInfo.
        /// </summary>
        public int CheckFW(ManagerType.WriterInformationStruct device)
        {
            int code = 0;
            IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref this.mcuInfoNBit.pInfo, true);
            code = Writer_Manager_Agent.WMD_UpdateFirmware(ref device, ref this.mcuInfoNBit.pInfo);
            if (code > 0)
            {
                bool flag = code == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                if ((code != ErrorCode.SW_WARNING_UPDATE_FIRMWARE) && !flag)
                {
                    HandyControl.Controls.MessageBox.Show(Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(code, ""), null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                }
                else if (!MainViewModel.mainView.ActiveMenu.IsUpdateFWNoTip && (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, flag ? Lang.UpdateFWTip4 : Lang.UpdateFWTip3, Lang.Warning, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.None) == MessageBoxResult.No))
                {
                    code = -2;
                }
            }
            else if (code < 0)
            {
                this.subBaseSetting.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
            }
            return code;
        }

        // Properties
        public string CheckSum
        {
            get
            {
                return this._CheckSum;
            }
            set
            {
                this._CheckSum = value;
                this.NotifyOfPropertyChange<string>(() => this.CheckSum);
            }
        }

        public string IdentifyCode
        {
            get
            {
                return this._IdentifyCode;
            }
            set
            {
                this._IdentifyCode = value;
                this.NotifyOfPropertyChange<string>(() => this.IdentifyCode);
            }
        }

        public string CheckCode
        {
            get
            {
                return this._CheckCode;
            }
            set
            {
                this._CheckCode = value;
                this.NotifyOfPropertyChange<string>(() => this.CheckCode);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this._ErrorMessage;
            }
            set
            {
                this._ErrorMessage = value;
                this.NotifyOfPropertyChange<string>(() => this.ErrorMessage);
            }
        }

        /// <summary>
        /// Bound to the read button; it is false while a read runs and after a writer change.
        /// </summary>
        public bool IsEnable
        {
            get
            {
                return this._IsEnable;
            }
            set
            {
                this._IsEnable = value;
                this.NotifyOfPropertyChange<bool>(() => this.IsEnable);
            }
        }

        public string Title
        {
            get
            {
                return this._Title;
            }
            set
            {
                this._Title = value;
                this.NotifyOfPropertyChange<string>(() => this.Title);
            }
        }

        public bool IsVoice
        {
            get
            {
                return this._IsVoice;
            }
            set
            {
                this._IsVoice = value;
                this.NotifyOfPropertyChange<bool>(() => this.IsVoice);
            }
        }

        // Fields
        private string _CheckSum = "";
        private string _IdentifyCode = "";
        private string _CheckCode = "";
        private string _ErrorMessage = "";
        private bool _IsEnable = true;
        private bool _IsVoice;
        private string _Title = "";
        private HT8SubBaseSettingViewModel subBaseSetting;
        private MCU_INFO_NBIT mcuInfoNBit;
        /// <summary>
        /// True only while the background read delegate is running; it gates WindowClosing.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Starts from init's argument and becomes true after a successful download, so later reads
        /// skip the download.
        /// </summary>
        private bool hasDownload;
        /// <summary>
        /// Once set by a device change, it stays true for the rest of this dialog's life.
        /// </summary>
        private bool hasWriterChange;
        private int _ReadLock;
    }
}

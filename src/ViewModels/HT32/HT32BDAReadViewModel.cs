/*
 * Reads the device ID, chip BDA and vendor BDA through the selected writer for 32-bit MCU info,
 * and shows each one as a hex string. init must run first: it supplies the settings view model,
 * the MCU info and whether a download already happened, and it subscribes to that view model's
 * property changes. ReadBDA checks firmware with CheckFW. On a background task it then downloads
 * the file if needed and runs the ReadBDA writer action, and HandleBDA turns the result code into
 * text. WindowClosing refuses to close while a read is running, unsubscribes and drops the shared
 * references.
 */
using Caliburn.Micro;
using HOPE5000;
using HOPE5000.Core;
using static HOPE5000.Core.CustomizedParamType;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_32BIT;
using HOPE5000.Langs;
using HOPE5000.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;
using UICoreFramework.Util;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32BDAReadViewModel : Screen
    {
        /// <summary>
        /// Supplies the selected writer and writer info. It stays null until init and is cleared
        /// again by WindowClosing.
        /// </summary>
        private HT32SubBaseSettingViewModel subBaseSetting;
        private MCU_INFO_NBIT mcuInfoNBit;
        /// <summary>
        /// Set on the background task and cleared by HandleBDA. WindowClosing checks it to block
        /// closing during a read.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Once true, ReadBDA skips the DownloadFile action and goes straight to reading.
        /// </summary>
        private bool hasDownload;
        /// <summary>
        /// Once set by a device change, it stays true for this instance, so HandleBDA no longer
        /// turns IsEnable back on.
        /// </summary>
        private bool hasWriterChange;

        private string _DeviceID = "";
        private string _ChipBDA = "";
        private string _VenderBDA = "";
        private string _ErrorMessage = "";
        private bool _IsEnable = true;
        /// <summary>
        /// Counts calls to ReadBDA. WindowClosing calls OnTabChecked only when this count is above
        /// zero.
        /// </summary>
        private int _ReadBDA = 0;
        private string _Title = "";

        public HT32BDAReadViewModel() { }
        public string DeviceID
        {
            get { return _DeviceID; }
            set
            {
                _DeviceID = value;
                NotifyOfPropertyChange(() => DeviceID);
            }
        }
        public string ChipBDA
        {
            get { return _ChipBDA; }
            set
            {
                _ChipBDA = value;
                NotifyOfPropertyChange(() => ChipBDA);
            }
        }
        public string VenderBDA
        {
            get { return _VenderBDA; }
            set
            {
                _VenderBDA = value;
                NotifyOfPropertyChange(() => VenderBDA);
            }
        }
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set
            {
                _ErrorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                _IsEnable = value;
                NotifyOfPropertyChange(() => IsEnable);
            }
        }
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }
        public void init(HT32SubBaseSettingViewModel sub, MCU_INFO_NBIT mcuinfo, bool isDownload)
        {
            subBaseSetting = sub;
            mcuInfoNBit = mcuinfo;
            hasDownload = isDownload;
            if (subBaseSetting != null)
            {
                subBaseSetting.PropertyChanged += OnCurrentDeviceChanged;
            }
        }
        public void LoadView(object obj)
        {
        }

        /// <summary>
        /// A change of the selected device disables the view and marks hasWriterChange, so later
        /// reads cannot re-enable it.
        /// </summary>
        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentDeviceName")
            {
                IsEnable = false;
                hasWriterChange = true;
            }
        }

        /// <summary>
        /// Result codes map as follows: -1 is a WriterManager.dll failure, a positive code gives a
        /// writer error text, and 0 parses the read data. Any other negative code, such as -2 from
        /// a declined firmware prompt, leaves the fields empty.
        /// </summary>
        private void HandleBDA(int ret)
        {
            var strFWVersion = Lang.FWVersion;
            var strFWTip = Lang.ReadLockInfoTip;
            var strFWTip2 = Lang.ReadLockInfoTip2;

            // Clears the busy flag shared through the writer manager singleton, whatever the
            // result.
            Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
            if (ret == -1)
            {
                ErrorMessage = "WriterManager.dll failed!";
            }
            else if (ret > 0)
            {
                // Only the low byte is compared. For example, ret 0x120 has low byte 0x20 (32), so
                // it reports the chip ID mismatch.
                if ((ret & 0xff) == 32)
                {
                    ErrorMessage = Singleton<Writer_Manager_Agent>.Instance.GetMessage("Chip ID is Dismatched!");
                }
                else
                {
                    ErrorMessage = Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(ret);
                }
            }
            else if (ret == 0)
            {
                {
                    object mcuInfoTemp = null;
                    // The fields are filled only when the MCU info can be read and its
                    // sub-parameter type is the BDA write type. Otherwise all three fields show
                    // N/A.
                    if (IC_Manager_Agent.GetMcuInfo(mcuInfoNBit.pInfo, ref mcuInfoTemp))
                    {
                        {
                            var temp = (MCU_Info_32Bit)mcuInfoTemp;
                            if (temp.OptionalItems.SubParamType == (int)CUSTOM_SUB_PARAM_TYPE.emUPDI_WRITE_BDA) {
                                // Param is a native pointer, and the structure is unmarshalled
                                // from it before the byte arrays are read.
                                var writebda = Marshal.PtrToStructure(temp.OptionalItems.Param, typeof(CUSTOMS_PARAM_32BIT));
                                {
                                    var w = (CUSTOMS_PARAM_32BIT)writebda;
                                    // Bytes are reversed before formatting, so the last array byte
                                    // prints first. For example, {0x01, 0x02, 0xAB} gives
                                    // "AB0201".
                                    DeviceID = string.Join("", w.DeviceID.Reverse().Select(b => b.ToString("X2")));
                                    ChipBDA = string.Join("", w.ChipBDA.Reverse().Select(b => b.ToString("X2")));
                                    VenderBDA = string.Join("", w.VenderBDA.Reverse().Select(b => b.ToString("X2")));
                                }
                            }
                            else
                            {
                                ChipBDA = "N/A";
                                VenderBDA = "N/A";
                                DeviceID = "N/A";
                            }
                        }
                    }
                }
            }

            // These steps run on every result path, including errors, so the view is released
            // again after failures too.
            isBusy = false;
            subBaseSetting.UpdateWriterInfo();
            if (!hasWriterChange) IsEnable = true;
        }

        /// <summary>
        /// First clears the shown values. It does nothing further when init has not supplied a
        /// settings view model, when the info is not 32-bit, or when the writer has no name or the
        /// writer manager is busy.
        /// </summary>
        public void ReadBDA()
        {
            #region Set Label by Default
            DeviceID = "";
            ChipBDA = "";
            VenderBDA = "";
            ErrorMessage = "";
            #endregion
            _ReadBDA++;
            if (subBaseSetting != null)
            {
                if (mcuInfoNBit.pInfo.InfoType == emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    // Stays -2 when the name or busy check fails, and in that case nothing else
                    // happens.
                    int downloadCode = -2;
                    bool ok = true;
                    var writer = subBaseSetting.GetSelectWriter();
                    if (writer == null)
                    {
                        ErrorMessage = Lang.WriterNotConnected;
                        return;
                    }
                    if (!string.IsNullOrEmpty(writer.Name) && !Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                    {
                        {
                            var device = writer.writerStruct;
                            // CheckFW returns 0, or one of the two firmware-update warnings when
                            // the user accepted them or no prompt was shown, or -2 when the user
                            // declined, or another error code.
                            downloadCode = CheckFW(device);
                            bool isException = downloadCode == ErrorCode.SW_WARNING_UPDATE_FIRMWARE || downloadCode == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                            // CheckFW leaves the only-check flag on. For an accepted update
                            // warning, the flag is turned off before the writer actions run.
                            if (downloadCode == 0 || isException)
                            {
                                if(isException)
                                    IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref mcuInfoNBit.pInfo, false);
                                // The writer actions run off the calling thread, and HandleBDA is
                                // called from this task when they finish.
                                Task.Factory.StartNew(() =>
                                {
                                    isBusy = true;
                                    IsEnable = false;
                                    // After a download, the writer info is refreshed and the
                                    // writer structure is fetched again, so the read uses the
                                    // updated device data. The outcome is also stored in the
                                    // shared settings.
                                    if (!hasDownload)
                                    {
                                        downloadCode = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref mcuInfoNBit.pInfo, "DownloadFile", ref device, true);
                                        ok = downloadCode == 0;

                                        subBaseSetting.UpdateWriterInfo();
                                        writer = subBaseSetting.GetSelectWriter();
                                        device = writer.writerStruct;
                                        subBaseSetting.Settings.HasDownload = ok;
                                        hasDownload = ok;
                                    }

                                    // ok stays true when the download is skipped. When a download
                                    // fails, its error code is passed on unchanged.
                                    if (ok)
                                    {
                                        downloadCode = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref mcuInfoNBit.pInfo, "ReadBDA", ref device, false);
                                    }

                                    HandleBDA(downloadCode);
                                });
                            }
                            else
                            {
                                // A code that does not proceed still goes through HandleBDA. For
                                // example, -2 shows no message but re-enables the view.
                                HandleBDA(downloadCode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closing is cancelled while isBusy is set. Otherwise the handler is detached, the tab is
        /// refreshed if a read was attempted, and both references are dropped, so a later ReadBDA
        /// does nothing.
        /// </summary>
        public void WindowClosing(object send, CancelEventArgs e)
        {
            if (isBusy)
            {
                e.Cancel = true;
                return;
            }
            if (subBaseSetting != null)
            {
                subBaseSetting.PropertyChanged -= OnCurrentDeviceChanged;
                if (_ReadBDA > 0)
                {
                    subBaseSetting.OnTabChecked();
                }
            }
            mcuInfoNBit = null;
            subBaseSetting = null;
        }

        /// <summary>
        /// Turns the only-check flag on and asks the writer manager to check the firmware. For
        /// either update warning, the user is prompted unless IsUpdateFWNoTip is set, and answering
        /// No turns the result into -2. Any other positive code shows its error text and is
        /// returned unchanged. A negative code shows the dll failure info.
        /// </summary>
        public int CheckFW(WriterInformationStruct device)
        {
            int ret = 0;
            IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref mcuInfoNBit.pInfo, true);
            ret = Writer_Manager_Agent.WMD_UpdateFirmware(ref device, ref mcuInfoNBit.pInfo);
            if (ret > 0)
            {
                // Selects the prompt text: UpdateFWTip4 for the reset-and-update warning,
                // UpdateFWTip3 for the plain update warning.
                bool isMDE = ret == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                if (ret == ErrorCode.SW_WARNING_UPDATE_FIRMWARE || isMDE)
                {
                    if (!MainViewModel.mainView.ActiveMenu.IsUpdateFWNoTip)
                    {
                        var messageBoxString = isMDE ? Lang.UpdateFWTip4 : Lang.UpdateFWTip3;
                        var b = HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, messageBoxString, HOPE5000.Langs.Lang.Warning, MessageBoxButton.YesNo);
                        if (b == MessageBoxResult.No)
                        {
                            ret = -2;
                        }
                    }
                }
                else
                {
                    HandyControl.Controls.MessageBox.Show(Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(ret));
                }
            }
            else if (ret < 0)
            {
                subBaseSetting.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
            }
            return ret;
        }
    }
}

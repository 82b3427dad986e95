/*
 * View model for a dialog that reads a checksum from a locked 32-bit chip through the selected
 * writer and shows it. init must run first. It stores the parent settings view model, the MCU info
 * and the download flag, and subscribes to the parent's property changes. ReadLockInfo starts the
 * "ReadLockIC_CheckSum" writer action and handles the result in a callback, which fills StrCRC or
 * ErrorMessage and re-enables the button. isBusy, hasDownload and hasWriterChange carry state
 * between these calls. WindowClosing refuses to close while a read is running and removes the
 * subscription.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.MCU_INFO_32BIT;
using HOPE5000.Langs;
using HOPE5000.Model;
using System.ComponentModel;
using System.Windows;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32ReadLockICInfoViewModel : Screen
    {
        /// <summary>
        /// Text shown for the checksum, either "N/A" or four hex digits followed by H.
        /// </summary>
        private string _StrCRC = "";
        private string _ErrorMessage = "";
        /// <summary>
        /// Bound to the enabled state of the read control. It is cleared during a read and after a
        /// writer change.
        /// </summary>
        private bool _IsEnable = true;

        private HT32SubBaseSettingViewModel subBaseSetting;
        private MCU_INFO_NBIT mcuInfoNBit;
        /// <summary>
        /// True from the start of a read until its callback finishes. WindowClosing checks it.
        /// </summary>
        private bool isBusy = false;
        /// <summary>
        /// Becomes true after a read returns 0. The next read then passes verifyFW as false and
        /// skips firmware verification.
        /// </summary>
        private bool hasDownload = false;
        /// <summary>
        /// Once set, nothing in this class turns IsEnable back on, so the dialog stays disabled
        /// after the writer is switched.
        /// </summary>
        private bool hasWriterChange = false;

        public HT32ReadLockICInfoViewModel()
        {
        }

        public string StrCRC
        {
            get
            {
                return _StrCRC;
            }
            set
            {
                _StrCRC = value;
                this.NotifyOfPropertyChange(() => StrCRC);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
                this.NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        public bool IsEnable
        {
            get
            {
                return _IsEnable;
            }
            set
            {
                _IsEnable = value;
                this.NotifyOfPropertyChange(() => IsEnable);
            }
        }

        /// <summary>
        /// Must be called before ReadLockInfo. A null sub leaves the view model inert, because
        /// ReadLockInfo checks subBaseSetting first.
        /// </summary>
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

        /// <summary>
        /// Reacts only to a change of CurrentDeviceName on the parent settings view model.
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
        /// Clears the old result, then starts the read only for 32-bit MCU info, a selected writer
        /// with a name, and an idle writer manager. In every other case it returns without showing
        /// anything, except a missing writer, which shows the not-connected text.
        /// </summary>
        public void ReadLockInfo()
        {
            string strWriterNA = Lang.WriterNotConnected;

            StrCRC = "";
            ErrorMessage = "";

            if (subBaseSetting != null && mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
            {
                // Firmware is verified only until one read has succeeded.
                bool verifyFW = !hasDownload;
                WriterInfoModel writer = subBaseSetting.GetSelectWriter();

                if (writer == null)
                {
                    ErrorMessage = strWriterNA;
                    return;
                }

                if (!string.IsNullOrEmpty(writer.Name) && !Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                {
                    ManagerType.WriterInformationStruct info = writer.writerStruct;

                    isBusy = true;
                    // Disabled before the call so the read cannot be started twice while the
                    // callback is pending.
                    IsEnable = false;

                    // The lambda runs when the writer action completes with its return code. All
                    // result handling and resetting of state happens there.
                    Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(mcuInfoNBit.pInfo,
                                                                                 "ReadLockIC_CheckSum",
                                                                                 info, verifyFW, (ret) =>
                                                                                 {
                                                                                     // Only a return of 0 counts as success for the next
                                                                                     // verifyFW decision.
                                                                                     hasDownload = (ret == 0);

                                                                                     Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;

                                                                                     // -1 comes from the DLL itself, positive codes are
                                                                                     // translated by the manager, and 0 means the
                                                                                     // checksum can be read back.
                                                                                     if (ret == -1)  //dll异常
                                                                                     {
                                                                                         ErrorMessage = "WriterManager.dll failed!";
                                                                                     }
                                                                                     else if (ret > 0)
                                                                                     {
                                                                                         ErrorMessage = Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(ret);
                                                                                     }
                                                                                     else if (ret == 0)
                                                                                     {
                                                                                         //这里需要取和显示值
                                                                                         object obj = null;
                                                                                         // The result is read back from the MCU info record
                                                                                         // after the action, not taken from the callback.
                                                                                         if (IC_Manager_Agent.GetMcuInfo(mcuInfoNBit.pInfo, ref obj) && obj != null)
                                                                                         {
                                                                                             MCU_Info_32Bit mcuInfo32 = (MCU_Info_32Bit)obj;

                                                                                             //设置项中值为0xFFFF时为N/A,否则显示16位的数据值
                                                                                             if (mcuInfo32.OptionalItems.ReadIC_CRC == 0xFFFF)
                                                                                             {
                                                                                                 StrCRC = "N/A";
                                                                                             }
                                                                                             else
                                                                                             {
                                                                                                 StrCRC = mcuInfo32.OptionalItems.ReadIC_CRC.ToString("X4") + "H";
                                                                                             }

                                                                                         }
                                                                                     }

                                                                                     isBusy = false;
                                                                                     // Refreshes the parent's writer information whatever
                                                                                     // the result was.
                                                                                     subBaseSetting.UpdateWriterInfo(true, false);

                                                                                     if (!hasWriterChange)
                                                                                     {
                                                                                         IsEnable = true;
                                                                                     }
                                                                                 });//end action
                }
            }
        }


        /// <summary>
        /// Cancelling while isBusy keeps the view model alive until the pending callback has run.
        /// On a real close it unsubscribes and drops its references.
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
            }

            mcuInfoNBit = null;
            subBaseSetting = null;
        }
    }
}

/*
 * Reads a locked chip's checksum, verify code and identification code through the selected writer,
 * and exposes them as bindable strings for a dialog. ReadLockInfo clears the fields and checks
 * that a writer is selected, the current MCU info is the 8-bit type and the writer manager is
 * idle. It then runs the "ReadLockIC_CheckSum" action and, in its callback, fills the fields from
 * the MCU info's optional items. isBusy is set from the start of the action until its callback,
 * and WindowClosing uses it to refuse to close during that time. HasDownload records whether the
 * last action succeeded, and a "WriterChange" message disables the controls through
 * hasWriterChange.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Caliburn.Micro;

using UICoreFramework.Util;
using HOPE5000.Core;
using HOPE5000.Core.Editor;
using HOPE5000.Language;
using HOPE5000.Langs;
using HOPE5000.Model;
using HOPE5000.Message;
using HOPE5000.Util;
using HOPE5000.Views;
using static HOPE5000.Core.ManagerType;
using static HOPE5000.Core.MCU_INFO_8BIT;

namespace HOPE5000.ViewModels
{
    public class ReadLockICInfoViewModel : Screen, IHandle<MyActionMessage>
    {
        /// <summary>
        /// Must be assigned before ReadLockInfo runs, because that method asks it for the selected
        /// writer; a null value there throws.
        /// </summary>
        public LeftMainViewModel _LeftMainContent;

        private string _CheckSum = "";
        private string _IdentifyCode = "";
        private string _CheckCode = "";
        private string _ErrorMessage = "";
        private bool _IsEnable = true;
        private string _Title = "";

        /// <summary>
        /// 标记是否换了烧录器的变量
        /// </summary>
        private bool hasWriterChange = false;

        /// <summary>
        /// 操作中
        /// </summary>
        private bool isBusy = false;

        /// <summary>
        /// 标记是否已经下载了
        /// </summary>
        public bool HasDownload = false;

        /// <summary>
        /// Subscribes so that Handle receives writer messages; WindowClosing undoes this
        /// subscription.
        /// </summary>
        public ReadLockICInfoViewModel()
        {
            IoC.Get<IEventAggregator>().Subscribe(this);
            Title = Lang.IdentificationCode;
        }

        /// <summary>
        /// Each setter here notifies bindings on every assignment, even when the new value equals
        /// the old one.
        /// </summary>
        public string CheckSum
        {
            get { return _CheckSum; }
            set
            {
                _CheckSum = value;
                NotifyOfPropertyChange(() => CheckSum);
            }
        }
        public string IdentifyCode
        {
            get { return _IdentifyCode; }
            set
            {
                _IdentifyCode = value;
                NotifyOfPropertyChange(() => IdentifyCode);
            }
        }
        public string CheckCode
        {
            get { return _CheckCode; }
            set
            {
                _CheckCode = value;
                NotifyOfPropertyChange(() => CheckCode);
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
        /// <summary>
        /// Clears all four result fields first so that stale values never remain; when the guard
        /// below fails, nothing else happens and no message is set.
        /// </summary>
        public void ReadLockInfo()
        {
            CheckSum = "";
            CheckCode = "";
            IdentifyCode = "";
            ErrorMessage = "";

            // true:读锁定参数
            bool bDownload = !this.HasDownload;

            WriterInfoModel pWriter = _LeftMainContent.GetSelectWriter();

            // A named writer must be selected, the loaded MCU info must be the 8-bit type, and the
            // writer manager must be idle; otherwise the method returns without doing anything.
            if (pWriter != null && !string.IsNullOrEmpty(pWriter.Name) && IC_Manager_Agent.McuInfoNBit.pInfo.InfoType == emMCU_InfoType.MCU_INFO_8BIT_TYPE && Singleton<Writer_Manager_Agent>.Instance.IsBusy == false)
            {
                WriterInformationStruct tempAgentWrite = pWriter.writerStruct;

                // Stays true until the callback runs, so WindowClosing refuses to close in the
                // middle of a read.
                this.isBusy = true;

                // The localized texts are read here and captured by the callback.
                String strFw = Lang.FWVersion;
                String tip = Lang.ReadLockInfoTip;
                String tip2 = Lang.ReadLockInfoTip2;
                IsEnable = false;

                // The callback receives the action's return code: -1 means the writer library
                // failed, a positive value is an error code turned into text, and 0 is success;
                // other negative values set no message.
                Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(IC_Manager_Agent.McuInfoNBit.pInfo, "ReadLockIC_CheckSum", tempAgentWrite, bDownload, delegate(int ret)
                {
                    // Only success marks the download as done, so the next call passes bDownload
                    // false; any error makes the next call download again.
                    this.HasDownload = (0 == ret);
                    // Clears the shared manager's busy flag, which the guard above checks, so
                    // another read can start.
                    Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                    if (ret == -1)
                    {
                        ErrorMessage = "WriterManager.dll failed!";
                    }
                    else if (ret > 0)
                    {
                        ErrorMessage = Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(ret, "");
                    }
                    else if (ret == 0)
                    {
                        // 获取CheckSum，identifyCode，checkCode信息
                        object OutStruct = null;
                        if (IC_Manager_Agent.GetMcuInfo(IC_Manager_Agent.McuInfoNBit.pInfo, ref OutStruct))
                        {
                            MCU_Info_8Bit info = (MCU_Info_8Bit)OutStruct;

                            // When both values are 0xFFFF, there is no data and every field shows
                            // N/A.
                            if (info.OptionalItems.ReadIC_CheckSum == 0xFFFF && info.OptionalItems.ReadIC_VerifyCode == 0xFFFF)
                            {
                                CheckSum = "N/A";
                                CheckCode = "N/A";
                                IdentifyCode = "N/A";
                            }
                            else
                            {
                                // Gives four uppercase hex digits followed by H; for example,
                                // 0x03A7 gives "03A7H".
                                CheckSum = String.Format("{0:X4}H", info.OptionalItems.ReadIC_CheckSum);

                                CheckCode = info.OptionalItems.SupportReadVerifyCode ? String.Format("{0:X4}H", info.OptionalItems.ReadIC_VerifyCode) : "N/A";
                                // A firmware-version user code takes precedence over an identify
                                // code, and the dialog title then switches to the firmware label
                                // and keeps it for later reads.
                                bool bSupportFw = (info.OptionalItems.UserCodeType == emUserCodeType.emFW_Version);
                                if (bSupportFw)
                                {
                                    Title = strFw;
                                    byte cc2;
                                    foreach (byte cc1 in info.OptionalItems.UserCode)
                                    {
                                        cc2 = cc1;
                                        // X1 gives at least one digit per byte, so the bytes 0x01,
                                        // 0x0A and 0x2F append "1", "A" and "2F" to the cleared
                                        // field, giving "1A2F".
                                        IdentifyCode += cc2.ToString("X1");
                                    }
                                }
                                else if (info.OptionalItems.SupportIdentifyCode && info.OptionalItems.UserCodeType == emUserCodeType.emIdentifyCode)
                                {
                                    // The user code bytes are read as ASCII text, with surrounding
                                    // whitespace trimmed.
                                    IdentifyCode = new ASCIIEncoding().GetString(info.OptionalItems.UserCode).Trim();
                                }
                                else
                                {
                                    IdentifyCode = "N/A";
                                }

                                // 显示错误信息
                                String[] strTips = new String[] { "Program", "Program+Option", "Program+Option+Data" };
                                // A range from 1 to 3 picks a label from strTips; for example, 2
                                // puts "Program+Option" into the tip format, and any other value
                                // shows tip2. This note goes into ErrorMessage even on success.
                                int iCalcuteRange = (int)info.OptionalItems.ReadIC_CalcuteRange;
                                if (iCalcuteRange >= 1 && iCalcuteRange <= 3)
                                    ErrorMessage = String.Format(tip, strTips[iCalcuteRange - 1]);
                                else
                                    ErrorMessage = tip2;
                            }
                        }
                    }
                    // Runs for every return code. The controls come back only if no writer change
                    // arrived, and hasWriterChange is never cleared here, so after one change they
                    // stay disabled.
                    isBusy = false;
                    if (!hasWriterChange)
                        IsEnable = true;
                });
            }
        }
        #region MyActionMessage_Message
        /// <summary>
        /// Only the "WriterChange" action is acted on; it disables the controls and keeps them
        /// disabled even after a running read finishes.
        /// </summary>
        public void Handle(MyActionMessage message)
        {
            switch (message.sAction)
            {
                case "WriterChange":
                    IsEnable = false;
                    hasWriterChange = true;
                    break;
            }
        }
        #endregion

        public void WindowClosing(object send, CancelEventArgs e)
        {
            // Closing is cancelled while a read is running, but the unsubscribe below still
            // happens on that attempt.
            if (this.isBusy)
            {
                e.Cancel = true;
            }
            IoC.Get<IEventAggregator>().Unsubscribe(this);
        }
    }
}

/*
 * Lists the group writer devices, shows the selected device's firmware string next to
 * NewestFWFileVersion, and flashes firmware on a background task. UpdateWriter rebuilds WriterList
 * from the GroupWriter singleton and picks a selection, and each selection change refreshes
 * FWVersionStr. IsBusy is shared by all actions: while it is true, refresh, update and window
 * close are all refused.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Model;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels.HT8
{
    public class GroupWriterViewModel : Caliburn.Micro.Screen
    {
        /// <summary>
        /// -1 means nothing is selected, which makes WriterSelectChange show N/A.
        /// </summary>
        private int _WriterSelectIndex = -1;
        public string NewestFWFileVersion = "";

        private string _FWVersionStr = "";
        private string _MessageStr = "";
        private bool _IsBusy = false;
        public static bool GroupWriterViewIsOpen = false;

        #region Property    
        private BindableCollection<WriterInfoModel> _WriterList;
        public BindableCollection<WriterInfoModel> WriterList
        {
            get => _WriterList;
            set { _WriterList = value; NotifyOfPropertyChange(() => WriterList); }
        }
        public int WriterSelectIndex
        {
            get => _WriterSelectIndex;
            set
            {
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
                // FWVersionStr is recomputed on every assignment, including when the same index is
                // set again.
                WriterSelectChange();
            }
        }
        public string FWVersionStr { get => _FWVersionStr; set { _FWVersionStr = value; NotifyOfPropertyChange(() => FWVersionStr); } }
        public string MessageStr { get => _MessageStr; set { _MessageStr = value; NotifyOfPropertyChange(() => MessageStr); } }
        public bool IsBusy { get => _IsBusy; set { _IsBusy = value; NotifyOfPropertyChange(() => IsBusy); } }
        #endregion
        private void WriterSelectChange()
        {
            // The index must fall inside the list, so with two writers an index of 2 shows N/A
            // instead of throwing.
            if (_WriterList != null && _WriterSelectIndex >= 0 && _WriterList.Count > (int)_WriterSelectIndex)
            {
                string strFW = _WriterList[_WriterSelectIndex].GetFWStr();
                FWVersionStr = $"{strFW}({Langs.Lang.Newest}:{NewestFWFileVersion})";
            }
            else
                FWVersionStr = $"N/A({Langs.Lang.Newest}:{NewestFWFileVersion})";
        }
        public void UpdateWriter()
        {
            if (!IsBusy)
            {
                int iCurIndex = _WriterSelectIndex;
                WriterList = new BindableCollection<WriterInfoModel>(Singleton<GroupWriter>.Instance.DeviceList);
                int iSelectIndex = -1;
                if (WriterList.Count > 0)
                {
                    iSelectIndex = 0;
                    // The previous index is kept only if it is above zero and still in range. For
                    // example, a previous index of 3 with two devices falls back to 0.
                    if (iCurIndex != iSelectIndex && iCurIndex > 0 && WriterList.Count > iCurIndex)
                        iSelectIndex = iCurIndex;
                }
                WriterSelectIndex = iSelectIndex;
                Console.WriteLine("select=" + (iSelectIndex >= 0 ? WriterList[iSelectIndex].Name : "None"));
            }
        }
        public void UpdateGroupWriterFW()
        {
            if (!IsBusy)
            {
                if (_WriterList != null && _WriterSelectIndex >= 0 && _WriterList.Count > (int)_WriterSelectIndex)
                {

                    WriterInfoModel infoTmp = _WriterList[_WriterSelectIndex];
                    try
                    {
                        IsBusy = true;
                        // The firmware write runs off the UI thread. Because IsBusy was set first,
                        // repeated clicks are ignored until the task ends.
                        Task.Factory.StartNew(() =>
                        {
                            int ret = Singleton<GroupWriter>.Instance.UpdateFirmware(ref infoTmp.writerStruct);
                            // A return of -1 reports a library error and a positive value reports
                            // a hex error code. Zero leaves MessageStr unchanged.
                            if (ret == -1)
                                MessageStr = "GroupWriter.dll error";
                            else if (ret > 0)
                                MessageStr = "Update FW fail, error=0x" + ret.ToString("X");
                            // IsBusy must be cleared first, since UpdateWriter does nothing while
                            // busy and the list would not refresh.
                            IsBusy = false;
                            UpdateWriter();
                        }).ContinueWith(task =>
                        {
                            IsBusy = false;
                            Console.WriteLine("UpdateGroupWriterFW-->" + task.Exception);
                        }, TaskContinuationOptions.OnlyOnFaulted);

                    }
                    catch (Exception e)
                    {
                        IsBusy = false;
                        Console.WriteLine("UpdateGroupWriterFW-->" + e.StackTrace);
                    }
                }
            }
        }

        #region UI function

        public void TryClose()
        {
            // The dialog cannot be closed through this action while a firmware update is running.
            if (IsBusy) return;
            (this.GetView(null) as Window).DialogResult = false;
        }
        public void WindowClosing(object send, CancelEventArgs e)
        {
            if (IsBusy)
            {
                // Cancelling the close keeps the window open until the background update finishes.
                e.Cancel = true;
                return;
            }
        }
        #endregion

    }
}

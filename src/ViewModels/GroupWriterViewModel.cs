/*
 * Backs a dialog that lists connected group writer devices and flashes firmware to the selected
 * one. UpdateWriter copies the device list from the GroupWriter singleton and picks a selection.
 * Changing WriterSelectIndex rebuilds the firmware version text from the selected device and
 * NewestFWFileVersion. UpdateGroupWriterFW runs the flash on a background task, reports error
 * codes through MessageStr and refreshes the list when it finishes. IsBusy is the shared guard:
 * while it is true, refreshing, a second update, TryClose and window closing are all refused.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Model;
using HOPE5000.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using UICoreFramework.Util;
using Window = System.Windows.Window;

namespace HOPE5000.ViewModels
{
    public class GroupWriterViewModel : Caliburn.Micro.Screen
    {
        public static bool GroupWriterViewIsOpen = false;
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
        private int _WriterSelectIndex = -1;
        public int WriterSelectIndex
        {
            get { return _WriterSelectIndex; }
            set
            {
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
                // The setter always recomputes FWVersionStr, even when the index is unchanged, so
                // assigning the same index refreshes the text.
                WriterSelectChange();
            }
        }
        /// <summary>
        /// This field is read only when the selection changes, so setting it does not refresh
        /// FWVersionStr by itself.
        /// </summary>
        public string NewestFWFileVersion = "";
        private string _FWVersionStr = "";
        public string FWVersionStr
        {
            get { return _FWVersionStr; }
            set
            {
                _FWVersionStr = value;
                NotifyOfPropertyChange(() => FWVersionStr);
            }
        }
        private string _MessageStr = "";
        public string MessageStr
        {
            get { return _MessageStr; }
            set
            {
                _MessageStr = value;
                NotifyOfPropertyChange(() => MessageStr);
            }
        }
        private bool _IsBusy = false;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        private void WriterSelectChange()
        {
            // An index of -1, or one past the end of the list, shows N/A in place of the device
            // version.
            if (_WriterList != null && _WriterSelectIndex>= 0 && _WriterList.Count > _WriterSelectIndex)
            {
                string fw = _WriterList[_WriterSelectIndex].GetFWStr();
                // For example, a device string of 1.2 and a newest version of 1.3 give "1.2("
                // followed by the Lang.Newest text and ":1.3)".
                FWVersionStr = string.Format("{0}({1}:{2})",fw,Lang.Newest, NewestFWFileVersion);
            }
            else
            {
                FWVersionStr = string.Format("N/A({0}:{1})", Lang.Newest, NewestFWFileVersion);
            }
        }
        public void UpdateWriter()
        {
            if (!IsBusy)
            {
                int old = this._WriterSelectIndex;
                // A new collection is built from the singleton's device list, so the view receives
                // a replaced list rather than changed items.
                WriterList = new BindableCollection<WriterInfoModel>(Singleton<GroupWriter>.Instance.DeviceList);
                int index = -1;
                if (WriterList.Count > 0)
                {
                    index = 0;
                    // The previous selection is kept only if it was above 0 and is still in range;
                    // otherwise the first device is chosen. For example, old 2 with 3 devices
                    // keeps 2, while old 2 with 2 devices falls back to 0.
                    if (old != index && old > 0 && WriterList.Count > old)
                    {
                        index = old;
                    }
                }
                // Assigning through the property also refreshes FWVersionStr, and with no devices
                // the index is -1.
                WriterSelectIndex = index;
                Console.WriteLine("select=" + (index >= 0 ? WriterList[index].Name : "None"));
            }
        }

        //UpdateGroupWriterFW
        public void UpdateGroupWriterFW()
        {
            // Nothing happens while busy or without a valid selection.
            if (!IsBusy && _WriterList != null && _WriterSelectIndex >= 0 && _WriterList.Count > _WriterSelectIndex)
            {
                // The model is captured so that the task flashes the device chosen at click time.
                WriterInfoModel w = _WriterList[_WriterSelectIndex];
                try
                {
                    // Flashing runs off the UI thread; IsBusy, set before the task starts, blocks
                    // a second update and blocks closing the window while it runs.
                    IsBusy = true;
                    Task.Factory.StartNew(() =>
                    {
                        // writerStruct is passed by ref so that the firmware call can write it
                        // back.
                        int ret = Singleton<GroupWriter>.Instance.UpdateFirmware(ref w.writerStruct);
                        // A result of -1 means the DLL call failed, and a result above 0 is an
                        // error code shown in hex (26 shows 0x1A). A result of 0, or any other
                        // negative value, leaves MessageStr as it was.
                        if (ret == -1)
                        {
                            MessageStr = "GroupWriter.dll error";
                        }
                        else if (ret > 0)
                        {
                            MessageStr = "Update FW fail, error=0x" + ret.ToString("X");
                        }
                        
                        // IsBusy must drop before UpdateWriter runs, because UpdateWriter does
                        // nothing while busy.
                        IsBusy = false;
                        UpdateWriter();
                    }).ContinueWith(task =>
                    {
                        // This runs only if the task threw. It clears IsBusy so the dialog can
                        // close again, but the list is not refreshed.
                        IsBusy = false;
                        Console.WriteLine("UpdateGroupWriterFW-->" + task.Exception);
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (Exception e)
                {
                    // This catch handles only a failure to start the task; exceptions inside the
                    // task go to the continuation instead.
                    IsBusy = false;
                    Console.WriteLine("UpdateGroupWriterFW-->" + e.StackTrace);
                }
            }
        }
        public void TryClose()
        {
            // Closing is ignored while a flash is running.
            if(!IsBusy)
                (base.GetView(null) as Window).DialogResult = false;
        }
        public void WindowClosing(object send, System.ComponentModel.CancelEventArgs e)
        {
            if (IsBusy)
            {
                // Cancelling keeps the window open during a flash, including a close from the
                // title bar, which GroupWriterView routes here.
                e.Cancel = true;
            }
        }
    }
}

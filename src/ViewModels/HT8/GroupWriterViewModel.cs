/*
 * Caliburn.Micro screen for a dialog that lists group writer devices and updates the firmware of
 * the selected one. UpdateWriter rebuilds WriterList from the GroupWriter singleton and restores
 * the selection. Each assignment to WriterSelectIndex rebuilds FWVersionStr from the selected
 * device's firmware and NewestFWFileVersion. UpdateGroupWriterFW runs the update on a background
 * task and sets IsBusy while it runs; IsBusy makes UpdateWriter, another update, TryClose and
 * WindowClosing hold off until it is cleared.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Helpers;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using UICoreFramework.Util;
using System.Threading.Tasks;
using UICoreFramework.UserControls;
using HOPE5000.Model;

namespace HOPE5000.ViewModels.HT8
{
    public class GroupWriterViewModel : Screen
    {
        #region Variable
        public static bool GroupWriterViewIsOpen = false;
        private BindableCollection<WriterInfoModel> _WriterList;
        public BindableCollection<WriterInfoModel> WriterList
        {
            get => _WriterList;
            set
            {
                _WriterList = value;
                NotifyOfPropertyChange(() => WriterList);
            }
        }
        private int _WriterSelectIndex = -1;
        public int WriterSelectIndex
        {
            get => _WriterSelectIndex;
            set
            {
                _WriterSelectIndex = value;
                NotifyOfPropertyChange(() => WriterSelectIndex);
                WriterSelectChange();
            }
        }
        /// <summary>
        /// Plain field with no change notification, so a new value appears in FWVersionStr only at
        /// the next selection change.
        /// </summary>
        public string NewestFWFileVersion = "";
        private string _FWVersionStr = "";
        public string FWVersionStr
        {
            get => _FWVersionStr;
            set
            {
                _FWVersionStr = value;
                NotifyOfPropertyChange(() => FWVersionStr);
            }
        }
        private string _MessageStr = "";
        public string MessageStr
        {
            get => _MessageStr;
            set
            {
                _MessageStr = value;
                NotifyOfPropertyChange(() => MessageStr);
            }
        }
        private bool _IsBusy = false;
        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                _IsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        #endregion//Variable
        #region Function
        private void WriterSelectChange()
        {
            // With no list, a negative index or an index past the end, the device part is shown as
            // dashes, but the newest version is still shown.
            if ((null != _WriterList) && (_WriterSelectIndex >= 0) && (_WriterList.Count > _WriterSelectIndex))
            {
                string fw = _WriterList[_WriterSelectIndex].GetFWStr();
                FWVersionStr = $"{fw}({Lang.Newest}:{NewestFWFileVersion})";
            }
            else
                FWVersionStr = $"----({Lang.Newest}:{NewestFWFileVersion})";
        }
        /// <summary>
        /// 更新DeviceList
        /// </summary>
        public void UpdateWriter()
        {
            if (false == IsBusy)
            {
                int previousIndex = _WriterSelectIndex;
                // Builds a new collection from the singleton's DeviceList and assigns it through
                // the property, so the view is told to rebind.
                WriterList = new BindableCollection<WriterInfoModel>(Singleton<GroupWriter>.Instance.DeviceList);
                int selectIndex = -1;
                if (WriterList.Count > 0)
                {
                    selectIndex = 0;
                    // The earlier index is kept only if it is above 0 and still in range,
                    // otherwise the first device is chosen. For example, previous 2 with 3 devices
                    // keeps 2, but previous 2 with 2 devices falls back to 0.
                    if ((selectIndex != previousIndex) && (previousIndex > 0) && (WriterList.Count > previousIndex))
                        selectIndex = previousIndex;
                }
                // Assigned even when unchanged, so WriterSelectChange runs and the firmware text
                // matches the new list.
                WriterSelectIndex = selectIndex;
                Console.WriteLine("select=" + ((selectIndex >= 0) ? WriterList[selectIndex].Name : "None"));
            }
        }
        public void UpdateGroupWriterFW()
        {
            if (false == IsBusy)
            {
                if ((null != _WriterList) && (_WriterSelectIndex >= 0) && (_WriterList.Count > _WriterSelectIndex))
                {
                    // The device is taken before the task starts, so a later selection change does
                    // not alter which writer is updated.
                    var writer = _WriterList[_WriterSelectIndex];
                    try
                    {
                        IsBusy = true;
                        var task = Task.Factory.StartNew(() =>
                        {
                            int retv = Singleton<GroupWriter>.Instance.UpdateFirmware(ref writer.writerStruct);
                            // A result of -1 and a result above 0 each set a message, the latter
                            // with the code in hex; other results leave MessageStr as it was.
                            if (-1 == retv)
                                MessageStr = "GroupWriter.dll error";
                            else if (retv > 0)
                                MessageStr = "Update FW fail, error=0x" + retv.ToString("X");
                            // Cleared before UpdateWriter, because UpdateWriter does nothing while
                            // IsBusy is true.
                            IsBusy = false;
                            UpdateWriter();
                        }).ContinueWith(t =>
                        {
                            // This continuation runs only when the task faults, so IsBusy is still
                            // cleared if UpdateFirmware throws.
                            IsBusy = false;
                            Console.WriteLine("UpdateGroupWriterFW-->" + t.Exception);
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    catch (Exception ex)
                    {
                        IsBusy = false;
                        Console.WriteLine("UpdateGroupWriterFW-->" + ex.StackTrace);
                    }
                }
            }//if (false == IsBusy)
        }
        #endregion//Function
        #region EventHandler
        public void TryClose()
        {
            if (false == IsBusy)
            {
                var window = GetView(null) as Window;
                // Setting DialogResult on a window shown as a dialog closes it; nothing happens
                // while an update is busy.
                window.DialogResult = false;
            }
        }
        public void WindowClosing(object send, CancelEventArgs e)
        {
            // Cancelling the close keeps the window open until the update finishes.
            if (IsBusy)
                e.Cancel = true;
        }
        #endregion//EventHandler
    }//class GroupWriterViewModel
}//namespace HOPE5000.ViewModels.HT8

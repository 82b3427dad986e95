/*
 * Shows the documents stored on one named writer and lets the user delete one of them or all of
 * them. init parses a comma-separated record string into DocList, listens for property changes on
 * the setting view model and fills a one-entry writer list. A removal first asks the user to
 * confirm, then ExecuteAction runs the writer agent on a background task and updates DocList on
 * the UI thread. The isBusy flag ties these together: while an action runs, closing is cancelled
 * and a device change does not close the window, so the task closes it afterward if the device
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Model;
using UICoreFramework.Util;


namespace HOPE5000.ViewModels.HT32
{
    public class HT32DocumentManageViewModel : Screen
    {
        /// <summary>
        /// Backing list bound to the view; init replaces it as a whole, and a successful removal
        /// edits it in place.
        /// </summary>
        private ObservableCollection<DocumentManageInformationModel> _DocList;

        /// <summary>
        /// DOC列表
        /// </summary>
        public ObservableCollection<DocumentManageInformationModel> DocList
        {
            get { return _DocList; }
            set
            {
                _DocList = value;
                NotifyOfPropertyChange(() => DocList);
            }
        }

        /// <summary>
        /// Holds at most the single writer name passed to init, and is set to null when the current
        /// device changes.
        /// </summary>
        private List<string> _WriterList;

        /// <summary>
        /// 烧录器列表
        /// </summary>
        public List<string> WriterList
        {
            get { return _WriterList; }
            set
            {
                _WriterList = value;
                NotifyOfPropertyChange(() => WriterList);
            }
        }

        /// <summary>
        /// -1 means no writer is selected; init sets 0 when it has a name.
        /// </summary>
        private int _WriterIndex = -1;

        /// <summary>
        /// 烧录器索引
        /// </summary>
        public int WriterIndex
        {
            get { return _WriterIndex; }
            set
            {
                _WriterIndex = value;
                NotifyOfPropertyChange(() => WriterIndex);
            }
        }

        /// <summary>
        /// Turned off when an action starts and set back on in the success path of ExecuteAction.
        /// </summary>
        private bool _IsEnable = true;

        /// <summary>
        /// Doc列表是否可用
        /// </summary>
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                _IsEnable = value;
                NotifyOfPropertyChange(() => IsEnable);
            }
        }


        /// <summary>
        /// 当前烧录仪名称
        /// </summary>
        private string _writerName = "";

        /// <summary>
        /// Source of the selected writer and the current device name; init subscribes to it and
        /// clear releases it.
        /// </summary>
        private HT32SubBaseSettingViewModel _sub = null;

        public HT32DocumentManageViewModel()
        {

        }

        /// <summary>
        /// 初始化方法
        /// </summary>
        /// <param name="documentManageInformation">doc信息</param>
        /// <param name="writerName">烧录器名称</param>
        public void init(HT32SubBaseSettingViewModel sub, string documentManageInformation,string writerName)
        {
            // The subscription lets a change of CurrentDeviceName clear the writer list and close
            // this window; WindowClosing undoes it through clear.
            _sub = sub;
            if(sub != null)
            {
                sub.PropertyChanged += OnCurrentDeviceChanged;
            }
            _writerName = writerName;
            ObservableCollection<DocumentManageInformationModel> retDocList = new ObservableCollection<DocumentManageInformationModel>();
            if (!string.IsNullOrEmpty(documentManageInformation))
            {

                // Records are five comma-separated fields: position, IC, file name, package and a
                // fifth field that is not read. Integer division drops a trailing partial record,
                // so seven fields give one model.
                string[] _splits = documentManageInformation.Split(',');
                int count = _splits.Length / 5;
                for(int i=0;i<count;i++)
                {
                    int index = i * 5;
                    DocumentManageInformationModel model = new DocumentManageInformationModel
                    {
                        DocPosition = _splits[index].Trim(),
                        IC = _splits[++index].Trim(),
                        FileName = _splits[++index].Trim(),
                        Package = _splits[++index].Trim(),
                    };
                    if(!string.IsNullOrEmpty(model.DocPosition))
                    {
                        int v = 0;
                        if(int.TryParse(model.DocPosition,out v))
                        {
                            // Stored positions are made zero-based, so "3" becomes "2". A position
                            // that is not an integer is kept as text.
                            v -= 1;
                            model.DocPosition = v.ToString();
                        }
                        
                    }
                    retDocList.Add(model);
                }

            }
            DocList = retDocList;

            // With an empty name the writer list stays unset and the index stays -1.
            if (!string.IsNullOrEmpty(writerName))
            {
                WriterList = new List<string> { writerName };
                WriterIndex = 0;
            }
        }

        /// <summary>
        /// 当前烧录器选中的烧录器发生改变事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a device switch matters here. If an action is running, the window stays open,
            // and the background task closes it once it sees the device no longer matches.
            if (e.PropertyName == "CurrentDeviceName")
            {
                WriterIndex = -1;
                WriterList = null;
                if (!isBusy)
                {
                    CloseWindow();
                }
            }
        }


        /// <summary>
        /// 移除事件
        /// </summary>
        /// <param name="obj"></param>
        public void OnDocRemove(object obj)
        {
            // The view passes the row's item here; anything that is not a document model is
            // ignored.
            if (obj != null && obj is DocumentManageInformationModel)
            {
                DocumentManageInformationModel removeDoc = (DocumentManageInformationModel)obj;
                if (HandyControl.Controls.MessageBox.Show(GetView() as Window, string.Format(Lang.DocManageTip1, removeDoc.DocPosition),
                    Lang.Warning, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ExecuteAction("ClearWriterFlash", removeDoc);
                }
            }
        }


        /// <summary>
        /// 移除所有
        /// </summary>
        public void RemoveAll()
        {
            // Does nothing when the list is empty, so no reset is sent for a writer with no
            // documents shown.
            if (DocList != null && DocList.Count > 0 &&HandyControl.Controls.MessageBox.Show(GetView() as Window, Lang.DocManageTip2,
                Lang.Warning, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ExecuteAction("ResetWriterFlash", null);
            }
        }

        /// <summary>
        /// 执行设备操作
        /// </summary>
        /// <param name="action">动作</param>
        private void ExecuteAction(string action, DocumentManageInformationModel removeDoc)
        {
            // Stays -1 when there is no document or its position is empty, which blocks
            // ClearWriterFlash below; ResetWriterFlash needs no position.
            int removeDocIndex = -1;
            string inParam = ""; //入参
            if (removeDoc != null && !string.IsNullOrEmpty(removeDoc.DocPosition) &&
                      int.TryParse(removeDoc.DocPosition, out removeDocIndex)){
                // A document at zero-based position 2 gives the argument "FilePos=2".
                inParam = string.Format("FilePos={0}", removeDocIndex.ToString());
            }
            if (action == "ResetWriterFlash" || (action == "ClearWriterFlash" && removeDocIndex>=0)) { 
                WriterInfoModel writerIM = _sub.GetSelectWriter();
              // The action goes ahead only if the selected writer is still the one this window was
              // opened for and the agent does not report itself busy; otherwise the call does
              // nothing.
              if (writerIM != null && !string.IsNullOrEmpty(writerIM.Name) && 
                    _writerName == writerIM.Name && !Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                {
                    var device = writerIM.writerStruct;
                    try
                    {
                        // Set before the task starts, so WindowClosing cancels a close and
                        // OnCurrentDeviceChanged leaves the window open while the writer works.
                        isBusy = true;
                        IsEnable = false;

                        Task.Factory.StartNew(() =>
                        {
                            int iResult = -1;
                            string outParam = "";
                            // Runs off the UI thread, and device is passed to the agent by
                            // reference.
                            iResult = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(
                                ref device, action, inParam, out outParam);
                            // After the call, the agent's busy flag is cleared and the writer info
                            // is refreshed before this window's own flag drops.
                            Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                            _sub.UpdateWriterInfo(true, false);
                            isBusy = false;
                            // True when the user switched devices during the action; the list is
                            // then left as it is because the window is about to close.
                            bool closeThisWindow = _sub.CurrentDeviceName != _writerName;
                            // A result of -1 shows a failure message through the setting view
                            // model.
                            if (iResult == -1)
                            {
                                _sub.ShowComplexInfo(() =>
                                {
                                    return Lang.WriterManagerDllfailed;
                                });
                            }
                            else if (iResult == 0 && !closeThisWindow)
                            {
                                // Collection changes go through the UI thread because the view is
                                // bound to DocList. A null removeDoc means the whole writer was
                                // reset, so the list is emptied.
                                Execute.OnUIThread(() =>
                                {
                                    if(removeDoc != null) { 
                                        DocList.Remove(removeDoc);
                                    } else
                                    {
                                        DocList.Clear(); 
                                    }
                                    IsEnable = true;
                                });
                            }
                            // isBusy is already false here, so WindowClosing does not cancel this
                            // close.
                            if (closeThisWindow)
                            {
                                Execute.OnUIThreadAsync(async () =>
                                {
                                    CloseWindow();
                                });
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Clears the busy flag so the window can be closed again if starting the
                        // task fails.
                        isBusy = false;
                        Console.WriteLine("ExecuteAction-->" + e.StackTrace);
                    }

                }
            }
        }

        /// <summary>
        /// Unhooks from the setting view model so device changes no longer call into this window
        /// after it closes.
        /// </summary>
        private void clear()
        {
            if(_sub != null)
            {
                _sub.PropertyChanged -= OnCurrentDeviceChanged;
                _sub = null;
            }
        }

        /// <summary>
        /// Setting DialogResult closes a WPF window shown as a dialog, and that close goes through
        /// WindowClosing.
        /// </summary>
        private void CloseWindow()
        {
            (GetView() as Window).DialogResult = false;
        }


        /// <summary>
        /// Read on the UI thread and written by the action task; it is true from the start of an
        /// action until its result comes back.
        /// </summary>
        private bool isBusy = false;

        /// <summary>
        /// 当窗口关闭时的处理
        /// </summary>
        /// <param name="send"></param>
        /// <param name="e"></param>
        public void WindowClosing(object send, CancelEventArgs e)
        {
            // A close during an action is refused so the result handling still has its window;
            // otherwise the subscription is dropped.
            if (isBusy) { 
                e.Cancel = true;
            } else
            {
                clear();
            }
        }




    }
}

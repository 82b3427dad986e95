/*
 * Backs a dialog that lists document records for one named writer and lets the user remove one or
 * all of them. init parses a comma-separated record string into DocList, remembers the writer name
 * and subscribes to the conductor's PropertyChanged. A removal runs the writer agent's action on a
 * background task and applies the result to DocList on the UI thread, while isBusy keeps the
 * window from closing. A change of the conductor's current device closes the window, and closing
 * unsubscribes.
 */
using Caliburn.Micro;
using static HOPE5000.Core.ManagerType;
using HOPE5000.Langs;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace HOPE5000.ViewModels
{
    public class DocumentManageViewModel : Screen
    {
        private ObservableCollection<DocumentManageInformationModel> _DocList;
        public ObservableCollection<DocumentManageInformationModel> DocList
        {
            get { return _DocList; }
            set { _DocList = value; NotifyOfPropertyChange(() => DocList); }
        }
        private List<string> _WriterList;
        public List<string> WriterList
        {
            get { return _WriterList; }
            set { _WriterList = value; NotifyOfPropertyChange(() => WriterList); }
        }
        /// <summary>
        /// -1 means no writer is selected; it is reset to -1 together with WriterList when the
        /// device changes.
        /// </summary>
        private int _WriterIndex = -1;
        public int WriterIndex
        {
            get { return _WriterIndex; }
            set { _WriterIndex = value; NotifyOfPropertyChange(() => WriterIndex); }
        }
        private string _Str = "CRC";
        public string Str
        {
            get { return _Str; }
            set { _Str = value; NotifyOfPropertyChange(() => Str); }
        }
        /// <summary>
        /// Read only inside init, so it must be set before init is called; it decides whether a
        /// sixth field is read per record and which label Str shows.
        /// </summary>
        private bool _IsHT8;
        public bool IsHT8
        {
            get { return _IsHT8; }
            set { _IsHT8 = value; NotifyOfPropertyChange(() => IsHT8); }
        }
        private bool _IsEnable = true;
        public bool IsEnable
        {
            get { return _IsEnable; }
            set { _IsEnable = value; NotifyOfPropertyChange(() => IsEnable); }
        }
        private ConductorViewModelBase _sub;
        private string _writerName = "";
        public DocumentManageViewModel()
        {
        }
        public void init(ConductorViewModelBase sub, string documentManageInformation, string writerName)
        {
            int nCountPerDoc = 5;
            _sub = sub;
            if (sub != null)
            {
                sub.PropertyChanged += new PropertyChangedEventHandler(OnCurrentDeviceChanged);
            }
            if (IsHT8)
            {
                nCountPerDoc = 6;
                Str = Lang.CheckSum;
            }
            _writerName = writerName;
            ObservableCollection<DocumentManageInformationModel> docs = new ObservableCollection<DocumentManageInformationModel>();
            if (!string.IsNullOrEmpty(documentManageInformation))
            {
                string strInformation = documentManageInformation;
                string[] strContent = strInformation.Split(',');
                // The first field gives the record stride, the number of fields per record;
                // int.Parse throws on a non-numeric value, and a stride of 0 returns before
                // DocList or WriterList are touched.
                int nTmp = int.Parse(strContent[0]);
                if (nTmp == 0)
                    return;
                // Integer division absorbs the leading stride field: "5,a,b,c,d,e,f,g,h,i,j" has
                // 11 fields, 11 / 5 = 2 records, and record i starts at i * 5 + 1, so at index 1
                // and 6.
                int nDocCount = strContent.Length / nTmp;

                for (int i = 0; i < nDocCount; ++i)
                {
                    int nStartIndex = i * nTmp + 1;
                    DocumentManageInformationModel doc = new DocumentManageInformationModel()
                    {
                        DocPosition = strContent[nStartIndex].Trim(),
                        IC = strContent[++nStartIndex].Trim(),
                        FileName = strContent[++nStartIndex].Trim(),
                        Package = strContent[++nStartIndex].Trim(),
                        StrCRCorCheckSum = strContent[++nStartIndex].Trim()
                    };
                    if (nCountPerDoc > 5)
                    {
                        doc.StrCheckCode = strContent[++nStartIndex].Trim();
                    }
                    if (!string.IsNullOrEmpty(doc.DocPosition))
                    {
                        int nTmpDocPos = 0;
                        // Numeric positions are stored one lower, so "3" becomes "2", and
                        // ExecuteAction later sends this lowered value as FilePos; non-numeric
                        // positions are kept as they are.
                        if (int.TryParse(doc.DocPosition, out nTmpDocPos))
                        {
                            --nTmpDocPos;
                            doc.DocPosition = nTmpDocPos.ToString();
                        }
                    }
                    docs.Add(doc);
                }
            }
            DocList = docs;
            if (!string.IsNullOrEmpty(writerName))
            {
                WriterList = new List<string>() { writerName };
                WriterIndex = 0;
            }
        }

        public void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // On a device switch the writer selection is dropped; while an action is running the
            // window stays open, and the background task closes it once it sees the changed
            // device.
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
        public void OnDocRemove(object obj)
        {
            if (obj != null && obj is DocumentManageInformationModel)
            {
                DocumentManageInformationModel removeTarget = obj as DocumentManageInformationModel;
                if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, string.Format(Langs.Lang.DocManageTip1, removeTarget.DocPosition),
                    Langs.Lang.Warning, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.None) == MessageBoxResult.Yes)
                {
                    // ClearWriterFlash removes one entry; ExecuteAction turns the row's position
                    // into the FilePos parameter.
                    ExecuteAction("ClearWriterFlash", removeTarget);
                }
            }
        }
        public void RemoveAll()
        {
            if (DocList != null && DocList.Count > 0)
            {
                if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, Langs.Lang.DocManageTip2,
                    Langs.Lang.Warning, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.None) == MessageBoxResult.Yes)
                {
                    // ResetWriterFlash takes no row, so ExecuteAction sends an empty parameter and
                    // clears the whole list on success.
                    ExecuteAction("ResetWriterFlash", null);
                }
            }
        }
        private void ExecuteAction(string action, DocumentManageInformationModel removeDoc)
        {
            int nIndex = -1;
            string inParam = "";
            if (removeDoc != null && !string.IsNullOrEmpty(removeDoc.DocPosition))
            {
                if (int.TryParse(removeDoc.DocPosition, out nIndex))
                {
                    inParam = string.Format("FilePos={0}", nIndex.ToString());
                }
            }

            // A single clear needs a position of at least 0, so a position stored as "-1" (a
            // source position of "0") skips the action; a reset always goes on to the writer
            // checks.
            if (action == "ResetWriterFlash" || (action == "ClearWriterFlash" && nIndex >= 0))
            {
                string outParam = "";
                WriterInfoModel writer = _sub.GetSelectWriter();
                // Proceeds only if the conductor's selected writer is the one this dialog was
                // opened for and the agent is not busy; otherwise the call does nothing and shows
                // no message.
                if (writer != null && !string.IsNullOrEmpty(writer.Name) && _writerName == writer.Name)
                {
                    if (!Core.Writer_Manager_Agent.Instance.IsBusy)
                    {
                        var device = writer.writerStruct;
                        try
                        {
                            // Set before the task starts, so WindowClosing cancels any close
                            // attempt until the agent call returns.
                            isBusy = true;
                            IsEnable = false;
                            // The writer action runs on a thread-pool task; the catch below covers
                            // starting the task, not exceptions thrown inside it.
                            Task.Factory.StartNew(() =>
                            {
                                int ret = -1;
                                outParam = "";
                                ret = Core.Writer_Manager_Agent.Instance.ExecuteWriterAction(
                                    ref device, action, inParam, out outParam);
                                Core.Writer_Manager_Agent.Instance.IsBusy = false;
                                _sub.UpdateWriterInfo(true, false);
                                isBusy = false;
                                // Compared after the call, so a device switch during the action is
                                // detected; in that case no result is applied to the list and the
                                // window is closed.
                                bool isDeviceChanged = _sub.CurrentDeviceName != _writerName;
                                // -1 means the agent call failed; this is reported through the
                                // conductor and the list is left unchanged.
                                if (ret == -1)
                                {
                                    _sub.ShowComplexInfo(() => { return Langs.Lang.WriterManagerDllfailed; });
                                }
                                else if (!isDeviceChanged)
                                {
                                    Execute.OnUIThreadAsync(async () =>
                                    {
                                        IsEnable = true;
                                        // 0 means success: the single row is removed, or with no
                                        // row (reset) the whole list is cleared; the agent turns
                                        // any other code into a message that is shown.
                                        if (ret == 0)
                                        {
                                            if (removeDoc != null)
                                            {
                                                DocList.Remove(removeDoc);
                                            }
                                            else
                                            {
                                                DocList.Clear();

                                            }
                                        }
                                        else
                                        {

                                            string strErrorOut = Core.Writer_Manager_Agent.Instance.GetLastErrorMessage(ret, "");
                                            HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, strErrorOut,
                                                Langs.Lang.Tip, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);

                                        }
                                    });

                                }
                                if (isDeviceChanged)
                                {
                                    // isBusy is already false at this point, so WindowClosing does
                                    // not cancel this close.
                                    Execute.OnUIThreadAsync(async () =>
                                    {
                                        CloseWindow();
                                    });
                                }
                            });
                        }
                        catch (Exception e)
                        {
                            isBusy = false;
                            Console.WriteLine("ExecuteAction-->" + e.StackTrace);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Detaches the device-change handler; the -= with a new delegate works because delegates
        /// with the same target and method compare equal.
        /// </summary>
        private void clear()
        {
            if (_sub != null)
            {
                _sub.PropertyChanged -= new PropertyChangedEventHandler(OnCurrentDeviceChanged);
                _sub = null;
            }
        }
        void CloseWindow()
        {
            // Setting DialogResult closes a window shown as a dialog and raises its Closing event.
            Window win = base.GetView(null) as Window;
            win.DialogResult = false;
        }
        /// <summary>
        /// Written by the background task and read on the UI thread; it is true from the start of a
        /// writer action until the agent call returns.
        /// </summary>
        bool isBusy;
        public void WindowClosing(object send, CancelEventArgs e)
        {
            if (isBusy)
            {
                e.Cancel = true;
            }
            else
            {
                clear();
            }
        }
    }
}

/*
 * Base view model for a Caliburn.Micro conductor that keeps one active child screen and builds a
 * text log for its view. Log items may be strings, ints or Func<string>. GetInfoStr turns each
 * item into text through the writer manager agent. ShowComplexInfo appends that text and remembers
 * the item, and UpdateComplexInfo rebuilds the whole log from the remembered items. The class also
 * holds bindable device and version fields that raise change notifications, plus virtual hooks
 * with empty or default bodies for subclasses to override.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using UICoreFramework.Util;

namespace HOPE5000.ViewModels
{
    public class ConductorViewModelBase : Conductor<object>.Collection.OneActive
    {
        /// <summary>
        /// Runs after a writer action's task threw: clears the busy flags the action had set.
        /// </summary>
        protected static void ClearBusyAfterFault(System.Threading.Tasks.Task task)
        {
            // The three flags are reached through type names, so they are static or singleton
            // state shared beyond this screen; resetting all three lets the agent, the main view's
            // busy indicator and the menu accept a new action.
            Writer_Manager_Agent.Instance.IsBusy = false;
            MainViewModel.mainView.BusyHelper.IsBusy = false;
            MenuViewModel.IsExecutingAction = false;
            // task.Exception is the AggregateException wrapping what the action threw; it is only
            // written to the console, not shown in TextInfo.
            Console.WriteLine("ExecuteAction-->" + task.Exception);
        }

        /// <summary>
        /// Holds the raw info objects rather than their text, so UpdateComplexInfo can resolve them
        /// again and pick up new message text or new delegate results.
        /// </summary>
        List<object> ComplexInfoList = new List<object>();
        private string _TextInfo;
        public string TextInfo
        {
            get { return _TextInfo; }
            set
            {
                _TextInfo = value;
                NotifyOfPropertyChange(() => TextInfo);
            }
        }

        private string GetInfoStr(object info)
        {
            string ret = "";
            if (info != null)
            {
                // Types are matched by exact full name, so a boxed int matches but any other type,
                // including other delegate types, falls through and yields an empty string.
                string strType = info.GetType().FullName;
                if (strType.Equals(typeof(string).FullName))
                {
                    string str = (string)info;
                    // A leading "$" marks literal text: "$Done" gives "Done", while "$" alone
                    // gives "". Any other string is used as a key for GetMessage.
                    if (str.StartsWith("$"))
                    {
                        if (str.Length > 1)
                        {
                            ret = str.Substring(1);
                        }
                    }
                    else
                    {
                        ret = Singleton<Writer_Manager_Agent>.Instance.GetMessage(str, "");
                    }
                }
                else if (strType.Equals(typeof(int).FullName))
                {
                    int code = (int)info;
                    // An int is treated as an error code and resolved to that code's message text.
                    ret = Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(code, "");
                }
                else if (strType.Equals(typeof(Func<string>).FullName))
                {
                    Func<string> func = (Func<string>)info;
                    // The delegate runs on every call, so the same item can produce different text
                    // each time the log is rebuilt.
                    ret = func.Invoke();
                }

            }
            return ret;
        }


        ///<summary>
        /// 显示复杂信息
        ///</summary> 
        public string ShowComplexInfo(object info)
        {
            string ret = GetInfoStr(info);
            // An item whose text is empty when first shown is neither logged nor stored, so later
            // rebuilds never include it.
            if (!string.IsNullOrEmpty(ret))
            {
                ComplexInfoList.Add(info);
                // TextInfo starts as null; concatenating null with a string gives just the string,
                // so the first line needs no special case.
                TextInfo = TextInfo + ret + "\r\n";
            }

            return ret;
        }

        ///<summary>
        /// 更新复杂信息
        ///</summary> 
        public void UpdateComplexInfo()
        {
            // Building the text in a local and assigning TextInfo once raises a single change
            // notification instead of one per item.
            string ret = "";
            foreach (var info in ComplexInfoList)
            {
                string strInfo = GetInfoStr(info);
                if (!string.IsNullOrEmpty(strInfo))
                {
                    ret = ret + strInfo + "\r\n";
                }
            }
            // This replaces the whole log, so lines added through ShowInfo are lost because they
            // are not in ComplexInfoList.
            TextInfo = ret;
        }
        ///<summary>
        /// 显示信息
        ///</summary> 
        public void ShowInfo(string strInfo)
        {
            // Plain text is appended as is and not remembered, so it does not survive
            // UpdateComplexInfo.
            TextInfo = TextInfo + strInfo + "\r\n";
        }

        public string WriterIDStr = "";
        private bool _HasPackage = false;
        public bool HasPackage
        {
            get { return _HasPackage; }
            set
            {
                _HasPackage = value;
                NotifyOfPropertyChange(() => HasPackage);
            }
        }
        private string _CurrentDeviceName = "";
        ///<summary>
        /// 设备名称 
        ///</summary> 
        public string CurrentDeviceName
        {
            get { return _CurrentDeviceName; }
            set
            {
                // Unlike the other properties, this one skips the notification when the value is
                // unchanged.
                if (value != _CurrentDeviceName)
                {
                    _CurrentDeviceName = value;
                    NotifyOfPropertyChange(() => CurrentDeviceName);
                }
            }
        }
        private bool _HasFilePos = false;
        ///<summary>
        /// 是否存在FILE POS 
        ///</summary> 
        public bool HasFilePos
        {
            get { return _HasFilePos; }
            set
            {
                _HasFilePos = value;
                NotifyOfPropertyChange(() => HasFilePos);
            }
        }
        private string _MCU = "";
        public string MCU
        {
            get { return _MCU; }
            set
            {
                _MCU = value;
                NotifyOfPropertyChange(() => MCU);
            }
        }

        private string _FW = "";
        public string FW
        {
            get { return _FW; }
            set
            {
                _FW = value;
                NotifyOfPropertyChange(() => FW);
            }
        }

        private string _DRV = "";
        public string DRV
        {
            get { return _DRV; }
            set
            {
                _DRV = value;
                NotifyOfPropertyChange(() => DRV);
            }
        }

        private string _Version = "V1.0.0";
        public string Version
        {
            get { return _Version; }
            set
            {
                _Version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        private string _OperationTime = "";
        public string OperationTime
        {
            get { return _OperationTime; }
            set
            {
                _OperationTime = value;
                NotifyOfPropertyChange(() => OperationTime);
            }
        }

        public virtual void LoadBinFileData(int whichRom, string path, byte[] arr)
        {
        }

        public virtual void Unsubscribe()
        {

        }

        public virtual void UpdateMCUInfo()
        {

        }

        /// <summary>
        /// 获取选择的编程器信息
        /// </summary>
        public virtual WriterInfoModel GetSelectWriter()
        {
            // The default reports no selected writer, so callers must handle null unless a
            // subclass overrides this.
            return null;
        }

        public virtual void UpdateWriterInfo(bool updatePackage, bool loadHistory)
        {

        }

        public virtual void OpenInternalFunction(IWindowManager windowManager)
        {

        }
        public virtual void OpenExternalFunction(IWindowManager windowManager)
        {
        }
        public virtual void ModifyProgramFile(IWindowManager windowManager)
        {
        }

        public virtual void ShowSubView(int TabSelIndex)
        {
        }

        /// <summary>
        /// 快速的设置机型参数
        /// </summary>
        public virtual void QuicklySmartSetting()
        {

        }

        /// <summary>
        /// 机型参数复位
        /// </summary>
        public virtual void ResetSmartSetting()
        {

        }

        public virtual bool SaveSetting()
        {
            return false;
        }

        public virtual bool CheckSmartSetting()
        {
            return false;
        }

        public virtual void AutoSmartSetting()
        {

        }

        public virtual void ExecuteAction(string strAction, bool bDownloadFlag)
        {

        }

        public virtual void OpenReadLockICInfoView()
        {

        }

        public virtual void OnTabChecked()
        {

        }
        public virtual void OpenUSDEditView(string romName)
        {

        }

        public virtual void Clear()
        {

        }
        public virtual bool IsNeedCheckSmartSetting()
        {
            return false;
        }

        /// <summary>
        /// The default lets the action proceed (true) and asks for no switch to the smart setting
        /// view.
        /// </summary>
        public virtual bool CheckSmartSettingAndSaveBeforeExecuteAction(out bool isGotoSmartSettingView)
        {
            isGotoSmartSettingView = false;
            return true;
        }
    }
}

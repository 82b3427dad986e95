/*
 * Drives the menu and the multi-file tab strip of a WPF shell built on Caliburn.Micro. It opens,
 * creates, saves and closes chip project files through the static IC_Manager_Agent, keeps one
 * CheckFileInfoModel per open tab in FileList, and hands writer operations to the
 * ConductorViewModelBase of the selected tab. The selected tab's state is mirrored in shared
 * fields (subBaseSetting, Settings, currentfilepath and the static IC_Manager_Agent.McuInfoNBit),
 * which LoadProject, SaveAsProject and OnTabChecked set together, so most commands act on the file
 * last selected. Per-file writer options live as string rows in
 * ProjectRecentViewModel.HistorySettingList: UpdateSomeInfo writes a tab's options back before its
 * native data is released, and GetNewCheckFileInfo takes the matching row when the file is opened
 * again. Long writer jobs run on Task.Factory threads that toggle the main busy overlay, and the
 * language choice is resolved at construction and written to the INI file on each change.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Core;
using HOPE5000.Data;
using HOPE5000.Interfaces;
using HOPE5000.Langs;
using HOPE5000.Message;
using HOPE5000.Model;
using HOPE5000.Util;
using HOPE5000.ViewModels.HT32;
using HOPE5000.ViewModels.HT8;
using Syvadex.Util;
using Microsoft.Win32;
using UICoreFramework.Base;
using UICoreFramework.Util;
using WPFLocalizeExtension.Engine;
using MessageBox = HandyControl.Controls.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace HOPE5000.ViewModels
{
    /// <summary>
    /// Takes the MainViewModel that hosts it so screens can be activated in the main conductor, and
    /// resolves the window manager and data service from the IoC container.
    /// </summary>
    public class MenuViewModel : ViewModelBase, IMenuFunction
    {
        private Model.SettingModel _Settings;
        private bool _IsOpenFile;
        private bool _IsHT32;
        private bool _IsShowApprovalSheet;
        private bool _IsEnableApprovalSheet;
        /// <summary>
        /// Screen index read by OnTabSelectionChanged. It stays in 0–2 because TabSelIndex copies
        /// only values in that range, while ReadLockICInfo writes 2 here directly without going
        /// through TabSelIndex.
        /// </summary>
        private int ViewIndex;
        private int _TabSelIndex;
        private bool _HasGroupWriterConnect;
        private bool _IsUpdateFWNoTip;

        /// <summary>
        /// Static, so instances and the static OpenDocumentManageView share one flag;
        /// OpenDocumentManageView and ResetWriterFlash set it before starting their background task
        /// and clear it when the task ends or fails to start.
        /// </summary>
        public static bool IsExecutingAction;

        private readonly MainViewModel mainViewModel;
        private readonly IWindowManager windowManager;
        private readonly DataService dataService;
        public BaseSettingViewModel baseSettingViewModel { get; private set; }          //BaseSetting的resource設置
        public ConductorViewModelBase subBaseSetting { get; private set; }              //subBaseSetting resource設置
        public ProjectRecentViewModel projectRecentViewModel { get; private set; }      //Project resource設置

        public SettingModel Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }

        /// <summary>
        /// Compared by OnTabChecked to skip re-selecting the file already current, and used by
        /// every save path and by both external viewers.
        /// </summary>
        private string currentfilepath = string.Empty;   //當前的文件路徑

        private ObservableCollection<CheckFileInfoModel> _FileList = new ObservableCollection<CheckFileInfoModel>();


        /// <summary>
        /// Holds only the monitor started by the latest OpenFileMonitor call.
        /// </summary>
        private DirectoryMonitor directoryMonitor;

        private bool _IsCompleted = true;

        /// <summary>
        /// LangList and WriterLangList are parallel: one index picks the culture name for the
        /// localizer and the language name for the writer agent, so both must keep the same length
        /// and order. English is last, which the constructor and ShowUserManual use as the fallback
        /// index.
        /// </summary>
        private readonly List<string> LangList = new List<string> { "zh-CN", "zh-TW", "en-US" };
        private readonly List<string> WriterLangList = new List<string> { "Simplified Chinese", "Traditional Chinese", "English" };
        private int _LangIndex;
        /// <summary>
        /// Cache of viewer executables found by OpenHT8OptionViewer, keyed by a trimmed install
        /// name; it is rebuilt whenever it is empty and emptied when launching a viewer throws.
        /// </summary>
        private Dictionary<string, string> optionViewerMap = new Dictionary<string, string>();


        /// <summary>
        /// Resolves the UI language before anything is shown: the INI value wins, then the current
        /// culture, then English. Example: INI holds "zh-TW" and the culture is en-US, so
        /// langindex1 is 1, langindex2 is 2, index is 1, and because 1 differs from 2 the culture
        /// is switched. If neither is found, index is 2 and the culture is switched unless it is
        /// already en-US.
        /// </summary>
        public MenuViewModel(MainViewModel mvm)
        {
            mainViewModel = mvm;
            windowManager = IoC.Get<IWindowManager>();
            dataService = (DataService)IoC.Get<IDataService>();
            // BaseSettingViewModel has to exist first because its ConfigIni supplies the stored
            // language.
            baseSettingViewModel = new BaseSettingViewModel(this);
            string lang = baseSettingViewModel.ConfigIni.IniReadvalue("AppConfig", "lang");          //從配置文件獲取語言
            int langindex1 = LangList.IndexOf(lang);                                                       //得到設置配置文件中語言的索引號
            int langindex2 = LangList.IndexOf(LocalizeDictionary.Instance.Culture.Name);           //獲取當前的語言
            int index = langindex1 >= 0 ? langindex1 : (langindex2 >= 0 ? langindex2 : LangList.Count - 1);  //找不到就顯示英文
            // The backing field is set directly so the LangIndex setter, which rewrites the INI
            // and broadcasts a refresh, does not run during construction.
            _LangIndex = index;
            Singleton<Writer_Manager_Agent>.Instance.currentLanguage = WriterLangList[index];     //Writer時使用
            if (index != langindex2)
            {
                LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(LangList[index]);   //需要切換語言
            }
            // ShowProjView creates projectRecentViewModel, which LoadProject, SelectIC, CloseFile
            // and the history helpers later use without a null check.
            ShowProjView();
        }

        #region  語言切換相關
        /// <summary>
        /// 當前查找的語言種類
        /// 簡體、繁體、英語
        /// </summary>
        public int LangIndex
        {
            get { return _LangIndex; }
            // Every assignment, even of the same value, reapplies the language through
            // SwitchLangs.
            set
            {
                _LangIndex = value;
                NotifyOfPropertyChange(() => LangIndex);
                SwitchLangs();
            }
        }

        /// <summary>
        /// 語言切換
        /// </summary>
        private void SwitchLangs()
        {
            try
            {
                // An out-of-range index is ignored, leaving the culture, the writer language and
                // the INI unchanged.
                if (LangIndex >= 0 && LangIndex < LangList.Count)
                {
                    string lang = LangList[LangIndex];
                    Singleton<Writer_Manager_Agent>.Instance.currentLanguage = WriterLangList[LangIndex];
                    LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(lang);
                    baseSettingViewModel.ConfigIni.IniWritevalue("AppConfig", "lang", lang); //保存語言,下次啟動時直接使用
                    IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
                    // Publishes UpdateComplexInfo on the UI thread so subscribers can rebuild
                    // their status text in the new language.
                    eventAggregator?.PublishOnUIThreadAsync(new MyActionMessage { sAction = "UpdateComplexInfo", sMessage = "" });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// One entry per open tab, in tab order. LoadProject, OpenBinFile and OnTabClose clear or
        /// set IsSelected so that the tab they make current is the selected one.
        /// </summary>
        public ObservableCollection<CheckFileInfoModel> FileList
        {
            get { return _FileList; }
            set
            {
                _FileList = value;
                NotifyOfPropertyChange(() => FileList);
            }
        }
        public bool IsOpenFile                  //是否已經打開了文件
        {
            get { return _IsOpenFile; }
            set
            {
                _IsOpenFile = value;
                NotifyOfPropertyChange(() => IsOpenFile);
            }
        }
        /// <summary>
        /// True when the selected tab holds 32-bit MCU data; it decides how SaveProject and
        /// SaveAsProject treat the file and feeds the approval-sheet flags.
        /// </summary>
        public bool IsHT32
        {
            get { return _IsHT32; }
            set
            {
                _IsHT32 = value;
                NotifyOfPropertyChange(() => IsHT32);
            }
        }

        public bool IsShowApprovalSheet
        {
            get { return _IsShowApprovalSheet; }
            set
            {
                _IsShowApprovalSheet = value;
                NotifyOfPropertyChange(() => IsShowApprovalSheet);
            }
        }

        /// <summary>
        /// Shown for HT32 or PND files but enabled only when the file is not PND, so a PND file
        /// shows the item disabled.
        /// </summary>
        public bool IsEnableApprovalSheet
        {
            get { return _IsEnableApprovalSheet; }
            set
            {
                _IsEnableApprovalSheet = value;
                NotifyOfPropertyChange(() => IsEnableApprovalSheet);
            }
        }
        /// <summary>
        /// A value outside 0–2, such as 5, is stored and notified but leaves ViewIndex on its
        /// previous screen.
        /// </summary>
        public int TabSelIndex
        {
            get { return _TabSelIndex; }
            set
            {
                _TabSelIndex = value;
                if (_TabSelIndex >= 0 && _TabSelIndex <= 2)
                {
                    ViewIndex = _TabSelIndex;
                }
                NotifyOfPropertyChange(() => TabSelIndex);
            }
        }

        public bool IsCompleted
        {
            get { return _IsCompleted; }
            set
            {
                _IsCompleted = value;
                NotifyOfPropertyChange(() => IsCompleted);
            }
        }

        public bool HasGroupWriterConnect
        {
            get { return _HasGroupWriterConnect; }
            set
            {
                _HasGroupWriterConnect = value;
                NotifyOfPropertyChange(() => HasGroupWriterConnect);
            }
        }

        private bool _HasOtherWriterConnect;
        public bool HasOtherWriterConnect
        {
            get { return _HasOtherWriterConnect; }
            set
            {
                _HasOtherWriterConnect = value;
                NotifyOfPropertyChange(() => HasOtherWriterConnect);
            }
        }

        public bool IsUpdateFWNoTip
        {
            get { return _IsUpdateFWNoTip; }
            set
            {
                _IsUpdateFWNoTip = value;
                NotifyOfPropertyChange(() => IsUpdateFWNoTip);
            }
        }

        /// <summary>
        /// Shutdown path: each tab's options are written into the history list and its native MCU
        /// data released, then the list is saved to the XML file once. With no open tabs nothing is
        /// saved.
        /// </summary>
        public void Close()
        {
            if (_FileList != null && _FileList.Count > 0)
            {
                foreach (CheckFileInfoModel tempM in _FileList)
                {
                    //這里修改歷史文件設置與Update_MCU_Info並不完全一致,
                    //記錄下的Option是有可能不一致的
                    UpdateSomeInfo(projectRecentViewModel.HistorySettingList, tempM);
                    // Passed by ref so the agent can update the handle stored in the model itself.
                    IC_Manager_Agent.ReleaseData(ref tempM.mcuInfoNBit.pInfo);
                }
                ProjectRecentViewModel.SaveHistoryWriterSetting(projectRecentViewModel.HistoryWriterSettingXmlPath, projectRecentViewModel.HistorySettingList);
            }
        }


        /// <summary>
        /// 刷新最近打開的文件的Option
        /// </summary>
        /// <param name="currentList"></param>
        /// <param name="checkModel"></param>
        /// <returns></returns>
        private string[] UpdateSomeInfo(List<string[]> currentList, CheckFileInfoModel checkModel)
        {
            string[] currentHistory = null;
            if (currentList != null && checkModel != null && !string.IsNullOrEmpty(checkModel.FilePath))
            {
                int index = -1;
                if (currentList.Count > 0)
                {
                    // ss[0] is read without a check, so every row must have a non-null first
                    // element.
                    index = Tool.IndexOf(currentList, ss => ss[0].ToLower() == checkModel.FilePath.ToLower());
                }

                WriterInfoModel writer = checkModel.subBaseSetting.GetSelectWriter();
                bool hasSelectWriter = writer != null;
                //先获得记录
                string[] temptrack = checkModel.Settings.GetWriterParamHistory();
                temptrack[0] = checkModel.FilePath;
                temptrack[1] = hasSelectWriter ? writer.writerStruct.DeviceType.ToString() : "";

                //查找看看需要更新还是添加
                //记录下到文件记录中.
                if (index >= 0)
                {
                    currentList[index] = temptrack;
                }
                else
                {
                    currentList.Insert(0, temptrack);
                }

                // ToArray gives the caller a separate array, so CopyHistorySetting can change
                // element 0 without touching the row just stored.
                currentHistory = temptrack.ToArray();
            }
            return currentHistory;
        }

        #region 控件的響應事件
        /// <summary>
        /// The recent-files screen is created once and reused; its Closed event is how New and Open
        /// requests from that screen reach LoadProject.
        /// </summary>
        public void ShowProjView()  //切換到最近打開的文件的界面
        {
            if (projectRecentViewModel == null)
            {
                projectRecentViewModel = new ProjectRecentViewModel();                                //設置最近文件界面
                projectRecentViewModel.Closed += (s, e) => { LoadProject(e.Action, e.Parameter); };   //增加響應事件
            }
            mainViewModel.ActivateItemAsync(projectRecentViewModel);
        }

        /// <summary>
        /// Nested activation: the file's own sub-view switches to ViewIndex, is activated inside
        /// baseSettingViewModel, and that conductor is activated in the main window. Nothing
        /// happens until a file has been loaded and subBaseSetting set.
        /// </summary>
        private void ShowSub()
        {
            if (subBaseSetting != null)
            {
                subBaseSetting.ShowSubView(ViewIndex);
                baseSettingViewModel.ActivateItemAsync(subBaseSetting);
                mainViewModel.ActivateItemAsync(baseSettingViewModel);
            }
        }
        public void OnTabSelectionChanged()  //TabItem改變時
        {
            switch (ViewIndex)
            {
                case 0:
                    ShowProjView();
                    break;
                case 1:
                case 2:
                    ShowSub();
                    break;
            }   //0,多文件界面 1,多文件基礎設置界面 2,邏輯配置界面
        }
        #endregion

        #region  ==============Methos=============== 

        /// <summary>
        /// The dialog filter is built from the formats the agent reports; for example, lists
        /// ["x","y"] and ["z"] give "HT8 Files|*.X;*.Y|HT32 Files|*.Z". Empty format strings are
        /// skipped, and when both lists are empty no dialog opens.
        /// </summary>
        public void OpenProject() //打開並讀取Bin文件到內存中
        {
            List<string> bin_formatlist = IC_Manager_Agent.FileTypeToFormat(7);    //emBinFileType
            List<string> h32_formatlist = IC_Manager_Agent.FileTypeToFormat(112); //emBinFileType
            if (bin_formatlist.Count > 0 || h32_formatlist.Count > 0)
            {
                string filter = "";
                string ht8_filter = "";
                string ht32_filter = "";
                foreach (string str in bin_formatlist)
                {
                    if (str.Length > 0)
                    {
                        if (ht8_filter.Length > 0) ht8_filter += ";";
                        ht8_filter += string.Format("*.{0}", str.ToUpper());
                    }
                }
                if (ht8_filter.Length > 0) filter = $"HT8 Files|{ht8_filter}";

                foreach (string str in h32_formatlist)
                {
                    if (str.Length > 0)
                    {
                        if (ht32_filter.Length > 0) ht32_filter += ";";
                        ht32_filter += string.Format("*.{0}", str.ToUpper());
                    }
                }
                if (ht32_filter.Length > 0)
                {
                    if (filter.Length > 0) filter += "|";
                    filter += $"HT32 Files|{ht32_filter}";
                }

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.Multiselect = false;
                dlg.Filter = filter;
                if (dlg.ShowDialog() == true)
                {
                    LoadProject(ProjectAction.Open, dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Decides how a .bin file is used when 32-bit projects are already open. With no named
        /// 32-bit tab it returns 0, which tells LoadProject to open the file as a project of its
        /// own. Otherwise the user picks a mode: the chosen OpenModeIndex is returned (mode 0 also
        /// continues as a new project), and -1 comes back for a cancelled dialog or unreadable
        /// data. Mode 1 loads the bytes into the chosen project at the chosen position, and any
        /// non-zero result makes LoadProject stop.
        /// </summary>
        private int OpenBinFile(string path)
        {
            int nret = -1; //默认失败
            List<CheckFileInfoModel> tempList = new List<CheckFileInfoModel>();
            foreach (CheckFileInfoModel tempM in FileList)
            {
                if (!string.IsNullOrEmpty(tempM.Name) && tempM.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    tempList.Add(tempM);
                }
            }
            if (tempList.Count > 0)
            {
                byte[] lBuff = null;
                try
                {
                    // A read failure is only traced; the null buffer then leads to the no-data
                    // message below.
                    IC_Manager_Agent.HT32_GetBinFileData(path, out lBuff);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
                if (lBuff != null)
                {
                    dynamic settings = new ExpandoObject();
                    settings.Title = Lang.OpenMode.Replace(":", "");
                    settings.Owner = WindowEx.GetTopWindow();
                    settings.ShowInTaskbar = true;
                    HT32BinFileOpenModeSelectViewModel osvm = new HT32BinFileOpenModeSelectViewModel();
                    osvm.ProjectList = tempList;
                    osvm.ProjectSelectIndex = 0;
                    if (IoC.Get<IWindowManager>().ShowDialog(osvm, null, settings) == true)
                    {
                        nret = osvm.OpenModeIndex;
                        if (nret == 1)
                        {
                            CheckFileInfoModel checkModel = osvm.ProjectList[osvm.ProjectSelectIndex];
                            checkModel.subBaseSetting.LoadBinFileData(osvm.PositionIndex, path, lBuff);
                            if (checkModel.IsSelected)
                            {
                                // Clearing HasDownload marks the settings as not yet sent to the
                                // writer, so the next download action runs the smart-setting check
                                // again.
                                checkModel.Settings.HasDownload = false;
                                checkModel.subBaseSetting.OnTabChecked();
                                if (TabSelIndex != 1)
                                {
                                    TabSelIndex = 1;
                                }
                            }
                            else
                            {
                                // Only one tab is kept selected: every other tab is cleared first,
                                // then OnTabChecked moves the shared current-file state to the
                                // target.
                                for (int i = 0; i < FileList.Count; i++)
                                {
                                    if (FileList[i].IsSelected) FileList[i].IsSelected = false;
                                }
                                checkModel.IsSelected = true;
                                OnTabChecked(checkModel);
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("文件中没有有效数据!");
                }
            }
            else
            {
                nret = 0;   //表示需要直接替换
            }
            return nret;
        }

        /// <summary>
        /// Reads the chosen .bin and loads it into position 2 of the given file's sub-settings;
        /// with no readable data a message box is shown instead.
        /// </summary>
        private int OpenMusicFile(CheckFileInfoModel checkM, string path)
        {
            int nret = -1;
            byte[] lBuff = null;
            try
            {
                IC_Manager_Agent.HT32_GetBinFileData(path, out lBuff);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
            if (lBuff != null)
            {
                checkM.subBaseSetting.LoadBinFileData(2, path, lBuff);
            }
            else
            {
                MessageBox.Show(string.Format("文件中没有有效数据!"));
            }
            return nret;
        }

        /// <summary>
        /// Open and new-project routine used by the recent-files screen, the open dialog, Save As
        /// and SelectIC. For New, parameter is an MCU name and the created data is saved to the
        /// temp folder; for Open it is a path, and .hex or .bin files first need an IC picked from
        /// the 32-bit list. After reading the native data it checks flash size, may load music
        /// data, records the recent file, replaces any tab with the same path and makes the new tab
        /// current. Failure ends in a Growl error built from the agent's last error code.
        /// </summary>
        private void LoadProject(ProjectAction action, string parameter)    //打開並讀取Bin文件到內存中
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                string path = "";
                string mcuName = "";
                string temp = Path.GetTempPath();
                bool bIsHex = false;
                if (action == ProjectAction.New)
                {
                    mcuName = parameter;
                }
                else if (action == ProjectAction.Open)
                {
                    path = parameter;
                    // Opening a path that already has a tab asks first, because going on replaces
                    // that tab and its in-memory state.
                    int index = Tool.IndexOf(FileList, item => item.FilePath.Equals(path, StringComparison.OrdinalIgnoreCase));    //找到path對應的索引號碼
                    if (index >= 0)
                    {
                        if (MessageBox.Show(Application.Current.MainWindow, Lang.OpenFileTip1, "Warning", MessageBoxButton.YesNo) !=
                            MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }

                    bool isBin = (path.ToLower()).EndsWith(".bin");
                    if (isBin)
                    {
                        // For .bin, OpenBinFile may load the data into an open project instead;
                        // only a result of 0 continues to open it as its own project.
                        if (OpenBinFile(path) != 0)
                        {
                            return;
                        }
                    }

                    // Both .hex and .bin take their IC name from SelectIC(true), which lists only
                    // 32-bit ICs; an empty name aborts the open.
                    bIsHex = (path.ToLower()).EndsWith(".hex") || isBin;
                    if (bIsHex)
                    {
                        mcuName = SelectIC(true);
                        if (string.IsNullOrEmpty(mcuName)) return;
                    }
                }

                MCU_INFO_NBIT nbitInfo = new MCU_INFO_NBIT();
                nbitInfo.mcuName = mcuName;
                // mcuName is passed by ref so the agent may change it; later code reads
                // nbitInfo.mcuName, not the local mcuName.
                nbitInfo.pInfo = IC_Manager_Agent.OpenFile(path, ref nbitInfo.mcuName, ref nbitInfo.bodyIndexInDriver);
                if (bIsHex)
                {
                    bool bCancel = false;
                    bool bselect = false;
                    // The loop repeats while the program is larger than main flash, or after the
                    // user picked the same IC again (bselect), in which case the question is
                    // simply asked again. Yes picks another IC and reopens the file for it, No
                    // forces the flash size up and keeps the data, and an empty pick cancels the
                    // whole open.
                    while (bselect || !IC_Manager_Agent.HT32_CheckProgramSize(nbitInfo))
                    {
                        if (MessageBox.Show(Application.Current.MainWindow,
                                "File Size > Main Flash Size,Select another IC?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            mcuName = SelectIC(true);
                            bselect = mcuName == nbitInfo.mcuName;
                            if (!bselect)
                            {
                                // Data is released only when a different name came back; an empty
                                // name also counts as different, so the cancel path releases the
                                // data before returning.
                                IC_Manager_Agent.ReleaseData(ref nbitInfo.pInfo);
                                Console.WriteLine(@"hex ReleaseData...");
                            }
                            if (string.IsNullOrEmpty(mcuName))
                            {
                                bCancel = true;
                                break;
                            }

                            //重新讀取IC信息
                            if (!bselect)
                            {
                                nbitInfo = new MCU_INFO_NBIT();
                                nbitInfo.mcuName = mcuName;
                                nbitInfo.pInfo = IC_Manager_Agent.OpenFile(path, ref nbitInfo.mcuName, ref nbitInfo.bodyIndexInDriver);
                            }
                        }
                        else
                        {
                            IC_Manager_Agent.HT32_UpdateProgramSize(nbitInfo);   //强行更改Main Flash Size
                            break;
                        }
                    }
                    if (bCancel)
                    {
                        return;
                    }
                }

                // Success needs both a non-zero native pointer and a known info type.
                bool bSucc = nbitInfo.pInfo.MCU_Info != IntPtr.Zero && nbitInfo.pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE;
                ManagerType.emFileType fileType = IC_Manager_Agent.GetFileType(nbitInfo.pInfo);

                //如采是新的數據,就保存在temp中.
                if (bSucc && action == ProjectAction.New)
                {
                    // A new project is saved as temp folder + MCU name + '.' + the format for its
                    // file type, and the path is added to MainViewModel.TempFileList once, even
                    // when saving failed.
                    path = temp + nbitInfo.mcuName + '.' + IC_Manager_Agent.FileTypeToFormat(fileType);   //emBinFileType
                    bSucc = IC_Manager_Agent.SaveFile(ref nbitInfo.pInfo, path);
                    if (!MainViewModel.TempFileList.Contains(path))
                    {
                        MainViewModel.TempFileList.Add(path);
                    }
                }

                CheckFileInfoModel checkModel = GetNewCheckFileInfo(path, nbitInfo, false);   //獲取文件基礎讀取信息 (only for the music file below; the history row is kept for the tab model made after)
                // The music prompt appears only for a successfully opened .hex or .bin whose
                // settings report music support.
                if (bSucc && bIsHex)
                {
                    if (checkModel.Settings.SupportMusic)   //加載音樂
                    {
                        OpenFileDialog dlg = new OpenFileDialog();
                        dlg.CheckFileExists = true;
                        dlg.CheckPathExists = true;
                        dlg.Multiselect = false;
                        dlg.Filter = "BIN Files(*.BIN)|*.bin";
                        if (dlg.ShowDialog() == true)
                        {
                            OpenMusicFile(checkModel, dlg.FileName);
                        }
                    }
                }
                // This model existed only for the music step and is cleared here; the tab model is
                // built below.
                checkModel.Clear();

                // The recent list is updated even when loading failed, with bSucc recording the
                // outcome.
                projectRecentViewModel.SaveRecentFiles(action, path, nbitInfo.mcuName, bSucc);
                //读取IC的MCu信息
                object mcu = null;
                // GetMcuInfo is the last gate; a tab is created only when it also succeeds.
                if (bSucc && IC_Manager_Agent.GetMcuInfo(nbitInfo.pInfo, ref mcu))
                {
                    int index = -1;
                    // Clears every tab's selection while finding the last tab with the same path,
                    // compared case-insensitively.
                    for (int i = 0; i < FileList.Count; i++)
                    {
                        if (FileList[i].FilePath.Equals(path, StringComparison.OrdinalIgnoreCase))
                        {
                            index = i;
                        }
                        FileList[i].IsSelected = false;
                    }

                    //最終增加
                    if (index >= 0)
                    {
                        //關閉舊的浏覽頁面
                        UpdateSomeInfo(projectRecentViewModel.HistorySettingList, FileList[index]);  //刷新最近打開的文件的Option
                        // The old tab's options were just written into history; CloseFile with
                        // false releases it without saving the XML, and GetNewCheckFileInfo below
                        // reads that same row back for the new tab when opening.
                        CloseFile(FileList[index], false);
                        FileList.RemoveAt(index);
                        GC.Collect();
                    }

                    // History is applied only for Open; a New project starts with default
                    // settings.
                    CheckFileInfoModel checkFile = GetNewCheckFileInfo(path, nbitInfo, action == ProjectAction.Open);   //獲取文件基礎讀取信息
                    checkFile.subBaseSetting.UpdateMCUInfo();
                    // The static McuInfoNBit is what SaveFile, UserCodeSetting, UpdateFW and the
                    // option viewer read, so it must point at the selected tab's data.
                    IC_Manager_Agent.McuInfoNBit = checkFile.mcuInfoNBit;
                    subBaseSetting = checkFile.subBaseSetting;
                    Settings = checkFile.Settings;

                    // IsHT32 is set before the approval-sheet flags because IsShowApprovalSheet
                    // reads it.
                    IsHT32 = checkFile.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE;
                    IsShowApprovalSheet = IsHT32 || checkFile.Settings.FileType == ManagerType.emFileType.emPND_FileType;
                    IsEnableApprovalSheet = IsShowApprovalSheet && checkFile.Settings.FileType != ManagerType.emFileType.emPND_FileType;

                    FileList.Add(checkFile);
                    FileList[FileList.Count - 1].IsSelected = true;
                    IsOpenFile = true;
                    currentfilepath = path;
                    //切換到多文件視圖
                    if (TabSelIndex == 1)
                    {
                        OnTabSelectionChanged();
                    }
                    else
                    {
                        TabSelIndex = 1;         //TabSelIndex會觸發OnTabSelectionChanged
                    }
                    // ScrollTo(1) asks the tab strip to scroll to the end, where the new tab was
                    // appended.
                    if (FileList.Count > 1)
                    {
                        ScrollTo(1);
                    }

                    // An HT32 file with boot memory gets both a status line in the sub-view and a
                    // blocking message box.
                    if (IsHT32 && IC_Manager_Agent.HT32_HasBootMemory(checkFile.mcuInfoNBit))
                    {
                        subBaseSetting.ShowComplexInfo(() => Lang.BootMemoryTip1);
                        MessageBox.Show(Application.Current.MainWindow, Lang.BootMemoryTip1, Lang.Tip);
                    }
                }
                else
                {
                    // The message is first fetched in English only to look for the "Internal
                    // error:" marker; other errors are fetched again with an empty language
                    // argument and shown as text, internal ones are shown as the hex error code.
                    string error = Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(Singleton<IC_Manager_Agent>.Instance.GetLastError(),
                        "English");
                    if (error.IndexOf("Internal error:") == -1)
                    {
                        error = Singleton<Writer_Manager_Agent>.Instance.GetLastErrorMessage(Singleton<IC_Manager_Agent>.Instance.GetLastError(), "");
                        ShowTip(string.Format(Lang.LoadProjectTip1, error), false);
                    }
                    else
                    {
                        ShowTip(string.Format(Lang.LoadProjectTip, Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X")), false);
                    }
                }
            }
        }

        /// <summary>
        /// When loadHistorySetting is true, the history row matching the path (case-insensitive) is
        /// applied to the new model's settings and removed from the list; UpdateSomeInfo puts a
        /// fresh row back when the tab is closed. A second call for the same path therefore finds
        /// no row until then.
        /// </summary>
        public CheckFileInfoModel GetNewCheckFileInfo(string path, MCU_INFO_NBIT sInfo, bool loadHistorySetting)
        {
            CheckFileInfoModel cim = new CheckFileInfoModel(path, sInfo, baseSettingViewModel.Version);
            if (loadHistorySetting)
            {
                ProjectRecentViewModel r = projectRecentViewModel;
                if (r.HistorySettingList != null && r.HistorySettingList.Count > 0)
                {
                    List<string[]> currentList = r.HistorySettingList;
                    int index = Tool.IndexOf(currentList, ss => ss[0].ToLower() == path.ToLower());
                    if (index >= 0)
                    {
                        cim.Settings.HandleHistory(currentList[index]);
                        currentList.RemoveAt(index);
                    }
                }
            }

            return cim;
        }

        /// <summary>
        /// An HT32 .h32 needs valid smart settings stored into the data first; an HT32 .bin is not
        /// written back and goes to Save As. Everything else, HT32 .hex included, is written to its
        /// current path.
        /// </summary>
        public void SaveProject()   //Hex,或Mtp,Otp從新保存,如果是Bin就是另存為
        {
            if (IsHT32)
            {
                string lowerPath = currentfilepath.ToLower();
                if (lowerPath.EndsWith(".h32"))
                {
                    if (CheckSmartSetting2())
                    {
                        SaveSetting();
                    }
                    else
                    {
                        return;
                    }
                }
                else if (lowerPath.EndsWith(".bin"))
                {
                    SaveAsProject();
                    return;
                }
            }
            SaveFile(currentfilepath);
        }

        /// <summary>
        /// Always saves the data of the static McuInfoNBit, that is the selected tab, to whatever
        /// path is given; the Growl tip shows success or the last error code in hex.
        /// </summary>
        private bool SaveFile(string filePath)
        {
            bool bRet = false;
            if (!string.IsNullOrEmpty(filePath))
            {
                bRet = IC_Manager_Agent.SaveFile(ref IC_Manager_Agent.McuInfoNBit.pInfo, filePath);
                int lastError = 0;
                if (!bRet)
                {
                    lastError = Singleton<IC_Manager_Agent>.Instance.GetLastError();
                }
                ShowTip(bRet ? Lang.SaveFileTip1 : string.Format(Lang.SaveFileTip0, lastError.ToString("X")), bRet);
            }
            return bRet;
        }

        /// <summary>
        /// 从新封装提示框
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isSuccess"></param>
        private void ShowTip(string msg, bool isSuccess = true)
        {
            Growl.Clear();
            if (isSuccess)
            {
                Growl.Success(msg);
            }
            else
            {
                Growl.Error(msg);
            }
        }

        /// <summary>
        /// 消息框
        /// </summary>
        /// <param name="strMessage"></param>
        void ShowMessage(string strMessage)
        {
            MessageBox.Show(strMessage);
        }

        /// <summary>
        /// Returns "" when the dialog is cancelled, which every caller treats as abort.
        /// </summary>
        private string OpenSaveFileDialog(string filter, string fileName)
        {
            string newFileName = "";
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = filter;
            dlg.AddExtension = true;
            dlg.RestoreDirectory = true;
            dlg.FileName = fileName;
            if (dlg.ShowDialog() == true)
            {
                newFileName = dlg.FileName;
            }
            return newFileName;
        }

        /// <summary>
        /// Offers the current extension plus the allowed conversions: HT32 hex can also go to h32,
        /// HT32 bin only to hex or h32, HT8 mtp or otp also to hex. The suggested name puts "-read"
        /// before the extension, e.g. C:\p\a.hex becomes C:\p\a-read.hex. After saving under a new
        /// name, an HT32 file saved as h32 can be reopened with its history copied; other saves
        /// replace the current tab with the saved file, except HT8 hex output, which is only
        /// written.
        /// </summary>
        public void SaveAsProject() //如果是Bin文件則進行轉換保存為H32
        {
            if (IsHT32 && currentfilepath.ToLower().EndsWith(".h32"))
            {
                if (CheckSmartSetting2())
                {
                    SaveSetting();
                }
                else
                {
                    return;
                }
            }
            int index = currentfilepath.LastIndexOf('.');
            string extension = currentfilepath.Substring(index + 1).Trim();
            bool bIsSaveAsH32 = false;
            bool bIsHT8hex = false;
            // For extension "mtp" the starting filter is "MTP(*.mtp)|*.mtp".
            string filter = string.Format("{0}(*.{1})|*.{1}", extension.ToUpper(), extension.ToLower());
            if (IsHT32)
            {
                if (extension.ToLower() == "hex")
                {
                    filter += "|H32(*.h32)|*.h32";
                    bIsSaveAsH32 = true;
                }
                else if (extension.ToLower() == "bin")
                {
                    filter = "HEX(*.hex)|*.hex|H32(*.h32)|*.h32";
                    bIsSaveAsH32 = true;
                    extension = "HEX";
                }
            }
            else if (extension.ToLower() == "mtp" || extension.ToLower() == "otp")
            {
                filter += "|HEX(*.hex)|*.hex";
            }

            string newFileName = OpenSaveFileDialog(filter, currentfilepath.Substring(0, index) + "-read." + extension);
            if (!string.IsNullOrEmpty(newFileName))
            {
                // Choosing .h32 stores the smart settings into the data before SaveFile, as
                // SaveProject does.
                if (bIsSaveAsH32 && newFileName.ToLower().EndsWith(".h32"))
                {
                    if (CheckSmartSetting2())
                    {
                        SaveSetting();
                    }
                    else
                    {
                        return;
                    }
                }

                // HT8 hex output is written but the tab is not switched to it.
                if (!IsHT32 && newFileName.ToLower().EndsWith(".hex"))
                {
                    bIsHT8hex = true;
                }
                if (SaveFile(newFileName))
                {
                    if (!bIsHT8hex && currentfilepath != newFileName)
                    {
                        if (bIsSaveAsH32 && newFileName.ToLower().EndsWith(".h32"))
                        {
                            if (MessageBox.Show(Application.Current.MainWindow, string.Format(Lang.SaveFileTip2, newFileName),
                                    Lang.Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                CopyHistorySetting(currentfilepath, newFileName);
                                LoadProject(ProjectAction.Open, newFileName);
                            }
                        }
                        else
                        {
                            // If the target is already open in another tab, only a warning is
                            // shown; that tab keeps its in-memory data.
                            index = Tool.IndexOf(FileList, m => m.FilePath.Equals(newFileName, StringComparison.OrdinalIgnoreCase));
                            if (index >= 0)
                            {
                                Growl.WarningGlobal("The file is already open,but it was overwritten by 'Save as'");
                            }
                            else
                            {
                                index = Tool.IndexOf(FileList, m => m.FilePath.Equals(currentfilepath, StringComparison.OrdinalIgnoreCase));
                                if (index >= 0)
                                {
                                    CheckFileInfoModel checkM = FileList[index];
                                    MCU_INFO_NBIT nbitInfo = new MCU_INFO_NBIT();
                                    nbitInfo.mcuName = checkM.mcuInfoNBit.mcuName;
                                    // The saved file is reopened from disk under the same MCU name
                                    // so the new tab shows what was written.
                                    nbitInfo.pInfo = IC_Manager_Agent.OpenFile(newFileName, ref nbitInfo.mcuName, ref nbitInfo.bodyIndexInDriver);
                                    if (nbitInfo.pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE &&
                                        nbitInfo.pInfo.MCU_Info != IntPtr.Zero)
                                    {
                                        // History is copied before GetNewCheckFileInfo so the new
                                        // tab takes the old file's writer options under the new
                                        // path.
                                        CopyHistorySetting(currentfilepath, newFileName);
                                        CheckFileInfoModel checkFile = GetNewCheckFileInfo(newFileName, nbitInfo, true);   //獲取文件基礎讀取信息
                                        checkFile.subBaseSetting.UpdateMCUInfo();
                                        IC_Manager_Agent.McuInfoNBit = checkFile.mcuInfoNBit;
                                        subBaseSetting = checkFile.subBaseSetting;
                                        Settings = checkFile.Settings;
                                        // The old tab is closed with its history saved; its row
                                        // was already refreshed and copied above.
                                        CloseFile(checkM, true);
                                        FileList.RemoveAt(index);   //得到舊的移除
                                        // The new model is selected and added, then OnTabChecked
                                        // makes it the current file and shows it.
                                        checkFile.IsSelected = true; // IsSelected為true才會刷新界面
                                        FileList.Add(checkFile);
                                        OnTabChecked(checkFile);   // sets currentfilepath = newFileName
                                        GC.Collect();
                                        projectRecentViewModel.SaveRecentFiles(ProjectAction.Open, newFileName, IC_Manager_Agent.McuInfoNBit.mcuName,
                                            true);
                                    }
                                    else
                                    {
                                        ShowTip(string.Format(Lang.LoadProjectTip, Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X")),
                                            false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 該函數是當另存為時復制源文件的歷史設置到目的文件
        /// </summary>
        /// <param name="src"></param>
        /// <param name="des"></param>
        /// <returns></returns>
        private int CopyHistorySetting(string src, string des)
        {
            if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(des)) return -1;
            int nret = -1;
            int index = Tool.IndexOf(FileList, m => m.FilePath.Equals(src, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                string[] current = UpdateSomeInfo(projectRecentViewModel.HistorySettingList, FileList[index]);
                if (current != null && current.Length > 0)
                {
                    current[0] = des;
                    List<string[]> tempList = projectRecentViewModel.HistorySettingList;
                    nret = Tool.IndexOf(tempList, arr => arr != null && arr.Length > 0 && arr[0].Equals(des, StringComparison.OrdinalIgnoreCase));
                    if (nret >= 0)
                    {
                        projectRecentViewModel.HistorySettingList[nret] = current;
                    }
                    else
                    {
                        nret = 0;
                        projectRecentViewModel.HistorySettingList.Insert(0, current);
                    }
                }
            }
            return nret;
        }

        /// <summary>
        /// Used after smart settings are saved for an HT32 hex or bin file: writes an .h32 and, if
        /// the user agrees, copies the history and opens it as a tab. Other files are left alone.
        /// </summary>
        private void SaveAsProjectToh32InSmartSetting()
        {
            string lowerPath = currentfilepath.ToLower();
            if (IsHT32)
            {
                if (lowerPath.EndsWith(".hex") || lowerPath.EndsWith(".bin"))
                {
                    string filter = "H32(*.h32)|*.h32";
                    int index = currentfilepath.LastIndexOf('.');
                    string newFileName = OpenSaveFileDialog(filter, currentfilepath.Substring(0, index) + "-read.h32");
                    bool bLoadH32 = false;
                    if (!string.IsNullOrEmpty(newFileName))
                    {
                        if (SaveFile(newFileName))
                        {
                            if (currentfilepath != newFileName && MessageBox.Show(Application.Current.MainWindow, string.Format(Lang.SaveFileTip2, newFileName), Lang.Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                bLoadH32 = true;
                            }
                        }
                    }

                    if (bLoadH32)
                    {
                        CopyHistorySetting(currentfilepath, newFileName);
                        LoadProject(ProjectAction.Open, newFileName);
                    }
                }
            }
        }

        /// <summary>
        /// 簡單快安LCM參數設置
        /// </summary>
        public void SimplyLCMSetting()
        {
            dynamic settings = new ExpandoObject();
            settings.Title = "簡易LCM設定";
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            if (windowManager.ShowDialog(new SimplyLCMViewModel(), null, settings) == true)
            {

            }
        }

        /// <summary>
        /// Only for 8-bit data. When Settings.HasUserCode is 1 and the chip supports an identify
        /// code, the dialog edits it as ASCII in the fixed UserCode byte array; when HasUserCode is
        /// off but an identify code is stored, the code is wiped. Each change is written back with
        /// UpdateMcuInfo and the tab is marked as not downloaded.
        /// </summary>
        public void UserCodeSetting()
        {
            object pInfo = null;
            if (IC_Manager_Agent.GetMcuInfo(IC_Manager_Agent.McuInfoNBit.pInfo, ref pInfo))
            {
                if (pInfo != null)
                {
                    if (IC_Manager_Agent.McuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                    {
                        MCU_INFO_8BIT.MCU_Info_8Bit pInfo_8 = (MCU_INFO_8BIT.MCU_Info_8Bit)pInfo;
                        if (Settings.HasUserCode == 1)  //使用User code
                        {
                            if (pInfo_8.OptionalItems.SupportIdentifyCode) //只有识别码执行这个功能
                            {
                                dynamic settings = new ExpandoObject();
                                settings.Title = Lang.UserCode;
                                settings.Owner = WindowEx.GetTopWindow();
                                settings.ShowInTaskbar = false;
                                UserIdentifyCodeViewModel model = new UserIdentifyCodeViewModel();
                                int index = Syvadex.Util.Tool.IndexOf(pInfo_8.OptionInfo.UserCode, b => b == 0);
                                //从值数组内查找'\0'->因为值的修改时需要用函数,不然会造成堆栈异常,一般字符串都是指结尾是'\0',如果没有找到默认获得整个值
                                string prevIDCode = "";
                                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                                // A zero in byte 0 means an empty code and nothing is decoded;
                                // with no zero byte the whole array is decoded. Example: bytes
                                // 'A','B',0,… give index 2 and prevIDCode "AB".
                                if (index > 0 || index < 0)
                                {
                                    try
                                    {
                                        prevIDCode = asciiEncoding.GetString(pInfo_8.OptionInfo.UserCode, 0, index < 0 ? pInfo_8.OptionInfo.UserCode.Length : index);
                                    }
                                    catch (Exception ex)
                                    {
                                        App.SaveLog(ex.StackTrace, true);
                                    }
                                }
                                if (pInfo_8.OptionInfo.UserCodeType == MCU_INFO_8BIT.emUserCodeType.emIdentifyCode && !String.IsNullOrEmpty(prevIDCode))
                                {
                                    model.IdentifyCode = prevIDCode;   //识别码
                                }

                                if (windowManager.ShowDialog(model, null, settings) == true)
                                {
                                    pInfo_8.OptionInfo.UserCodeType = MCU_INFO_8BIT.emUserCodeType.emIdentifyCode;
                                    try
                                    {
                                        byte[] tempBytes = asciiEncoding.GetBytes(model.IdentifyCode.Trim());
                                        Array.Clear(pInfo_8.OptionInfo.UserCode, 0, pInfo_8.OptionInfo.UserCode.Length);
                                        // Input longer than the array is cut to the array length,
                                        // and shorter input leaves the rest zero from the Clear
                                        // above; "XY" in an 8-byte array gives 'X','Y' and six
                                        // zeros.
                                        Array.Copy(tempBytes, 0, pInfo_8.OptionInfo.UserCode, 0, tempBytes.Length > pInfo_8.OptionInfo.UserCode.Length ? pInfo_8.OptionInfo.UserCode.Length : tempBytes.Length);
                                    }
                                    catch (Exception ex)
                                    {
                                        App.SaveLog(ex.StackTrace, true);
                                    }
                                    IC_Manager_Agent.UpdateMcuInfo(ref IC_Manager_Agent.McuInfoNBit.pInfo, ref pInfo_8, true);
                                }
                                else if (pInfo_8.OptionInfo.UserCodeType != MCU_INFO_8BIT.emUserCodeType.emIdentifyCode) //原来的不是識別碼
                                {
                                    // Cancelling when no identify code was stored turns
                                    // HasUserCode off again so the option does not stay on without
                                    // a code.
                                    Settings.HasUserCode = 0;
                                }
                            }
                        }
                        else if (pInfo_8.OptionInfo.UserCodeType == MCU_INFO_8BIT.emUserCodeType.emIdentifyCode)
                        {
                            // HasUserCode is off but an identify code is still stored, so both its
                            // type and its bytes are cleared.
                            pInfo_8.OptionInfo.UserCodeType = MCU_INFO_8BIT.emUserCodeType.emNoneUserCodeType;
                            Array.Clear(pInfo_8.OptionInfo.UserCode, 0, pInfo_8.OptionInfo.UserCode.Length);
                            IC_Manager_Agent.UpdateMcuInfo(ref IC_Manager_Agent.McuInfoNBit.pInfo, ref pInfo_8, true);
                        }
                        Settings.HasDownload = false;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the buzzer index differs from the last one applied, and clears
        /// HasDownload only when Settings.BuzzerSelectChange reports a change.
        /// </summary>
        public void BuzzerSelectChange()
        {
            if (Settings != null)
            {
                if (Settings.lasBuzzerSelectIndex != Settings.BuzzerSelectIndex)
                {
                    if (Settings.BuzzerSelectChange())  //暫時隻有HT32用得到
                    {
                        Settings.HasDownload = false;
                    }
                }
            }
        }

        /// <summary>
        /// 修改Program文件
        /// </summary>
        public void ModifyProgramFile()
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            // Closes the advanced-settings popup through the event aggregator before the editor
            // opens.
            eventAggregator?.PublishOnUIThreadAsync(new MyActionMessage { sAction = "closePopup", sMessage = "advancedSettingPopup" });

            if (subBaseSetting != null)
            {
                subBaseSetting.ModifyProgramFile(windowManager);
            }
        }

        /// <summary>
        /// 讀取鎖定IC時信息
        /// </summary>
        public void ReadLockICInfo()
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator?.PublishOnUIThreadAsync(new MyActionMessage { sAction = "closePopup", sMessage = "advancedSettingPopup" });

            if (subBaseSetting != null)
            {
                // Settings not yet downloaded must pass the smart-setting check first; if it fails
                // and asks for it, screen 2 is shown through ViewIndex without changing
                // TabSelIndex.
                if (!Settings.HasDownload)
                {
                    bool bGotoSmart = false;
                    if (!subBaseSetting.CheckSmartSettingAndSaveBeforeExecuteAction(out bGotoSmart))
                    {
                        if (bGotoSmart)
                        {
                            ViewIndex = 2;
                            OnTabSelectionChanged();
                        }
                        return;
                    }
                }
                subBaseSetting.OpenReadLockICInfoView();
            }
        }


        /// <summary>
        /// Static so it can run for any file's sub-settings. Runs the writer's ReadWriterFlash
        /// action on a worker thread behind the main busy overlay; on success it opens the document
        /// manager on the UI thread, but only when the sub-view uses file positions and the same
        /// writer is still selected. The writer agent's IsBusy flag is reset here once the call
        /// returns.
        /// </summary>
        public static void OpenDocumentManageView(ConductorViewModelBase sub)
        {
            if (sub == null)
            {
                return;
            }

            WriterInfoModel device = sub.GetSelectWriter();
            if (device != null && !string.IsNullOrEmpty(device.Name))
            {
                if (!Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                {
                    ManagerType.WriterInformationStruct deviceStruct = device.writerStruct;
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    IsExecutingAction = true;
                    try
                    {
                        Task.Factory.StartNew(() =>
                        {
                            int nret = -1;
                            string outStr = "";
                            nret = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref deviceStruct, "ReadWriterFlash", "MessageSimpleMode=True", out outStr);
                            Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                            sub.UpdateWriterInfo(true, false);
                            MainViewModel.mainView.BusyHelper.IsBusy = false;
                            IsExecutingAction = false;
                            if (nret == -1) //調用DLL失敗
                            {
                                sub.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                            }
                            else if (nret == 0) //成功
                            {
                                if (sub.HasFilePos)
                                {
                                    if (sub.CurrentDeviceName == device.Name)
                                    {
                                        Execute.OnUIThreadAsync(async () =>
                                        {
                                            dynamic settings = new ExpandoObject();
                                            settings.Owner = WindowEx.GetTopWindow();
                                            settings.ShowInTaskbar = false;
                                            settings.Title = "";

                                            DocumentManageViewModel model = new DocumentManageViewModel();
                                            ManagerType.DeviceEnumType deviceType = device.writerStruct.DeviceType;
                                            // The document manager works in 8-bit mode only for
                                            // these two device types.
                                            model.IsHT8 = deviceType == ManagerType.DeviceEnumType.em_eWriterPro2_8 ||
                                                          deviceType == ManagerType.DeviceEnumType.em_GangWriter00_8;
                                            model.init(sub, outStr, device.Name);
                                            IoC.Get<IWindowManager>().ShowDialog(model, null, settings);
                                        });
                                    }
                                }
                            }
                            else if (nret == 66069 || nret == 66070 || nret == 66580) //66069 63#59 模板文件未設置 ||66070 档案夹选择错误 || 66580 INI文件存在，但内容中关于当前文件的写器类型与当前写器类型不匹配
                            {
                                Execute.OnUIThreadAsync(async () => { MessageBox.Show(Application.Current.MainWindow, Lang.DocManageTip0, Lang.Tip); });
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Only a failure to start the task ends up here; exceptions thrown inside
                        // the task do not reach this block.
                        MainViewModel.mainView.BusyHelper.IsBusy = false;
                        IsExecutingAction = false;
                        Console.WriteLine("ExecuteActionEx-->" + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// The current file must exist on disk; 8-bit data goes to the external option viewer and
        /// 32-bit data to the approval-sheet plugin.
        /// </summary>
        public void ExecuteOptionViewer()
        {
            if (!string.IsNullOrEmpty(currentfilepath) && File.Exists(currentfilepath))
            {
                if (IC_Manager_Agent.McuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    OpenHT8OptionViewer();
                }
                else if (IC_Manager_Agent.McuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    OpenHT32ApprovalSheet();
                }
            }
        }

        /// <summary>
        /// Fills the cache from two Tool.GetSoftwareMap lookups (the boolean differs per pass),
        /// keeping only installs whose BIN folder holds the viewer executable; a key is cut to
        /// start at the IDE name when that name appears after position 0. Keys are sorted and the
        /// last is preselected: with one install it starts at once, with several a picker is shown
        /// and cancelling aborts.
        /// </summary>
        private void OpenHT8OptionViewer()
        {
            if (optionViewerMap == null || optionViewerMap.Count == 0)
            {
                optionViewerMap = new Dictionary<string, string>();
                for (int i = 0; i < 2; i++)
                {
                    Dictionary<string, string> temp = Tool.GetSoftwareMap("Alrorix HT-IDE3000", i == 0);
                    if (temp.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> keyValuePair in temp)
                        {
                            string filePath = keyValuePair.Value;
                            if (!filePath.EndsWith(@"\"))
                            {
                                filePath += @"\";
                            }
                            filePath += @"BIN\Option Viewer.exe";
                            if (File.Exists(filePath))
                            {
                                string key = keyValuePair.Key;
                                int index = keyValuePair.Key.IndexOf("HT-IDE3000");
                                if (index > 0)
                                {
                                    key = keyValuePair.Key.Substring(index);
                                }
                                optionViewerMap.Add(key, filePath);
                            }
                        }
                    }
                }
            }

            if (optionViewerMap.Count > 0)
            {
                List<string> ss = optionViewerMap.Keys.ToList();
                ss.Sort();
                int selectIndex = ss.Count - 1;
                if (ss.Count > 1)
                {
                    dynamic settings = new ExpandoObject();
                    settings.Title = Lang.OptionViewer;
                    settings.Owner = WindowEx.GetTopWindow();
                    settings.ShowInTaskbar = false;
                    IDESelectViewModel model = new IDESelectViewModel();
                    model.IDEList = ss;
                    model.IDEIndex = selectIndex;
                    if (windowManager.ShowDialog(model, null, settings) == true)
                    {
                        selectIndex = model.IDEIndex;
                    }
                    else
                    {
                        selectIndex = -1;
                    }
                }

                if (selectIndex >= 0 && selectIndex < ss.Count)
                {
                    try
                    {
                        Process aprogram = new Process();
                        aprogram.StartInfo.FileName = optionViewerMap[ss[selectIndex]];
                        // The path is quoted so spaces in it stay one argument.
                        aprogram.StartInfo.Arguments = "\"" + currentfilepath + "\"";
                        aprogram.Start();
                    }
                    catch (Exception e)
                    {
                        optionViewerMap.Clear();
                        Console.WriteLine(e.StackTrace);
                    }
                }
            }
            else
            {
                MessageBox.Show("请先安装HT-IDE3000!");
            }
        }

        private void OpenHT32ApprovalSheet()
        {
            try
            {
                string fileExtension = Path.GetExtension(currentfilepath).ToLower();
                // The plugin accepts only saved .h32 files; its arguments are the quoted path, a
                // fixed product tag and the software version.
                if (fileExtension != ".h32")
                {
                    MessageBox.Show(Lang.SaveAsH32, Lang.Warning);
                    return;
                }

                string filePath = AppDomain.CurrentDomain.BaseDirectory + @"Plugins\ApprovalSheet\ApprovalSheet.exe";
                if (!File.Exists(filePath))
                {
                    MessageBox.Show(Lang.ApprovalSheetNotFound, Lang.Warning);
                    return;
                }
                Process aprogram = new Process();
                aprogram.StartInfo.FileName = filePath;
                string arguments = "\"" + currentfilepath + "\" HOPE5000 " + BaseSettingViewModel.SW_Version;
                aprogram.StartInfo.Arguments = arguments;
                aprogram.Start();
            }
            catch (Exception e)
            {
                optionViewerMap.Clear();
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// 關於頁面
        /// </summary>
        public void ShowAbout()
        {
            dynamic settings = new ExpandoObject();
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            AboutViewModel model = new AboutViewModel();
            model.Version = baseSettingViewModel.Version;
            model.Build = baseSettingViewModel.Build;
            model.SW_Type = baseSettingViewModel.SW_Type;
            // Writer fields are filled only when a file is open; an empty FW version is shown as
            // "".
            if (subBaseSetting != null)
            {
                ConductorViewModelBase scVM = subBaseSetting;
                model.FWVersion = scVM != null ? scVM.FW : "";
                if (string.IsNullOrEmpty(model.FWVersion)) model.FWVersion = "";
                model.DriverVersion = scVM.DRV;

                model.WriterID = scVM.WriterIDStr;
            }

            if (windowManager.ShowDialog(model, null, settings) == true)
            {

            }
        }



        /// <summary>
        /// Looks up the document name in AppData\INI\Config.ini under section "Doc", or
        /// "DocCommandLine" when whichDoc is 1, keyed by culture name with English as fallback;
        /// culture zh-TW and whichDoc 1 read key "zh-TW" from [DocCommandLine]. The file is opened
        /// through the shell only if it exists.
        /// </summary>
        public void ShowUserManual(int whichDoc)
        {
            string selPath = AppDomain.CurrentDomain.BaseDirectory + @"AppData\";
            int index = LangList.IndexOf(LocalizeDictionary.Instance.Culture.Name);
            if (index < 0)
            {
                index = LangList.Count - 1;
            }
            string filePath = "";
            if (index >= 0)
            {
                IniFile iniUtil = new IniFile(selPath + @"INI\Config.ini", false);
                string section = "Doc";
                if (whichDoc == 1)
                {
                    section += "CommandLine";
                }
                string s = iniUtil.IniReadvalue(section, LangList[index]);
                if (!string.IsNullOrEmpty(s))
                {
                    filePath = selPath + @"Doc\" + s;
                }
            }

            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                App.ShellExecute(IntPtr.Zero, null, filePath, null, null, 1);
            }
        }

        /// <summary>
        /// 選擇IC,onlyHT32為true時只列出HT32的IC
        /// </summary>
        /// <param name="onlyHT32"></param>
        /// <returns></returns>
        public string SelectIC(bool onlyHT32)
        {
            string mcuName = "";
            List<string> currentIC = new List<string>();
            if (onlyHT32)
            {
                currentIC = IC_Manager_Agent.HT32_GetHT32IC(projectRecentViewModel.RecentICList);
            }

            dynamic settings = new ExpandoObject();
            settings.Title = Lang.SelectIC;
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            SelectICViewModel selectICModel = new SelectICViewModel(onlyHT32);
            selectICModel.ItemsViewRec = onlyHT32 ? currentIC : projectRecentViewModel.RecentICList;
            if (IoC.Get<IWindowManager>().ShowDialog(selectICModel, null, settings) == true)
            {
                mcuName = selectICModel.SelectIC;
            }
            return mcuName;
        }

        public void OpenSelectIC()
        {
            // Starts a new project from an IC of any type.
            string mcuName = SelectIC(false);
            if (!string.IsNullOrEmpty(mcuName))
            {
                LoadProject(ProjectAction.New, mcuName);
            }
        }
        #endregion

        #region ==============下面是響應ConductorViewModelBase事件====================

        public void OpenInternalFunction()
        {
            if (subBaseSetting != null)
            {
                subBaseSetting.OpenInternalFunction(windowManager);
            }
        }

        public void OpenExternalFunction()
        {
            if (subBaseSetting != null)
            {
                subBaseSetting.OpenExternalFunction(windowManager);
            }
        }

        /// <summary>
        /// These wrappers pass bDownloadFlag true, so ExecuteAction runs the smart-setting check
        /// first when the settings are not downloaded and screen 1 is showing.
        /// </summary>
        public void Program() //寫入
        {
            ExecuteAction("Program", true);
        }

        public void Erase()
        {
            ExecuteAction("Erase", true);
        }

        public void Blank()
        {
            ExecuteAction("Blank", true);
        }

        public void Verify()
        {
            ExecuteAction("Verify", true);
        }

        public void Lock()
        {
            ExecuteAction("Lock", true);
        }

        public void Read()
        {
            ExecuteAction("Read", true);
        }

        public void ResetWriterFlash()
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator?.PublishOnUIThreadAsync(new MyActionMessage { sAction = "closePopup", sMessage = "writerPopup" });
            // Needs an open file, since Settings and subBaseSetting are used here without null
            // checks. The tab is marked not downloaded and refreshed before the writer is looked
            // up.
            Settings.HasDownload = false;
            subBaseSetting.OnTabChecked();
            WriterInfoModel device = subBaseSetting.GetSelectWriter();
            if (device != null && !string.IsNullOrEmpty(device.Name))
            {
                if (!Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                {
                    var deviceStruct = device.writerStruct;
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    subBaseSetting.OperationTime = "";
                    IsExecutingAction = true;
                    try
                    {
                        // Elapsed time is shown to two decimals in seconds, e.g. 1534 ms becomes
                        // "1.53s"; nothing runs when the writer agent is busy or no named writer
                        // is selected.
                        Task.Factory.StartNew(() =>
                        {
                            Stopwatch sw = Stopwatch.StartNew();
                            int nret = -1;
                            string outStr = "";
                            nret = Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref deviceStruct, "ResetWriterFlash", "", out outStr);          
                            Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                            subBaseSetting.UpdateWriterInfo(true, false);
                            if (nret == -1) //調用DLL失敗
                            {
                                subBaseSetting.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                            }
                            MainViewModel.mainView.BusyHelper.IsBusy = false;
                            sw.Stop();
                            double s = sw.ElapsedMilliseconds / 1000.0;
                            subBaseSetting.OperationTime = String.Format("{0}s", s.ToString("F2"));
                            IsExecutingAction = false;
                        });
                    }
                    catch (Exception ex)
                    {
                        MainViewModel.mainView.BusyHelper.IsBusy = false;
                        IsExecutingAction = false;
                        Console.WriteLine("ExecuteActionEx-->" + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Two-stage firmware update: the agent is first put in version-check-only mode and
        /// WMD_UpdateFirmware reports whether an update applies, which picks the prompt text. Yes
        /// turns check-only mode off and, if that succeeds, the real update runs on a worker
        /// thread; No ends here.
        /// </summary>
        public void UpdateFW()
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator?.PublishOnUIThreadAsync(new MyActionMessage { sAction = "closePopup", sMessage = "writerPopup" });
            Settings.HasDownload = false;
            subBaseSetting.OnTabChecked();
            WriterInfoModel device = subBaseSetting.GetSelectWriter();
            if (device != null && !string.IsNullOrEmpty(device.Name))
            {
                if (!Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                {
                    var deviceStruct = device.writerStruct;
                    bool bRet = false;
                    IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref IC_Manager_Agent.McuInfoNBit.pInfo, true); //只查FirmwareVersion

                    int res =  Writer_Manager_Agent.WMD_UpdateFirmware(ref deviceStruct, ref IC_Manager_Agent.McuInfoNBit.pInfo);
                    // The reset-and-update warning code selects its own prompt; any other result
                    // uses the general one.
                    bool kApplyFW = res == ErrorCode.SW_WARNING_RESET_AND_UPDATE_FIRMWARE;
                    if (MessageBox.Show(Application.Current.MainWindow,
                            kApplyFW ? Lang.UpdateFWTip5 : Lang.UpdateFWTip2, Lang.UpdateFW, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        bRet = IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref IC_Manager_Agent.McuInfoNBit.pInfo, false);
                    }
                    if (bRet)
                    {
                        if ((deviceStruct.DeviceType == ManagerType.DeviceEnumType.em_eWriterPro))
                        {
                            Settings.HasDownload = false;
                        }

                        mainViewModel.BusyHelper.IsBusy = true;
                        mainViewModel.BusyHelper.BusyText = "";
                        subBaseSetting.OperationTime = "";
                        try
                        {
                            Task.Factory.StartNew(() =>
                            {
                                Stopwatch sw = Stopwatch.StartNew();
                                int nret = -1;
                                bool b = true;
                                if (b)
                                {
                                    nret = Singleton<Writer_Manager_Agent>.Instance.UpdateFirmware(IC_Manager_Agent.McuInfoNBit.pInfo, deviceStruct);
                                    if (nret == -1) //調用DLL失敗
                                    {
                                        subBaseSetting.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                                    }
                                    else if (nret > 0)  //無法下載
                                    {
                                        // A positive code is a writer error shown through
                                        // ShowComplexInfo, -1 means the library call itself
                                        // failed, and 0 is success.
                                        subBaseSetting.ShowComplexInfo(nret);
                                    }
                                    else //成功
                                    {
                                    }
                                }
                                Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                                subBaseSetting.UpdateWriterInfo(true, false);
                                mainViewModel.BusyHelper.IsBusy = false;
                                sw.Stop();
                                double s = sw.ElapsedMilliseconds / 1000.0;
                                subBaseSetting.OperationTime = String.Format("{0}s", s.ToString("F2"));
                            });
                        }
                        catch (Exception ex)
                        {
                            Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                            mainViewModel.BusyHelper.IsBusy = false;
                            Console.WriteLine("UpdateFW-->" + ex.StackTrace);
                        }
                    }
                }
            }
        }


        public GroupWriterViewModel GroupWriterView { get; private set; }


        /// <summary>
        /// The static open flag keeps a second dialog from opening while one is up. The newest
        /// firmware version comes from the last file name in GroupWriter.GetFWFileList: text after
        /// the last backslash, then after the first underscore, then before the last dot, so
        /// "...\fw_1.2.3.bin" gives "1.2.3". A name missing any of these parts leaves
        /// NewestFWFileVersion unset.
        /// </summary>
        public void UpdateGroupWriterFW()
        {
            if (GroupWriterViewModel.GroupWriterViewIsOpen)
            {
                return;
            }
            GroupWriterViewModel.GroupWriterViewIsOpen = true;
            dynamic settings = new ExpandoObject();
            settings.Title = Lang.UpdateBaseBoardFW;
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            var tempw = new GroupWriterViewModel();

            //從g_Path拿取最新的firmware文件名字
            List<string> firmwarePath = GroupWriter.GetFWFileList();
            if (firmwarePath.Count > 0)
            {
                string temp = firmwarePath[firmwarePath.Count - 1];
                int index = temp.LastIndexOf("\\");
                if (index > 0)
                {
                    string secondStr = temp.Substring(index + 1);
                    index = secondStr.IndexOf("_");
                    if (index > 0)
                    {
                        string thridStr = secondStr.Substring(index + 1);
                        index = thridStr.LastIndexOf(".");
                        if (index > 0)
                        {
                            tempw.NewestFWFileVersion = thridStr.Substring(0, index);
                        }
                    }
                }                
            }

            tempw.UpdateWriter();
            GroupWriterView = tempw;
            if (windowManager.ShowDialog(tempw, null, settings) == true)
            {

            }
            // Cleared after the modal dialog returns, so GroupWriterView is set only while the
            // dialog is up.
            GroupWriterView = null;
            GroupWriterViewModel.GroupWriterViewIsOpen = false;
        }

        /// <summary>
        /// 更新其他设备固件
        /// </summary>
        public OtherWriterViewModel OtherWriterView { get; private set; }

        /// <summary>
        /// 更新其他设备固件
        /// </summary>
        public void UpdateOtherWriterFW()
        {
            // The dialog is shown only when the scan found writers; either way the result goes
            // into HasOtherWriterConnect and the main view's writer cache (null when none), then
            // UpdateWriterInfo is broadcast from a worker thread.
            if (OtherWriterViewModel.OtherWriterViewIsOpen)
            {
                return;
            }

            OtherWriterViewModel.OtherWriterViewIsOpen = true;

            dynamic settings = new ExpandoObject();
            settings.Title = Lang.UpdateOtherDeviceFW;
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            OtherWriterViewModel svm = new OtherWriterViewModel();

            svm.useHT32 = HasOpen32BitFile();

            svm.UpdateWriter();

            OtherWriterView = svm;
            bool hasWriter = svm.WriterList != null && svm.WriterList.Count > 0;
            if (hasWriter)
            {
                windowManager.ShowDialog(svm, null, settings);
            }

            HasOtherWriterConnect = hasWriter;

            //把所有比对过的writer丢到Cache
            mainViewModel.OtherWriterCache = hasWriter ? svm.WriterList.ToList() : null;

            svm.WriterList = null;
            OtherWriterView = null;
            OtherWriterViewModel.OtherWriterViewIsOpen = false;

            Task.Factory.StartNew(() =>
            {
                IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new MyActionMessage { sAction = "UpdateWriterInfo", sMessage = null });
            });
        }

        /// <summary>
        /// Whether any open tab holds a 32-bit project.
        /// </summary>
        private bool HasOpen32BitFile()
        {
            // The result is handed to the firmware dialogs as useHT32.
            if (FileList != null && FileList.Count > 0)
            {
                foreach (CheckFileInfoModel item in FileList)
                {
                    if (item.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region Updatefirmware
        public InternalUpdateFwViewModel InternalUpdateFwView { get; private set; }

        public void OpenInternalUpdateFW()
        {
            // Same single-instance pattern as the other firmware dialogs; the static flag is reset
            // after the modal dialog closes.
            if (InternalUpdateFwViewModel.InternalUpdateFwViewIsOpen)
            {
                return;
            }
            InternalUpdateFwViewModel.InternalUpdateFwViewIsOpen = true;

            dynamic settings = new ExpandoObject();
            settings.Title = Lang.UpdateFW;
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            var svm = new InternalUpdateFwViewModel();

            svm.useHT32 = HasOpen32BitFile();

            svm.UpdateWriter();
            InternalUpdateFwView = svm;
            windowManager.ShowDialog(svm, null, settings);

            svm.WriterList = null;

            InternalUpdateFwView = null;
            InternalUpdateFwViewModel.InternalUpdateFwViewIsOpen = false;
        }
        #endregion

        /// <summary>
        /// The smart-setting check runs only for download actions on screen 1 when the settings are
        /// not downloaded and the sub-view says it is needed; if it fails and asks for it,
        /// TabSelIndex 2 brings up the smart-setting screen and the action is dropped. Settings
        /// must be non-null whenever bDownloadFlag is true.
        /// </summary>
        private void ExecuteAction(string strAction, bool bDownloadFlag = false)    //Program,Read等
        {
            if (subBaseSetting != null)
            {
                if (bDownloadFlag && !Settings.HasDownload && TabSelIndex == 1)
                {
                    if (subBaseSetting.IsNeedCheckSmartSetting())
                    {
                        bool bGotoSmart = false;
                        if (!subBaseSetting.CheckSmartSettingAndSaveBeforeExecuteAction(out bGotoSmart))
                        {
                            if (bGotoSmart)
                            {
                                TabSelIndex = 2;
                            }
                            return;
                        }
                    }
                }
                subBaseSetting.ExecuteAction(strAction, bDownloadFlag);
            }
        }
        #endregion

        /// <summary>
        /// 关闭一个文件(释放一些资源/刷新历史记录记录)
        /// </summary>
        /// <param name="checkM"></param>
        public void CloseFile(CheckFileInfoModel checkM, bool isSaveHistoryWriterSetting = true)
        {
            if (checkM != null)
            {
                UpdateSomeInfo(projectRecentViewModel.HistorySettingList, checkM);  //刷新最近打開的文件的Option
                if (isSaveHistoryWriterSetting)
                {
                    ProjectRecentViewModel.SaveHistoryWriterSetting(projectRecentViewModel.HistoryWriterSettingXmlPath,
                        projectRecentViewModel.HistorySettingList);     //保存设定
                }

                IC_Manager_Agent.ReleaseData(ref checkM.mcuInfoNBit.pInfo);
                checkM.subBaseSetting.Unsubscribe();
                if (checkM.subBaseSetting.IsActive)
                {
                    baseSettingViewModel.DeactivateItemAsync(checkM.subBaseSetting, true);
                }
                baseSettingViewModel.Items.Remove(checkM.subBaseSetting);
                checkM.Clear();
            }
        }

        #region  ==============文件的頁面切換==============

        /// <summary>
        /// The last tab can't be closed. When the closed tab was selected, the tab now at its index
        /// is selected, or the new last tab when it was last: with tabs A, B, C, closing selected B
        /// selects C, and closing selected C selects B.
        /// </summary>
        public void OnTabClose(object obj) //多文件界面修改成多文件關閉
        {
            if (FileList.Count <= 1) return; //留一个
            CheckFileInfoModel checkM = obj as CheckFileInfoModel;
            int index = -1;
            bool bSelect = false;
            if (checkM != null)
            {
                // Looked up by Id, not path, so exactly this model is removed.
                index = Tool.IndexOf(FileList, m => m.Id.Equals(checkM.Id));
                bSelect = checkM.IsSelected;
            }

            CloseFile(checkM);
            bool bRemove = index >= 0;
            if (bRemove)
            {
                FileList.RemoveAt(index);       //需要移除自己
            }
            GC.Collect();
            if (bRemove)
            {
                if (bSelect) //关闭正在操作无素的文件
                {
                    if (bSelect)
                    {
                        if (index >= FileList.Count)
                        {
                            index = FileList.Count - 1;
                        }
                        FileList[index].IsSelected = true;
                        OnTabChecked(FileList[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Moves all shared current-file state to the given tab: sub-settings, static McuInfoNBit,
        /// HT32 and approval flags, Settings and currentfilepath, then redisplays the current
        /// screen. It does nothing for an unselected tab or when the path equals currentfilepath
        /// (case-sensitive), so reselecting the current file keeps its HasDownload state.
        /// </summary>
        public void OnTabChecked(object obj)
        {
            CheckFileInfoModel checkM = obj as CheckFileInfoModel;
            if (checkM != null && checkM.IsSelected && !checkM.FilePath.Equals(currentfilepath))
            {
                subBaseSetting = checkM.subBaseSetting;
                IC_Manager_Agent.McuInfoNBit = checkM.mcuInfoNBit;
                IsHT32 = (checkM.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE);
                IsShowApprovalSheet = IsHT32 || checkM.Settings.FileType == ManagerType.emFileType.emPND_FileType;
                IsEnableApprovalSheet = IsShowApprovalSheet && checkM.Settings.FileType != ManagerType.emFileType.emPND_FileType;

                Settings = checkM.Settings;
                // A tab switched to is treated as not downloaded, so download actions run their
                // smart-setting check again.
                Settings.HasDownload = false;
                subBaseSetting.UpdateWriterInfo(true, false);
                subBaseSetting.OnTabChecked();
                currentfilepath = checkM.FilePath;
                OnTabSelectionChanged();
            }
        }


        public void ScrollTo(double p)
        {
            // p is a fraction of the scroll range; values outside 0–1 are ignored, and the request
            // goes through the event aggregator to whatever view handles tabScroll.
            if (p >= 0.0 && p <= 1.0)
            {
                IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
                eventAggregator?.PublishOnUIThreadAsync(new MyActionMessage { sAction = "tabScroll", sMessage = p });
            }
        }

        public void OnTabAdd()
        {
            // Adding stops once 31 tabs are open. The count is compared before and after
            // OpenProject because the dialog may be cancelled or a .bin loaded into an existing
            // tab.
            if (FileList.Count < 31)
            {
                int oldCount = FileList.Count;
                OpenProject();
                if (oldCount != FileList.Count)
                {
                    OnTabSelectionChanged();
                    ScrollTo(1);
                }
            }
        }
        #endregion

        #region  ==============文件的監聽功能==============

        /// <summary>
        /// Watches one file by name inside its folder and reports changes through
        /// DirectoryMonitor's FileChangeHandler.
        /// </summary>
        public void OpenFileMonitor(string strFilePath)
        {
            string direction = Path.GetDirectoryName(strFilePath);
            string file = Path.GetFileName(strFilePath);
            //监控文件谁动了我
            directoryMonitor = new DirectoryMonitor(direction, file);
            directoryMonitor.FileChangeHandler += directoryMonitor_FileChangeHandler;
            directoryMonitor.Start();
        }

        private void directoryMonitor_FileChangeHandler(object sender, FileSystemEventArgs e)
        {
            // Events for a path that no longer exists are ignored.
            if (File.Exists(e.FullPath))
            {
                Growl.Ask("文件已修改，是否重新載入？", isConfirmed =>
                {
                    return true;
                });
            }
        }

        #endregion

        #region 下面是寫入參數的響應事件

        public void QuicklySmartSetting()
        {
            if (subBaseSetting != null)
            {
                subBaseSetting.QuicklySmartSetting();
            }
        }

        public void ResetSmartSetting()
        {
            if (subBaseSetting != null)
            {
                subBaseSetting.ResetSmartSetting();
            }
        }

        /// <summary>
        /// Returns false when no file is open.
        /// </summary>
        private bool SaveSetting()
        {
            bool bRet = false;
            if (subBaseSetting != null)
            {
                bRet = subBaseSetting.SaveSetting();
            }
            return bRet;
        }

        private bool CheckSmartSetting()
        {
            bool bRet = false;
            if (subBaseSetting != null)
            {
                bRet = subBaseSetting.CheckSmartSetting();
            }
            return bRet;
        }

        public void DownloadSmartSetting()
        {
            // Download runs only after the sub-view's smart-setting check passes; with no file
            // open CheckSmartSetting returns false.
            if (CheckSmartSetting())
            {
                ExecuteAction("DownloadSmartProgrammingSettings", true);
            }
        }

        public void AutoSmartSetting()
        {
            if (subBaseSetting != null)
            {
                subBaseSetting.AutoSmartSetting();
            }
        }



        #endregion

        #region HT32 Approval Sheet
        /// <summary>
        /// Returns true for non-HT32 files. For HT32 the smart-programming check returns 0 when
        /// valid; codes 1 and 2 show different warnings and block, and any other non-zero code
        /// blocks without a message.
        /// </summary>
        private bool CheckSmartSetting2()
        {
            bool bRet = true;
            if (IsHT32)
            {
                HT32SubBaseSettingViewModel ht32SBS = (HT32SubBaseSettingViewModel)subBaseSetting;
                if (ht32SBS != null)
                {
                    int check = ht32SBS.smartProgrammingViewModel.CheckSmartSetting2();
                    bRet = check == 0;
                    string msg = "";
                    if (check == 1) msg = Lang.SmartSettingTip6;
                    else if (check == 2) msg = Lang.SmartSettingTip2;
                    if (msg.Length > 0)
                    {
                        MessageBox.Show(msg, Lang.Warning);
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Validates, stores the smart settings into the data, then saves: an HT32 hex or bin goes
        /// through the .h32 save prompt, and every other file is written to its current path.
        /// </summary>
        public void SaveSmartSetting()
        {
            bool bCET = CheckSmartSetting2();
            if (bCET)
            {
                if (SaveSetting())
                {
                    string lowerPath = currentfilepath.ToLower();
                    if (IsHT32)
                    {
                        if (lowerPath.EndsWith(".hex") || lowerPath.EndsWith(".bin"))
                        {
                            SaveAsProjectToh32InSmartSetting();
                        }
                        else
                        {
                            SaveFile(currentfilepath);
                        }
                    }
                    else
                    {
                        SaveFile(currentfilepath);
                    }
                }
            }
        }
        #endregion
    }
}

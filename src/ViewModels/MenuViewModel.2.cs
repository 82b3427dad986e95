/*
 * Acts as the menu and tab controller of the main window: it opens, creates, saves and closes chip
 * program files, keeps one CheckFileInfoModel per open tab in FileList, and points the shared
 * IC_Manager_Agent.McuInfoNBit, Settings and subBaseSetting at whichever tab is selected.
 * LoadProject is the central path, fed by the recent-project page's Closed event, OpenProject,
 * OpenSelectIC and the save-as flows; it builds the tab model and moves to the settings page.
 * Writer commands go through ExecuteAction to the selected tab's sub view model, while flash
 * reset, firmware update and document reading run on worker tasks behind the busy overlay.
 * Per-file writer parameters live in the recent-project history list, refreshed whenever a tab is
 * closed, replaced or copied by save-as.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Diagnostics;
using Microsoft.Win32;
using HandyControl.Controls;
using Caliburn.Micro;
using Syvadex.Util;
using UICoreFramework.Base;
using UICoreFramework.Util;
using HOPE5000.Core;
using HOPE5000.Data;
using HOPE5000.Message;
using HOPE5000.Model;
using HOPE5000.Langs;
using HOPE5000.ViewModels.HT8;
using HOPE5000.ViewModels.HT32;
using HOPE5000.Interfaces;
using HOPE5000.Util;
using MessageBox = HandyControl.Controls.MessageBox;

namespace HOPE5000.ViewModels
{
    /// <summary>
    /// Implements the menu commands for the main window; it needs the MainViewModel that hosts both
    /// the recent-project page and the base setting conductor, and it resolves the window manager
    /// from the IoC container.
    /// </summary>
    public class MenuViewModel : ViewModelBase, IMenuFunction
    {
        /// <summary>
        /// Host conductor: ShowProjView and ShowSub activate pages on it, and UpdateFW drives its
        /// BusyHelper during a firmware update.
        /// </summary>
        private MainViewModel mainViewModel;
        private readonly IWindowManager windowManager;
        private readonly DataService dataService;
        /// <summary>
        /// Reassigned on every OpenFileMonitor call, so it refers only to the watcher for the most
        /// recently monitored file.
        /// </summary>
        private DirectoryMonitor directoryMonitor;

        #region Property

        /// <summary>
        /// Conductor that hosts every tab's sub setting view model; it is built first in the
        /// constructor because the language lookup reads its ConfigIni, and CloseFile removes sub
        /// view models from its Items.
        /// </summary>
        public BaseSettingViewModel baseSettingViewModel { get; private set; }
        /// <summary>
        /// Sub view model of the selected tab; it stays null until a file loads, and the commands
        /// that test it do nothing before then. LoadProject, the save-as swap and OnTabChecked
        /// reassign it.
        /// </summary>
        public ConductorViewModelBase subBaseSetting { get; private set; }
        /// <summary>
        /// Created lazily by ShowProjView, whose first call comes from the constructor; its
        /// HistorySettingList holds one string array per file, with the file path in element 0 and
        /// the writer device type in element 1.
        /// </summary>
        public ProjectRecentViewModel projectRecentViewModel { get; private set; }

        /// <summary>
        /// Holds the Settings object of the selected tab's model; LoadProject, the save-as swap and
        /// OnTabChecked reassign it so menu commands act on the current file.
        /// </summary>
        private SettingModel _Settings;
        /// <summary>
        /// writer通用Settings值
        /// </summary>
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
        /// One entry per open tab, in tab order; LoadProject, OpenBinFile and OnTabClose deselect
        /// the others before selecting a tab, so one entry carries IsSelected after those paths.
        /// </summary>
        private ObservableCollection<CheckFileInfoModel> _FileList = new ObservableCollection<CheckFileInfoModel>();
        public ObservableCollection<CheckFileInfoModel> FileList
        {
            get { return _FileList; }
            set
            {
                _FileList = value;
                NotifyOfPropertyChange(() => FileList);
            }
        }

        /// <summary>
        /// Path of the selected tab's file; used as the save target, as the base of save-as name
        /// suggestions, as the argument for the option viewer, and compared against FilePath to
        /// find the current tab in FileList.
        /// </summary>
        private string currentfilepath = string.Empty;

        /// <summary>
        /// Set to true after a file loads successfully; nothing in this class sets it back to
        /// false.
        /// </summary>
        private bool _IsOpenFile;
        public bool IsOpenFile
        {
            get { return _IsOpenFile; }
            set
            {
                _IsOpenFile = value;
                NotifyOfPropertyChange(() => IsOpenFile);
            }
        }

        /// <summary>
        /// True when the selected file's native info has the 32-bit type; it decides which save
        /// rules, smart-setting checks and chip lists apply.
        /// </summary>
        private bool _IsHT32;
        /// <summary>
        /// 是不是HT32架构芯片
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

        /// <summary>
        /// Computed in LoadProject and OnTabChecked: true for 32-bit files or for files whose type
        /// is the PND file type.
        /// </summary>
        private bool _IsShowApprovalSheet;
        /// <summary>
        /// 是否需要简化参数设置
        /// </summary>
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
        /// True only when the sheet is shown and the file is not a PND file, so a PND file shows
        /// the sheet disabled and a 32-bit non-PND file shows it enabled.
        /// </summary>
        private bool _IsEnableApprovalSheet;
        /// <summary>
        /// 是否需要小程式设置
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
        /// 0-Project;1-Program(HT8)/PND Option(HT32);2-Smart Writer Setting(&OTP Option)【HT8 PDN Only】
        /// </summary>
        private int ViewIndex = 0;

        /// <summary>
        /// Raw tab index bound to the view; only values 0 to 2 are copied into ViewIndex, so an
        /// out-of-range value such as -1 leaves the last valid page. The setter only records the
        /// index; LoadProject calls OnTabSelectionChanged itself when the index is already 1.
        /// </summary>
        private int _TabSelIndex;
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

        /// <summary>
        /// Static flag set while a writer action runs on a worker task (document reading, flash
        /// reset), and reset when the task finishes or fails to start.
        /// </summary>
        public static bool IsExecutingAction = false;

        /// <summary>
        /// Starts true; exposed to the view for binding.
        /// </summary>
        private bool _IsCompleted = true;
        public bool IsCompleted
        {
            get { return _IsCompleted; }
            set
            {
                _IsCompleted = value;
                NotifyOfPropertyChange(() => IsCompleted);
            }
        }

        private bool _HasGroupWriterConnect;
        public bool HasGroupWriterConnect
        {
            get { return _HasGroupWriterConnect; }
            set
            {
                _HasGroupWriterConnect = value;
                NotifyOfPropertyChange(() => HasGroupWriterConnect);
            }
        }

        private bool _IsUpdateFWNoTip;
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
        /// Culture names, index-aligned with WriterLangList; the last entry, en-US, is the fallback
        /// whenever a culture name is not found.
        /// </summary>
        private readonly List<string> LangList = new List<string>(new string[] { "zh-CN", "zh-TW", "en-US" });
        private readonly List<string> WriterLangList = new List<string>(new string[] { "Simplified Chinese", "Traditional Chinese", "English" });

        /// <summary>
        /// Setting it stores the index and then runs SwitchLangs, which applies and saves the
        /// language; the constructor writes _LangIndex directly, so startup does not run
        /// SwitchLangs or rewrite the ini.
        /// </summary>
        private int _LangIndex;
        public int LangIndex
        {
            get { return _LangIndex; }
            set
            {
                _LangIndex = value;
                NotifyOfPropertyChange(() => LangIndex);
                SwitchLangs();
            }
        }

        /// <summary>
        /// 关闭程式前，对资源释放和存储的处理
        /// </summary>
        public void Close()
        {
            // For each open file the writer parameters are merged into the history list and the
            // native MCU info is released, then the list is written to its XML file once; with no
            // files open nothing is saved.
            if (_FileList != null && _FileList.Count > 0)
            {
                foreach (CheckFileInfoModel model in _FileList)
                {
                    UpdateSomeInfo(projectRecentViewModel.HistorySettingList, model);
                    IC_Manager_Agent.ReleaseData(ref model.mcuInfoNBit.pInfo);
                }

                ProjectRecentViewModel.SaveHistoryWriterSetting(projectRecentViewModel.HistoryWriterSettingXmlPath, projectRecentViewModel.HistorySettingList);
            }
        }

        /// <summary>
        /// Cache from a display key to an option viewer executable path, filled on first use by
        /// OpenHT8OptionViewer and emptied if starting a viewer throws, so the next call searches
        /// again.
        /// </summary>
        private Dictionary<string, string> optionViewerMap = new Dictionary<string, string>();
        #endregion

        #region Function

        public MenuViewModel(MainViewModel mvm)
        {
            // Services come from the IoC container, so this must run after the container is
            // configured.
            mainViewModel = mvm;
            windowManager = IoC.Get<IWindowManager>();
            dataService = (DataService)IoC.Get<IDataService>();

            #region InitSetting

            //初始化基本设置
            baseSettingViewModel = new BaseSettingViewModel(this);

            #endregion

            #region InitLangs
            // Language choice order: the saved ini value, then the localizer's current culture,
            // then the last list entry. Example: ini holds "fr-FR" (index -1) and the culture is
            // "zh-TW" (index 1), so index 1 is used; if both miss, index 2, en-US, is used.
            string strLang = baseSettingViewModel.ConfigIni.IniReadvalue("AppConfig", "lang");
            int index = LangList.IndexOf(strLang);
            int index2 = LangList.IndexOf(WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name);
            int satisfiedindex = (index < 0) ? ((index2 < 0) ? LangList.Count - 1 : index2) : index;
            _LangIndex = satisfiedindex;
            // The writer manager receives the English language name at the same index, for example
            // "Traditional Chinese" for zh-TW.
            UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.currentLanguage = WriterLangList[satisfiedindex];
            // The localizer culture is reassigned only when the chosen language differs from the
            // culture it already has.
            if (satisfiedindex != index2)
            {
                WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo(LangList[satisfiedindex]);
            }
            #endregion

            // The recent-project page is the first page shown, and this call also creates
            // projectRecentViewModel.
            ShowProjView();
        }
        #endregion

        #region File History

        /// <summary>
        /// 更新设置资讯
        /// </summary>
        private string[] UpdateSomeInfo(List<string[]> currentList, CheckFileInfoModel checkModel)
        {
            // Returns a copy of the stored row, or null when the list, the model or its path is
            // missing; the row kept in the list is a separate array from the one returned.
            string[] value = null;
            if(currentList != null && checkModel != null && !string.IsNullOrEmpty(checkModel.FilePath))
            {                
                int index = -1;
                if(currentList.Count > 0)
                {
                    // Path lookup compares lower-cased strings, so "A.HEX" and "a.hex" match the
                    // same row; with an empty list the index stays -1 and a new row is inserted.
                    index = Tool.IndexOf<string[]>(currentList, ss => ss[0].ToLower() == checkModel.FilePath.ToLower());
                }

                // The selected writer may be null; the device type column is then written as an
                // empty string.
                WriterInfoModel objWriter = checkModel.subBaseSetting.GetSelectWriter();
                bool hasWriter = objWriter != null;
                // The row layout comes from the settings' own history export; only element 0
                // (path) and element 1 (writer device type name) are overwritten here.
                string[] strArray = checkModel.Settings.GetWriterParamHistory();
                strArray[0] = checkModel.FilePath;
                strArray[1] = hasWriter ? objWriter.writerStruct.DeviceType.ToString() : "";
                // A known file's row is replaced in place; a new file's row goes to the front of
                // the list.
                if (index >= 0)
                {
                    currentList[index] = strArray;
                }
                else
                {
                    currentList.Insert(0, strArray);
                }

                value = strArray.ToArray();
            }

            return value;
        }

        #endregion

        public void ShowProjView()
        {
            // The recent-project view model is created once; its Closed event routes the chosen
            // action, a new chip name or a file path, straight into LoadProject.
            if (projectRecentViewModel == null)
            {
                projectRecentViewModel = new ProjectRecentViewModel();
                projectRecentViewModel.Closed += (s, e) =>
                {
                    LoadProject(e.Action, e.Parameter);
                };
            }

            // Activating it replaces whatever page the main view was showing.
            mainViewModel.ActivateItem(projectRecentViewModel);
        }

        private void ShowSub()
        {
            // Tells the selected tab's sub view model which page (1 or 2) to show, nests it in the
            // base setting conductor and shows that conductor in the main view; nothing happens
            // before a file is loaded.
            if (subBaseSetting != null)
            {
                subBaseSetting.ShowSubView(ViewIndex);

                baseSettingViewModel.ActivateItem(subBaseSetting);
                mainViewModel.ActivateItem(baseSettingViewModel);
            }
        }

        /// <summary>
        /// Tab切换事件
        /// </summary>
        public void OnTabSelectionChanged()
        {
            // Switches on ViewIndex rather than TabSelIndex, so an out-of-range tab index repeats
            // the last valid page.
            switch (ViewIndex)
            {
                case 0:
                    ShowProjView();
                    break;
                case 1:
                case 2:
                    ShowSub();
                    break;
            }
        }

        #region OpenProject

        /// <summary>
        /// 开启Code工程档
        /// </summary>
        public void OpenProject()
        {
            // Supported extensions come from the manager for the value 3u; with an empty list no
            // dialog opens.
            List<string> types = IC_Manager_Agent.FileTypeToFormat(3u);
            if (types.Count > 0)
            {
                string filter = "";
                string allFilter = "";
                // Builds one filter pair per non-empty extension plus an "All Files" pair joining
                // every extension. Example for "hex" and "h32": allFilter becomes "All
                // Files|*.HEX;*.H32|" and filter becomes "HEX Files(*.HEX)|*.hex|H32
                // Files(*.H32)|*.h32".
                foreach (string format in types)
                {
                    if (format.Length > 0)
                    {
                        if (allFilter.Length > 0)
                        {
                            allFilter += ";";
                        }

                        allFilter += string.Format("*.{0}", format.ToUpper());

                        if (filter.Length > 0)
                        {
                            filter += "|";
                        }

                        filter += string.Format("{0} Files(*.{0})|*.{1}", format.ToUpper(), format.ToLower());
                    }
                }

                if (allFilter.Length > 0)
                {
                    allFilter = "All Files|" + allFilter;
                    if (filter.Length > 0)
                    {
                        allFilter += "|";
                    }
                }

                // The combined pair is prepended only when there is more than one extension, so a
                // single type shows just its own entry.
                if (types.Count > 1)
                {
                    filter = allFilter + filter;
                }

                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Multiselect = false,
                    Filter = filter
                };
                // Only a confirmed single file reaches LoadProject, as an Open action.
                if (openFileDialog.ShowDialog() == true)
                {
                    LoadProject(ProjectAction.Open, openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// 打开bin文件中的有效code
        /// </summary>
        /// <param name="path"></param>
        private int OpenBinFile(string path)
        {
            // Result: 0 when no 32-bit tab is open or the user chose mode 0, so LoadProject goes
            // on to open the bin as a new file; -1 when the file has no data or the dialog is
            // cancelled; the chosen mode index otherwise. LoadProject stops for any non-zero
            // result.
            int openMode = -1;
            //bin 文件内直接抓main
            List<CheckFileInfoModel> files = new List<CheckFileInfoModel>();
            // Only named tabs whose file has the 32-bit info type can receive bin data, so they
            // become the target choices in the dialog.
            foreach (CheckFileInfoModel item in FileList)
            {
                if (!string.IsNullOrEmpty(item.Name) && item.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    files.Add(item);
                }
            }

            if (files.Count > 0)
            {
                byte[] cc = null;
                try
                {
                    // An exception from the read is printed and leaves cc null, which leads to the
                    // no-data message below.
                    IC_Manager_Agent.HT32_GetBinFileData(path, out cc);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }

                if (cc != null)
                {
                    //打开方式选择
                    dynamic settings = new ExpandoObject();
                    settings.Title = Lang.OpenMode.Replace(":","");
                    settings.Owner = WindowEx.GetTopWindow();
                    settings.ShowInTaskbar = true;
                    var w = new ViewModels.HT32.HT32BinFileOpenModeSelectViewModel();
                    w.ProjectList = files;
                    // The first eligible tab is preselected; the dialog returns the chosen mode,
                    // target tab and position on its view model.
                    w.ProjectSelectIndex = 0;
                    if (IoC.Get<IWindowManager>().ShowDialog(w, null, settings) == true)
                    {
                        openMode = w.OpenModeIndex;
                        // Mode 1 loads the bytes into the chosen tab's program space at
                        // PositionIndex instead of opening a new tab.
                        if (openMode == 1)
                        {
                            //选项1：load外部程式码至指定程式空间
                            CheckFileInfoModel model = w.ProjectList[w.ProjectSelectIndex];
                            model.subBaseSetting.LoadBinFileData(w.PositionIndex, cc);

                            // A target that is already selected has its download flag cleared and
                            // its page refreshed, moving to page 1 if needed; otherwise every tab
                            // is deselected and the target is selected and made current through
                            // OnTabChecked.
                            if (model.IsSelected)
                            {
                                model.Settings.HasDownload = false;
                                model.subBaseSetting.OnTabChecked();

                                if (TabSelIndex != 1)
                                {
                                    TabSelIndex = 1;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < FileList.Count; i++)
                                {
                                    if (FileList[i].IsSelected)
                                    {
                                        FileList[i].IsSelected = false;
                                    }
                                }

                                model.IsSelected = true;
                                OnTabChecked(model);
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
                openMode = 0;
            }

            return openMode;
        }

        /// <summary>
        /// 打开工程档
        /// </summary>
        /// <param name="action"></param>
        /// <param name="parameter"></param>
        private void LoadProject(ProjectAction action, string parameter)
        {
            // An empty parameter does nothing. For New the parameter is a chip name and path stays
            // empty until the file is saved to the temp folder; for Open it is a file path.
            if (!string.IsNullOrEmpty(parameter))
            {
                string path = "", mcuName = "", tempPath = Path.GetTempPath();
                bool isHexFile = false;

                if (action == ProjectAction.New)
                {
                    mcuName = parameter;
                }
                else if (action == ProjectAction.Open)
                {
                    path = parameter;
                    // A path already open (case-insensitive) needs confirmation; on Yes the old
                    // tab is closed and replaced further down.
                    int index = Tool.IndexOf<CheckFileInfoModel>(FileList, item => item.FilePath.Equals(path, StringComparison.OrdinalIgnoreCase));
                    if (index >= 0)
                    {
                        if(MessageBox.Show(Application.Current.MainWindow, Lang.OpenFileTip1, "Warning", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }

                    // Bin files first go through OpenBinFile; any result other than 0 means the
                    // data was placed into an existing tab or the user cancelled, so loading
                    // stops.
                    bool binFileFlag = path.ToLower().EndsWith(".bin");
                    //打开bin文件
                    if (binFileFlag)
                    {
                        if(OpenBinFile(path) != 0)
                        {
                            return;
                        }
                    }

                    // Hex and bin files need a chip picked from the HT32 list before they can be
                    // opened; cancelling the list stops the load.
                    isHexFile = path.ToLower().EndsWith(".hex") || binFileFlag;
                    if (isHexFile)
                    {
                        mcuName = SelectIC(true);
                        if (string.IsNullOrEmpty(mcuName))
                        {
                            return;
                        }
                    }
                }

                //Tip:pInfo必须在这里创建。因为pInfo内存指标我认为也需要跟随MCU_INFO_NBIT实例创建与销毁。
                //因为多次打开新档会使用旧的pInfo的MCU_Info;如果释放内存不及时，严重情况下会造成串档的可能性。
                //简言之:MCU_INFO_NBIT object and MCU_Info has one-to-one relationship
                MCU_INFO_NBIT sInfo = new MCU_INFO_NBIT();
                sInfo.mcuName = mcuName;
                sInfo.pInfo = IC_Manager_Agent.OpenFile(path, ref sInfo.mcuName, ref sInfo.bodyIndexInDriver);

                // While the program does not fit the chip, the user is asked to pick another. A
                // different chip releases the old native info and reopens the file for it;
                // re-picking the same chip sets ispass, which keeps the loop asking; answering No
                // keeps the current info and continues; cancelling the chip list releases the info
                // (when the chip differed) and ends the load.
                if (isHexFile)
                {
                    bool pass = false, ispass = false;
                    while (ispass || !IC_Manager_Agent.HT32_CheckProgramSize(sInfo))
                    {
                        //换芯片
                        if (MessageBox.Show(Application.Current.MainWindow, "File Size > Main Flash Size,Select another IC?", "Warning", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            break;
                        }

                        mcuName = SelectIC(true);
                        ispass = mcuName == sInfo.mcuName;
                        if (!ispass)
                        {
                            IC_Manager_Agent.ReleaseData(ref sInfo.pInfo);
                            Console.WriteLine("hex ReleaseData...");
                        }

                        if (string.IsNullOrEmpty(mcuName))
                        {
                            pass = true;
                            break;
                        }

                        if (!ispass)
                        {
                            sInfo = new MCU_INFO_NBIT();
                            sInfo.mcuName = mcuName;
                            sInfo.pInfo = IC_Manager_Agent.OpenFile(path, ref sInfo.mcuName, ref sInfo.bodyIndexInDriver);
                        }
                    }

                    if (pass)
                    {
                        return;
                    }
                }

                // Success needs a non-zero native MCU info pointer and an info type other than
                // none.
                bool IsSuccessful = sInfo.pInfo.MCU_Info != IntPtr.Zero && sInfo.pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE;
                ManagerType.emFileType loadType = IC_Manager_Agent.GetFileType(sInfo.pInfo);
                // A new project is saved at once into the temp folder as chip name plus the
                // extension for its loaded file type, and that path is added to
                // MainViewModel.TempFileList once.
                if (IsSuccessful && action == ProjectAction.New)
                {
                    path = tempPath + sInfo.mcuName + "." + IC_Manager_Agent.FileTypeToFormat(loadType);
                    IsSuccessful = IC_Manager_Agent.SaveFile(ref sInfo.pInfo, path);
                    if (!MainViewModel.TempFileList.Contains(path))
                    {
                        MainViewModel.TempFileList.Add(path);
                    }
                }

                // The recent list is updated even when loading failed, with the success flag
                // passed along.
                projectRecentViewModel.SaveRecentFiles(action, path, sInfo.mcuName, IsSuccessful);

                //获取MCU信息
                object MCU_Info = null;
                // Detailed MCU info must also be readable before a tab is created; otherwise a
                // growl shows the manager's last error code in hexadecimal.
                if (IsSuccessful && IC_Manager_Agent.GetMcuInfo(sInfo.pInfo, ref MCU_Info))
                {
                    int index = -1;
                    // Every tab is deselected while searching for one with the same path
                    // (case-insensitive); if several matched, the last one would be used.
                    for (int i = 0; i < FileList.Count; i++)
                    {
                        if (FileList[i].FilePath.Equals(path, StringComparison.OrdinalIgnoreCase))
                        {
                            index = i; //这里只是进行选定对象，不关闭
                        }

                        FileList[i].IsSelected = false;
                    }

                    // An existing tab for this path has its history row refreshed in memory, its
                    // native data released and its entry removed, so the reopened file replaces it
                    // instead of adding a second tab.
                    if (index >= 0)
                    {
                        //将之前打开的文件 关闭，并从FileList物件集中移除 避免反复打开造成每次打开的档数量越来越多的问题
                        UpdateSomeInfo(projectRecentViewModel.HistorySettingList, FileList[index]);
                        CloseFile(FileList[index], false);
                        FileList.RemoveAt(index);
                        GC.Collect();
                    }

                    // History settings are applied only for Open; a New temp project starts from
                    // default settings.
                    CheckFileInfoModel model = GetNewCheckFileInfo(path, sInfo, action == ProjectAction.Open);
                    model.subBaseSetting.UpdateMCUInfo();

                    //Update Current Info
                    IC_Manager_Agent.McuInfoNBit = model.mcuInfoNBit;
                    subBaseSetting = model.subBaseSetting;
                    Settings = model.Settings;
                    IsHT32 = model.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE;
                    IsShowApprovalSheet = IsHT32 || model.Settings.FileType == ManagerType.emFileType.emPND_FileType;
                    IsEnableApprovalSheet = IsShowApprovalSheet && model.Settings.FileType != ManagerType.emFileType.emPND_FileType;

                    // The new model always goes to the end of the tab list and becomes the
                    // selected tab.
                    FileList.Add(model); //无论是我有没打开过这个档，我都新增一个物件
                    FileList[FileList.Count - 1].IsSelected = true;

                    IsOpenFile = true;

                    currentfilepath = path;

                    // When already on page 1 the page refresh is invoked directly; otherwise
                    // TabSelIndex is moved to 1, the writer settings page.
                    if (TabSelIndex == 1)
                    {
                        OnTabSelectionChanged();
                    }
                    else
                    {
                        TabSelIndex = 1; //调整到Writer设定页面
                    }

                    // With more than one tab, the tab strip is asked to scroll to its end, where
                    // the new tab sits.
                    if (FileList.Count > 1)
                    {
                        ScrollTo(1.0);
                    }

                    // 32-bit files with boot memory get the tip both in the sub view's info area
                    // and in a modal message box.
                    if (IsHT32 && IC_Manager_Agent.HT32_HasBootMemory(model.mcuInfoNBit))
                    {
                        subBaseSetting.ShowComplexInfo(() => Lang.BootMemoryTip1);
                        MessageBox.Show(Application.Current.MainWindow, Lang.BootMemoryTip1, Lang.Tip, MessageBoxButton.OK);
                    }
                }
                else
                {
                    ShowTip(string.Format(Lang.LoadProjectTip, UICoreFramework.Util.Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X")), false);
                }
            }
        }

        /// <summary>
        /// 获取新档的CheckFileInfoModel 物件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="sInfo"></param>
        /// <param name="loadHistorySetting">是否加载历史纪录</param>
        /// <returns></returns>
        public CheckFileInfoModel GetNewCheckFileInfo(string path, MCU_INFO_NBIT sInfo, bool loadHistorySetting)
        {
            // The model is built with the app version; when history is requested, the row whose
            // element 0 matches the path (case-insensitive) is applied to the settings and then
            // removed from the list, and UpdateSomeInfo writes a fresh row when the tab is later
            // closed or copied.
            var model = new CheckFileInfoModel(path, sInfo, baseSettingViewModel.Version);
            if (loadHistorySetting)
            {
                var vm = projectRecentViewModel;
                if (vm.HistorySettingList != null && vm.HistorySettingList.Count > 0)
                {
                    List<string[]> tempList = vm.HistorySettingList;
                    int index = Tool.IndexOf<string[]>(tempList, ss => ss[0].ToLower() == path.ToLower());
                    if (index >= 0)
                    {
                        model.Settings.HandleHistory(tempList[index]);
                        tempList.RemoveAt(index);
                    }
                }
            }

            return model;
        }
        #endregion

        #region SaveProject
        /// <summary>
        /// 存档
        /// </summary>
        public void SaveProject()
        {
            // HT32 .h32 files must pass the smart-setting check and have the UI settings written
            // before saving, and a failed check stops the save; HT32 .bin files are routed to
            // SaveAsProject instead of being saved in place.
            if (IsHT32)
            {
                string filepath = currentfilepath.ToLower();
                if (filepath.EndsWith(".h32"))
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
                else if (filepath.EndsWith(".bin"))
                {
                    SaveAsProject();
                    return;
                }
            }

            // Other files, including HT32 hex, are saved in place at the current path.
            SaveFile(currentfilepath);
        }

        /// <summary>
        /// 根据路径保存档案
        /// </summary>
        /// <param name="filePath"></param>
        private bool SaveFile(string filePath)
        {
            // Saves the native info of the selected tab (the shared McuInfoNBit) to the given
            // path, then shows a success or error growl with the manager's last error in
            // hexadecimal; an empty path returns false without any message.
            bool value = false;
            if (!string.IsNullOrEmpty(filePath))
            {
                value = IC_Manager_Agent.SaveFile(ref IC_Manager_Agent.McuInfoNBit.pInfo, filePath);
                int errorCode = 0;
                if (!value)
                {
                    errorCode = UICoreFramework.Util.Singleton<IC_Manager_Agent>.Instance.GetLastError();
                }

                ShowTip(value ? Lang.SaveFileTip1 : string.Format(Lang.SaveFileTip0, errorCode.ToString("X")), value);
            }

            return value;
        }

        private void ShowTip(string msg, bool isSuccess = true)
        {
            // Earlier growls are cleared first, so only the latest result stays on screen.
            Growl.Clear("");
            if (isSuccess)
            {
                Growl.Success(msg, "");
            }
            else
            {
                Growl.Error(msg, "");
            }
        }

        private void ShowMessage(string strMessage)
        {
            MessageBox.Show(strMessage);
        }

        /// <summary>
        /// 打开另存对话框
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string OpenSaveFileDialog(string filter, string fileName)
        {
            // Returns an empty string when the dialog is cancelled; RestoreDirectory resets the
            // process current directory after the dialog closes.
            string value = "";

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = filter,
                AddExtension = true,
                RestoreDirectory = true,
                FileName = fileName
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                value = saveFileDialog.FileName;
            }

            return value;
        }

        /// <summary>
        /// 另存
        /// </summary>
        public void SaveAsProject()
        {
            // Same pre-check as SaveProject: an HT32 .h32 file must pass the smart-setting check
            // and save its UI settings first.
            if (IsHT32)
            {
                string filepath = currentfilepath.ToLower();
                if (filepath.EndsWith(".h32"))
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
            }

            // The type is everything after the last dot. Example: "C:\p\a.hex" on an HT32 chip
            // gives type "hex", the filter "HEX(*.hex)|*.hex|H32(*.h32)|*.h32" and the suggested
            // name "C:\p\a-read.hex".
            int index = currentfilepath.LastIndexOf('.');
            string type = currentfilepath.Substring(index + 1).Trim();

            bool IsOnlyH32 = false;
            bool isHT32BinFile = false;
            string filterString = string.Format("{0}(*.{1})|*.{1}", type.ToUpper(), type.ToLower());
            // HT32 hex may be saved as hex or h32; HT32 bin may only be saved as hex or h32, with
            // hex suggested; other files keep their own type only.
            if (IsHT32)
            {
                if (type.ToLower() == "hex")
                {
                    filterString += "|H32(*.h32)|*.h32";
                    IsOnlyH32 = true;
                }
                else if(type.ToLower() == "bin")
                {
                    filterString = "HEX(*.hex)|*.hex|H32(*.h32)|*.h32";
                    IsOnlyH32 = true;
                    isHT32BinFile = true;
                    type = "HEX";
                }
            }

            string newFileName = OpenSaveFileDialog(filterString, currentfilepath.Substring(0, index) + "-read." + type);
            if (!string.IsNullOrEmpty(newFileName))
            {
                // Choosing .h32 in those cases needs the smart-setting check and UI save before
                // writing.
                if (IsOnlyH32 && newFileName.ToLower().EndsWith(".h32"))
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

                // The follow-up runs only when the save succeeded and the new name differs
                // (case-sensitive) from the current path.
                if (SaveFile(newFileName) && currentfilepath != newFileName)
                {
                    // When an h32 was written, or the source was bin, the user may open the new
                    // file as a tab; its history row is copied to the new path first so
                    // LoadProject applies the same writer settings.
                    if (IsOnlyH32)
                    {
                        if (newFileName.ToLower().EndsWith(".h32") || isHT32BinFile)
                        {
                            if (MessageBox.Show(Application.Current.MainWindow, string.Format(Lang.SaveFileTip2, newFileName), Lang.Tip, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                return;
                            }

                            CopyHistorySetting(currentfilepath, newFileName);
                            LoadProject(ProjectAction.Open, newFileName);
                            return;
                        }
                    }

                    // If another tab already holds the target path, both tabs are left as they are
                    // and only a warning shows.
                    int index2 = Tool.IndexOf<CheckFileInfoModel>(FileList, m => m.FilePath.Equals(newFileName, StringComparison.OrdinalIgnoreCase));
                    if (index2 >= 0)
                    {
                        Growl.WarningGlobal("The file is already open,but it was overwritten by 'Save as'");
                        return;
                    }

                    // Otherwise the current tab is swapped for the new file: it is opened with the
                    // same chip name, the history row copied, the new model made current, the old
                    // tab's native data released, its entry removed and the new one appended, and
                    // the recent list updated.
                    int index1 = Tool.IndexOf(FileList, (m) => m.FilePath.Equals(currentfilepath, StringComparison.OrdinalIgnoreCase));
                    if (index1 >= 0)
                    {
                        CheckFileInfoModel model = FileList[index1];
                        var sInfo = new MCU_INFO_NBIT();
                        sInfo.mcuName = model.mcuInfoNBit.mcuName;
                        sInfo.pInfo = IC_Manager_Agent.OpenFile(newFileName, ref sInfo.mcuName, ref sInfo.bodyIndexInDriver);

                        if (sInfo.pInfo.InfoType != ManagerType.emMCU_InfoType.MCU_INFO_NONE && sInfo.pInfo.MCU_Info != IntPtr.Zero)
                        {
                            CopyHistorySetting(currentfilepath, newFileName);
                            //Open 新档
                            CheckFileInfoModel model2 = GetNewCheckFileInfo(newFileName, sInfo, true);
                            model2.subBaseSetting.UpdateMCUInfo();
                            //由新档取代之前被add的旧档
                            IC_Manager_Agent.McuInfoNBit = model2.mcuInfoNBit;
                            subBaseSetting = model2.subBaseSetting;
                            Settings = model2.Settings;

                            CloseFile(model, true);

                            FileList.RemoveAt(index1);
                            model2.IsSelected = true;
                            FileList.Add(model2);

                            currentfilepath = newFileName;
                            GC.Collect();

                            projectRecentViewModel.SaveRecentFiles(ProjectAction.Open, newFileName, IC_Manager_Agent.McuInfoNBit.mcuName, true);
                        }
                        else
                        {
                            ShowTip(string.Format(Lang.LoadProjectTip, UICoreFramework.Util.Singleton<IC_Manager_Agent>.Instance.GetLastError().ToString("X")), false);
                        }
                    }
                }
            }
        }

        private int CopyHistorySetting(string src, string des)
        {
            // Returns -1 when either path is empty or the source is not an open tab; otherwise the
            // index of the row that now holds des.
            if (string.IsNullOrEmpty(src) || string.IsNullOrEmpty(des))
            {
                return -1;
            }

            int value = -1;

            int index = Tool.IndexOf(FileList, (m) => m.FilePath.Equals(src, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
            {
                // UpdateSomeInfo refreshes the source row and returns a copy; renaming the copy's
                // path creates a separate row for des, replacing an existing row for des or
                // inserted at index 0.
                string[] arr = UpdateSomeInfo(projectRecentViewModel.HistorySettingList, FileList[index]);
                if (arr != null && arr.Length > 0)
                {
                    arr[0] = des;
                    value = Tool.IndexOf(
                        projectRecentViewModel.HistorySettingList,
                        (item) => item != null && item.Length > 0 && item[0].Equals(des, StringComparison.OrdinalIgnoreCase)
                    );

                    if (value >= 0)
                    {
                        projectRecentViewModel.HistorySettingList[value] = arr;
                    }
                    else
                    {
                        value = 0;
                        projectRecentViewModel.HistorySettingList.Insert(0, arr);
                    }
                }
            }

            return value;
        }

        private void SaveAsProjectToh32InSmartSetting()
        {
            // Only HT32 hex or bin files take this path: the user saves an .h32 copy (suggested as
            // the name with "-read.h32"), then may open it as a tab, with the history row copied
            // over first.
            string filepath = currentfilepath.ToLower();
            if (IsHT32)
            {
                if (filepath.EndsWith(".hex") || filepath.EndsWith(".bin"))
                {
                    string filterString = "H32(*.h32)|*.h32";

                    int index = currentfilepath.LastIndexOf('.');

                    string newFileName = OpenSaveFileDialog(filterString, currentfilepath.Substring(0, index) + "-read.h32");

                    bool IsOpenNewFile = false;
                    if (!string.IsNullOrEmpty(newFileName) && SaveFile(newFileName) && currentfilepath != newFileName)
                    {
                        if (MessageBox.Show(Application.Current.MainWindow, string.Format(Lang.SaveFileTip2, newFileName), Lang.Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            IsOpenNewFile = true;
                        }
                    }

                    if (IsOpenNewFile)
                    {
                        CopyHistorySetting(currentfilepath, newFileName);
                        LoadProject(ProjectAction.Open, newFileName);
                    }
                }
            }
        }
        #endregion

        #region Language switch
        private void SwitchLangs()
        {
            try
            {
                // The range check keeps indexes outside the three languages from touching either
                // list.
                if (LangIndex >= 0 && LangIndex < LangList.Count)
                {
                    string strLangId = LangList[LangIndex];
                    UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.currentLanguage = WriterLangList[LangIndex];
                    // The localizer culture, the writer manager language and the ini entry are all
                    // updated, then an UpdateComplexInfo message is published so views can refresh
                    // localized info text.
                    WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(strLangId);
                    baseSettingViewModel.ConfigIni.IniWritevalue("AppConfig", "lang", strLangId);

                    var eventAggr = IoC.Get<IEventAggregator>();
                    if (eventAggr != null)
                    {
                        eventAggr.PublishOnUIThread(new MyActionMessage { sAction = "UpdateComplexInfo", sMessage = "" });
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception is printed and the remaining steps of the switch are skipped.
                Console.WriteLine(e.StackTrace);
            }
        }
        #endregion

        #region HT8 Function

        /// <summary>
        /// 简易LCM设定
        /// </summary>
        public void SimplyLCMSetting()
        {
            // Modal dialog owned by the top window; nothing is read back from it afterwards.
            dynamic settings = new ExpandoObject();
            settings.Title = "簡易LCM設定";
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            var svm = new ViewModels.HT8.SimplyLCMViewModel();
            windowManager.ShowDialog(svm, null, settings);
        }

        /// <summary>
        /// 用户码 HT8
        /// </summary>
        public void UserCodeSetting()
        {
            object MCU_Info = null;
            // Works only for 8-bit files whose MCU info can be read from the shared native info.
            if (IC_Manager_Agent.GetMcuInfo(IC_Manager_Agent.McuInfoNBit.pInfo, ref MCU_Info) && MCU_Info != null && IC_Manager_Agent.McuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
            {
                MCU_INFO_8BIT.MCU_Info_8Bit TInfo = (MCU_INFO_8BIT.MCU_Info_8Bit)MCU_Info;
                // HasUserCode 1 means the option is ticked; the dialog opens only when the chip
                // supports an identify code.
                if (Settings.HasUserCode == 1)
                {
                    if (TInfo.OptionalItems.SupportIdentifyCode)
                    {
                        dynamic settings = new ExpandoObject();
                        settings.Title = Lang.UserCode;
                        settings.Owner = WindowEx.GetTopWindow();
                        settings.ShowInTaskbar = false;

                        var uvm = new ViewModels.HT8.UserIdentifyCodeViewModel();
                        // The stored code is treated as a zero-terminated ASCII byte array: the
                        // text runs to the first 0x00, or the whole array when none exists.
                        // Example: bytes 0x41 0x42 0x00 give "AB"; a 0x00 at index 0 leaves the
                        // text empty.
                        int indexofk = Tool.IndexOf(TInfo.OptionInfo.UserCode, b => b == 0x00);
                        string str = "";
                        ASCIIEncoding temp = new ASCIIEncoding();
                        if (indexofk > 0 || indexofk < 0)
                        {
                            try
                            {
                                str = temp.GetString(TInfo.OptionInfo.UserCode, 0, (indexofk < 0 ? TInfo.OptionInfo.UserCode.Length : indexofk));
                            }
                            catch (Exception e)
                            {
                                App.SaveLog(e.StackTrace, true);
                            }
                        }

                        // The dialog is prefilled only when the stored code is already an identify
                        // code and not empty.
                        if (TInfo.OptionInfo.UserCodeType == MCU_INFO_8BIT.emUserCodeType.emIdentifyCode)
                        {
                            if (!string.IsNullOrEmpty(str))
                            {
                                uvm.IdentifyCode = str;
                            }
                        }

                        // On OK the array is zeroed and refilled with the trimmed ASCII input, cut
                        // to the array length, then written back into the file's native info.
                        if (windowManager.ShowDialog(uvm, null, settings) == true)
                        {
                            TInfo.OptionInfo.UserCodeType = MCU_INFO_8BIT.emUserCodeType.emIdentifyCode;
                            //先将TInfo.OptionInfo.UserCode每个byte清为0x00，再按输入内容的byte赋值
                            try
                            {

                                byte[] valuebyte = temp.GetBytes(uvm.IdentifyCode.Trim());
                                Array.Clear(TInfo.OptionInfo.UserCode, 0, TInfo.OptionInfo.UserCode.Length);
                                Array.Copy(valuebyte, 0, TInfo.OptionInfo.UserCode, 0, (valuebyte.Length > TInfo.OptionInfo.UserCode.Length) ? TInfo.OptionInfo.UserCode.Length : valuebyte.Length);
                            }
                            catch (Exception e)
                            {
                                App.SaveLog(e.StackTrace, true);
                            }

                            //改变档内的MCU_Info
                            IC_Manager_Agent.UpdateMcuInfo<MCU_INFO_8BIT.MCU_Info_8Bit>(ref IC_Manager_Agent.McuInfoNBit.pInfo, ref TInfo, true);
                        }
                        else
                        {
                            //取消结果，还原
                            if (TInfo.OptionInfo.UserCodeType != MCU_INFO_8BIT.emUserCodeType.emIdentifyCode)
                            {
                                //如果原先不是用户码，还原未启用
                                Settings.HasUserCode = 0;
                            }
                        }
                    }
                }
                else
                {
                    //取消选取
                    if (TInfo.OptionInfo.UserCodeType == MCU_INFO_8BIT.emUserCodeType.emIdentifyCode)
                    {
                        // Unticking clears the code type and bytes and writes them back; codes of
                        // other types are left untouched.
                        TInfo.OptionInfo.UserCodeType = MCU_INFO_8BIT.emUserCodeType.emNoneUserCodeType;
                        Array.Clear(TInfo.OptionInfo.UserCode, 0, TInfo.OptionInfo.UserCode.Length);
                        IC_Manager_Agent.UpdateMcuInfo<MCU_INFO_8BIT.MCU_Info_8Bit>(ref IC_Manager_Agent.McuInfoNBit.pInfo, ref TInfo, true);
                    }
                }

                // Every path through here marks the settings as not yet downloaded to the writer.
                Settings.HasDownload = false;
            }
        }

        public void BuzzerSelectChange()
        {
            // Acts only when the buzzer index differs from the last recorded one; the download
            // flag is cleared only when Settings.BuzzerSelectChange reports a change.
            if (Settings != null && Settings.lasBuzzerSelectIndex != Settings.BuzzerSelectIndex)
            {
                if (Settings.BuzzerSelectChange())
                {
                    Settings.HasDownload = false;
                }
            }
        }

        public void ModifyProgramFile()
        {
            // The advanced-setting popup is closed before handing off to the sub view model.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePopup", sMessage = "advancedSettingPopup" });

            if (subBaseSetting != null)
            {
                subBaseSetting.ModifyProgramFile(windowManager);
            }
        }

        public void ReadLockICInfo()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePopup", sMessage = "advancedSettingPopup" });

            if (subBaseSetting != null)
            {
                // When settings are not yet downloaded, the smart settings must be checked and
                // saved first; if that fails and the user followed the link, page 2 is shown
                // through ViewIndex without changing TabSelIndex.
                if (!Settings.HasDownload)
                {
                    bool clickLink = false;
                    if (!subBaseSetting.CheckSmartSettingAndSaveBeforeExecuteAction(out clickLink))
                    {
                        if (clickLink)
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
        /// Static, so it works on whichever sub view model is passed; it needs a selected writer
        /// with a name and an idle writer manager, otherwise nothing happens.
        /// </summary>
        public static void OpenDocumentManageView(ConductorViewModelBase sub)
        {
            if (sub == null)
                return;

            WriterInfoModel model = sub.GetSelectWriter();
            if (model != null && !string.IsNullOrEmpty(model.Name) && !UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy)
            {
                ManagerType.WriterInformationStruct device = model.writerStruct;

                {
                    // The busy overlay and IsExecutingAction are set before the worker starts and
                    // cleared inside it.
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    IsExecutingAction = true;
                    try
                    {
                        // The try covers only starting the task; an exception thrown inside the
                        // task does not reach this catch.
                        Task.Factory.StartNew(() =>
                        {
                            //Tip:此时不会异动原档，只读剩馀空间
                            int action = -1;
                            string outStr = "";
                            // ReadWriterFlash in simple message mode returns a result code and,
                            // through outStr, the text the document dialog is initialised with.
                            action = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref device, "ReadWriterFlash", "MessageSimpleMode=True", out outStr);
                            // Busy flags and writer info are reset before the result is examined,
                            // so they clear on every outcome.
                            UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;

                            sub.UpdateWriterInfo(true, false);

                            MainViewModel.mainView.BusyHelper.IsBusy = false;
                            IsExecutingAction = false;

                            // -1 shows the library-failure message; 0 opens the document dialog on
                            // the UI thread, but only if the sub view has a file position and
                            // still targets the same writer; 66309 or 73751 show a tip; other
                            // codes show nothing.
                            if (action == -1)
                            {
                                //dll 载入失败
                                sub.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                                return;
                            }

                            if (action == 0)
                            {
                                if(sub.HasFilePos && sub.CurrentDeviceName == model.Name)
                                {
                                    Execute.OnUIThreadAsync(() =>
                                    {
                                        DocumentManageViewModel newDocumentManageVM = new DocumentManageViewModel();

                                        ManagerType.DeviceEnumType de = model.writerStruct.DeviceType;
                                        // The dialog's IsHT8 flag is set only for the
                                        // em_eWriterPro2_8 device type.
                                        newDocumentManageVM.IsHT8 = de == ManagerType.DeviceEnumType.em_eWriterPro2_8;
                                        newDocumentManageVM.init(sub, outStr, model.Name);

                                        dynamic settings = new ExpandoObject();
                                        settings.Owner = WindowEx.GetTopWindow();
                                        settings.ShowInTaskbar = false;
                                        settings.Title = "";
                                        IoC.Get<IWindowManager>().ShowDialog(newDocumentManageVM, null, settings);
                                    });
                                }
                            }
                            else if (66309 == action || 73751 == action)
                            {
                                Execute.OnUIThreadAsync(() =>
                                {
                                    MessageBox.Show(Application.Current.MainWindow, Lang.DocManageTip0, Lang.Tip, MessageBoxButton.OK);
                                });
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        MainViewModel.mainView.BusyHelper.IsBusy = false;
                        IsExecutingAction = false;
                        Console.WriteLine("ExecuteActionEx-->" + e.StackTrace);
                    }
                }
            }
        }

        public void ExecuteOptionViewer()
        {
            // Requires the current file to exist on disk; 8-bit files open the external option
            // viewer, 32-bit files show a not-supported message, other types do nothing.
            if (!string.IsNullOrEmpty(currentfilepath) && File.Exists(currentfilepath))
            {
                if (IC_Manager_Agent.McuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
                {
                    OpenHT8OptionViewer();
                }
                else if (IC_Manager_Agent.McuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
                {
                    MessageBox.Show("暂不支持!");
                }
            }
        }

        private void OpenHT8OptionViewer()
        {
            // The map is built once: GetSoftwareMap is called with true and then false, and each
            // install folder containing BIN\Option Viewer.exe is added, keyed by its name trimmed
            // to begin at the marker text when that text is found after the start.
            if (optionViewerMap == null || optionViewerMap.Count == 0)
            {
                optionViewerMap = new Dictionary<string, string>();

                for (int i = 0; i < 2; i++)
                {
                    var dict = Tool.GetSoftwareMap("Alrorix HT-IDE3000", i == 0);

                    if (dict.Count > 0)
                    {
                        string software, file;
                        int label;
                        foreach (var kv in dict)
                        {
                            software = kv.Value;
                            // A trailing backslash is added so the relative BIN path joins to the
                            // install folder correctly.
                            if (!software.EndsWith("\\"))
                            {
                                software += "\\";
                            }

                            file = software + @"BIN\Option Viewer.exe";
                            if (File.Exists(file))
                            {
                                string key = kv.Key;
                                label = kv.Key.IndexOf("HT-IDE3000");
                                if (label > 0)
                                {
                                    key = kv.Key.Substring(label);
                                }

                                optionViewerMap.Add(key, file);
                            }
                        }
                    }
                }
            }

            if (optionViewerMap.Count > 0)
            {
                // Keys are sorted and the last one is preselected; with one entry it is used
                // directly, with several the user picks, and cancelling sets -1 so nothing starts.
                List<string> IDEList = optionViewerMap.Keys.ToList();
                IDEList.Sort();
                int index = IDEList.Count - 1;
                if (IDEList.Count > 1)
                {
                    dynamic settings = new ExpandoObject();
                    settings.Title = Lang.OptionViewer;
                    settings.Owner = WindowEx.GetTopWindow();
                    settings.ShowInTaskbar = false;
                    ViewModels.HT8.IDESelectViewModel vm = new ViewModels.HT8.IDESelectViewModel();
                    vm.IDEList = IDEList;
                    vm.IDEIndex = index;
                    if (windowManager.ShowDialog(vm, null, settings) == true)
                    {
                        index = vm.IDEIndex;
                    }
                    else
                    {
                        index = -1;
                    }
                }

                if (index >= 0 && index < IDEList.Count)
                {
                    try
                    {
                        // The viewer starts with the current file path in quotes as its only
                        // argument; a failed start clears the cache so the next call searches
                        // again.
                        new Process() { StartInfo = { FileName = optionViewerMap[IDEList[index]], Arguments = "\"" + currentfilepath + "\"" } }.Start();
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
        #endregion

        /// <summary>
        /// 显示关于窗口
        /// </summary>
        public void ShowAbout()
        {
            dynamic settings = new ExpandoObject();
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            var svm = new ViewModels.AboutViewModel();

            // Version and build come from the base settings; firmware, driver and writer id come
            // from the selected tab's sub view, and an empty firmware string shows "??? N/A".
            svm.Version = baseSettingViewModel.Version;
            svm.Build = baseSettingViewModel.Build;

            if (subBaseSetting != null)
            {
                var temp = subBaseSetting;
                string fw = temp.FW;
                svm.FWVersion = string.IsNullOrEmpty(fw) ? "??? N/A" : fw;
                svm.DriverVersion = temp.DRV;
                svm.WriterID = temp.WriterIDStr;
            }

            windowManager.ShowDialog(svm, null, settings);
        }

        /// <summary>
        /// 使用说明
        /// </summary>
        public void ShowUserManual(int whichDoc)
        {
            // The manual file name is read from INI\Config.ini under section Doc (DocCommandLine
            // when whichDoc is 1), keyed by the current culture name, falling back to the last
            // language; the file under AppData\Doc is opened through ShellExecute only if it
            // exists.
            string configBasePath = AppDomain.CurrentDomain.BaseDirectory + @"AppData\";
            int index = LangList.IndexOf(WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name);
            if (index < 0)
            {
                index = LangList.Count - 1;
            }

            string filepath = "";
            if (index >= 0)
            {
                IniFile temp = new IniFile(configBasePath + @"INI\Config.ini", false);
                string section = "Doc";
                if (whichDoc == 1)
                {
                    section += "CommandLine";
                }

                string val = temp.IniReadvalue(section, LangList[index]);
                if (!string.IsNullOrEmpty(val))
                {
                    filepath = configBasePath + @"Doc\" + val;
                }
            }

            if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
            {
                App.ShellExecute(IntPtr.Zero, null, filepath, null, null, 1);
            }
        }
        #region SelectIC

        public string SelectIC(bool onlyHT32)
        {
            // Returns an empty string when the dialog is cancelled; with onlyHT32 the recent chip
            // list is filtered to HT32 chips before being shown.
            string value = "";

            List<string> tempList = new List<string>();
            if (onlyHT32)
            {
                tempList = IC_Manager_Agent.HT32_GetHT32IC(projectRecentViewModel.RecentICList);
            }

            dynamic settings = new ExpandoObject();
            settings.Title = Lang.SelectIC;
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;
            var svm = new SelectICViewModel(onlyHT32);
            svm.ItemsViewRec = onlyHT32 ? tempList : projectRecentViewModel.RecentICList;
            if (IoC.Get<IWindowManager>().ShowDialog(svm, null, settings) == true)
            {
                value = svm.SelectIC;
            }

            return value;
        }

        /// <summary>
        /// 开启FlashIC档
        /// </summary>
        public void OpenSelectIC()
        {
            // A picked chip starts a new project through LoadProject; cancelling does nothing.
            string strNewIC = SelectIC(false);
            if (!string.IsNullOrEmpty(strNewIC))
            {
                LoadProject(ProjectAction.New, strNewIC);
            }
        }

        #endregion

        public void OpenInternalFunction()
        {
            // Does nothing until a file is loaded; the window manager is passed so the sub view
            // model can open its own dialogs.
            if (subBaseSetting != null)
            {
                subBaseSetting.OpenInternalFunction(windowManager);
            }
        }


        #region writer

        /// <summary>
        /// 烧录(Program)
        /// </summary>
        public void Program()
        {
            // All six writer commands pass the download flag, so each goes through the
            // smart-setting check in ExecuteAction before reaching the sub view model.
            ExecuteAction("Program", true);
        }

        /// <summary>
        /// 抹除(Erase)
        /// </summary>
        public void Erase()
        {
            ExecuteAction("Erase", true);
        }

        /// <summary>
        /// 空白(Blank)
        /// </summary>
        public void Blank()
        {
            ExecuteAction("Blank", true);
        }

        /// <summary>
        /// 确认(Verify)
        /// </summary>
        public void Verify()
        {
            ExecuteAction("Verify", true);
        }

        /// <summary>
        /// 加密(Lock)
        /// </summary>
        public void Lock()
        {
            ExecuteAction("Lock", true);
        }

        /// <summary>
        /// 读取(Read)
        /// </summary>
        public void Read()
        {
            ExecuteAction("Read", true);
        }

        /// <summary>
        /// 重置Writer输出口
        /// </summary>
        public void ResetWriterFlash()
        {
            // Closes the writer popup, marks settings as not downloaded and refreshes the tab
            // before reading the selected writer.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePopup", sMessage = "writerPopup" });
            Settings.HasDownload = false;
            subBaseSetting.OnTabChecked();
            WriterInfoModel model = subBaseSetting.GetSelectWriter();

            // Runs only with a selected named writer and an idle writer manager.
            if (model != null && !string.IsNullOrEmpty(model.Name) && !UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy)
            {
                ManagerType.WriterInformationStruct device = model.writerStruct;

                {
                    MainViewModel.mainView.BusyHelper.BusyText = "";
                    MainViewModel.mainView.BusyHelper.IsBusy = true;
                    subBaseSetting.OperationTime = "";
                    IsExecutingAction = true;
                    try
                    {
                        // Runs on a worker task; the elapsed time is shown in seconds with two
                        // decimals, so 1234 ms becomes "1.23s".
                        Task.Factory.StartNew(() =>
                        {
                            Stopwatch sw = Stopwatch.StartNew();
                            int ret = -1;
                            string info = "";
                            ret = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(ref device, "ResetWriterFlash", "", out info);
                            UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                            subBaseSetting.UpdateWriterInfo(true, false);

                            // -1 from the writer manager shows the library-failure message; other
                            // results show nothing here.
                            if (ret == -1)
                            {
                                //HT8 dFu状态下会dll error
                                subBaseSetting.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                            }

                            MainViewModel.mainView.BusyHelper.IsBusy = false;

                            sw.Stop();
                            double d = (double)((double)sw.ElapsedMilliseconds / 1000.0);
                            subBaseSetting.OperationTime = $"{d.ToString("F2")}s";
                            IsExecutingAction = false;
                        });
                    }
                    catch (Exception e)
                    {
                        MainViewModel.mainView.BusyHelper.IsBusy = false;
                        IsExecutingAction = false;
                        Console.WriteLine("ExecuteActionEx-->" + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// 固件更新(UpdateFW)
        /// </summary>
        public void UpdateFW()
        {
            IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "closePopup", sMessage = "writerPopup" });
            Settings.HasDownload = false;
            subBaseSetting.OnTabChecked();
            WriterInfoModel model = subBaseSetting.GetSelectWriter();

            if (model != null && !string.IsNullOrEmpty(model.Name) && !UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy)
            {
                ManagerType.WriterInformationStruct device = model.writerStruct;
                {
                    bool cond = false;
                    // With the only-check flag set, WMD_UpdateFirmware runs once and its result
                    // chooses the prompt: 73757 uses UpdateFWTip5, anything else UpdateFWTip2.
                    IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref IC_Manager_Agent.McuInfoNBit.pInfo, true);

                    int checkFW = Writer_Manager_Agent.WMD_UpdateFirmware(ref device, ref IC_Manager_Agent.McuInfoNBit.pInfo);

                    bool fwDif = checkFW == 73757;

                    if (MessageBox.Show(Application.Current.MainWindow, fwDif ? Lang.UpdateFWTip5 : Lang.UpdateFWTip2, Lang.UpdateFW, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Yes clears the only-check flag, and the return value of that call
                        // decides whether the update runs; No leaves the flag set and skips the
                        // update.
                        cond = IC_Manager_Agent.SetOnlyCheckFirmwareVersionValid(ref IC_Manager_Agent.McuInfoNBit.pInfo, false);
                    }

                    if (cond)
                    {
                        // em_eWriterPro devices have the download flag cleared again before the
                        // update starts.
                        if (device.DeviceType == ManagerType.DeviceEnumType.em_eWriterPro)
                        {
                            Settings.HasDownload = false;
                        }

                        // This path uses mainViewModel's BusyHelper and does not set
                        // IsExecutingAction.
                        mainViewModel.BusyHelper.IsBusy = true;
                        mainViewModel.BusyHelper.BusyText = "";
                        subBaseSetting.OperationTime = "";
                        try
                        {
                            Task.Factory.StartNew(() =>
                            {
                                Stopwatch sw = Stopwatch.StartNew();
                                int ret = -1;
                                bool checkspec = true;
                                if (checkspec)
                                {
                                    // -1 shows the library-failure message, positive codes are
                                    // passed to ShowComplexInfo for their text, and 0 shows
                                    // nothing.
                                    ret = UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.UpdateFirmware(IC_Manager_Agent.McuInfoNBit.pInfo, device);
                                    if (ret == -1)
                                    {
                                        //HT8 dFu状态下会dll error
                                        subBaseSetting.ShowComplexInfo(() => Lang.WriterManagerDllfailed);
                                    }
                                    else if (ret > 0)
                                    {
                                        subBaseSetting.ShowComplexInfo(ret);
                                    }
                                }

                                UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                                subBaseSetting.UpdateWriterInfo(true, false);

                                mainViewModel.BusyHelper.IsBusy = false;

                                sw.Stop();
                                double d = (double)((double)sw.ElapsedMilliseconds / 1000.0);
                                subBaseSetting.OperationTime = $"{d.ToString("F2")}s";
                            });
                        }
                        catch (Exception e)
                        {
                            UICoreFramework.Util.Singleton<Writer_Manager_Agent>.Instance.IsBusy = false;
                            mainViewModel.BusyHelper.IsBusy = false;
                            Console.WriteLine("UpdateFW-->" + e.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新基板固件(onlyshow group) hx1 group + hx2 Group
        /// </summary>
        public ViewModels.HT8.GroupWriterViewModel GroupWriterView { get; private set; }

        public void UpdateGroupWriterFW()
        {
            // The static GroupWriterViewIsOpen flag keeps a second dialog from opening; it is
            // cleared after the modal dialog returns.
            if (ViewModels.HT8.GroupWriterViewModel.GroupWriterViewIsOpen)
            {
                return;
            }

            ViewModels.HT8.GroupWriterViewModel.GroupWriterViewIsOpen = true;

            dynamic settings = new ExpandoObject();
            settings.Title = Lang.UpdateBaseBoardFW;
            settings.Owner = WindowEx.GetTopWindow();
            settings.ShowInTaskbar = false;

            var svm = new ViewModels.HT8.GroupWriterViewModel();

            //目前下一版本固件的版本号
            List<string> FWFolderPath = GroupWriter.GetFWFileList();
            // The newest version is taken from the last file in the list: the name after the last
            // backslash, then the text after the first underscore, up to the last dot. Example:
            // "...\FW_1.2.3.bin" gives "1.2.3"; any step that finds no separator leaves the
            // version unset.
            if (FWFolderPath.Count > 0)
            {
                string tempString = FWFolderPath[FWFolderPath.Count - 1];
                int index = tempString.LastIndexOf("\\");
                if (index > 0)
                {
                    tempString = tempString.Substring(index + 1);
                    index = tempString.IndexOf("_");
                    if (index > 0)
                    {
                        tempString = tempString.Substring(index + 1);
                        index = tempString.LastIndexOf(".");
                        if (index > 0)
                        {
                            svm.NewestFWFileVersion = tempString.Substring(0, index);
                        }
                    }
                }
            }

            svm.UpdateWriter();
            // GroupWriterView is set only while the dialog is open and reset to null afterwards.
            GroupWriterView = svm;

            windowManager.ShowDialog(svm, null, settings);

            GroupWriterView = null;
            ViewModels.HT8.GroupWriterViewModel.GroupWriterViewIsOpen = false;
        }

        #endregion

        #region Executing Actions

        private void ExecuteAction(string strAction, bool bDownloadFlag = false)
        {
            if (subBaseSetting != null)
            {
                // The smart-setting check runs only when downloading, settings are not yet
                // downloaded and page 1 is showing; failing it cancels the action, and if the user
                // chose the link, page 2 is opened through TabSelIndex.
                if (bDownloadFlag && !Settings.HasDownload && TabSelIndex == 1)
                {
                    //IF里面只做弹窗显示
                    if (subBaseSetting.IsNeedCheckSmartSetting())
                    {
                        bool clickLink = false;
                        if (!subBaseSetting.CheckSmartSettingAndSaveBeforeExecuteAction(out clickLink))
                        {
                            if (clickLink)
                            {
                                TabSelIndex = 2;
                            }

                            return;
                        }
                    }
                }

                // The sub view model runs the named writer action with the same download flag.
                subBaseSetting.ExecuteAction(strAction, bDownloadFlag);
            }
        }
        #endregion

        #region Close File

        public void CloseFile(CheckFileInfoModel checkM, bool isSaveHistoryWriterSetting = true)
        {
            // Order: history row refreshed (and optionally written to XML), native MCU info
            // released, sub view unsubscribed, deactivated if active and removed from the
            // conductor, then the model cleared; the caller removes the model from FileList.
            if (checkM != null)
            {
                UpdateSomeInfo(projectRecentViewModel.HistorySettingList, checkM);
                if (isSaveHistoryWriterSetting)
                {
                    ProjectRecentViewModel.SaveHistoryWriterSetting(projectRecentViewModel.HistoryWriterSettingXmlPath, projectRecentViewModel.HistorySettingList);
                }

                IC_Manager_Agent.ReleaseData(ref checkM.mcuInfoNBit.pInfo);

                checkM.subBaseSetting.Unsubscribe();
                if (checkM.subBaseSetting.IsActive)
                {
                    //Deactivate
                    baseSettingViewModel.DeactivateItem(checkM.subBaseSetting, true);
                }

                baseSettingViewModel.Items.Remove(checkM.subBaseSetting);

                checkM.Clear();
            }
        }

        /// <summary>
        /// 关闭Tab档
        /// </summary>
        public void OnTabClose(object obj)
        {
            // The last remaining tab can never be closed.
            if (FileList.Count <= 1)
            {
                return;
            }

            CheckFileInfoModel data = obj as CheckFileInfoModel;
            int index = -1;
            bool IsSelected = false;
            if (data != null)
            {
                // The tab is found by Id rather than by path, so two tabs with the same path
                // cannot be confused.
                index = Tool.IndexOf(FileList, m => m.Id.Equals(data.Id));
                IsSelected = data.IsSelected;
            }

            // CloseFile does nothing for a null or non-model argument.
            CloseFile(data, true);

            if (index >= 0)
            {
                FileList.RemoveAt(index);
            }

            GC.Collect();

            // If the closed tab was selected, the tab now at the same index, or the new last tab,
            // becomes selected. Example: closing selected tab 2 of 3 leaves 2 tabs, so index 2
            // becomes 1.
            if (index >= 0)
            {
                if (IsSelected)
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
        #endregion

        #region Tab Control
        public void OnTabChecked(object obj)
        {
            // Ignored unless the model is selected and its path differs (case-sensitive) from the
            // current one, so clicking the active tab again does nothing.
            if (obj is CheckFileInfoModel data && data.IsSelected && !data.FilePath.Equals(currentfilepath))
            {
                subBaseSetting = data.subBaseSetting;
                IC_Manager_Agent.McuInfoNBit = data.mcuInfoNBit;
                IsHT32 = data.mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE;
                IsShowApprovalSheet = IsHT32 || data.Settings.FileType == ManagerType.emFileType.emPND_FileType;
                IsEnableApprovalSheet = IsShowApprovalSheet && data.Settings.FileType != ManagerType.emFileType.emPND_FileType;
                Settings = data.Settings;
                // Switching tabs always marks the new tab's settings as not downloaded and
                // refreshes its writer info.
                Settings.HasDownload = false;
                subBaseSetting.UpdateWriterInfo(true, false);

                subBaseSetting.OnTabChecked();

                currentfilepath = data.FilePath;

                OnTabSelectionChanged();
            }
        }

        /// <summary>
        /// 滚动至某个比例
        /// </summary>
        /// <param name="p">范围为0.0 - 1.0</param>
        public void ScrollTo(double p)
        {
            // Values outside 0.0 to 1.0 are ignored; the view reacts to the tabScroll message.
            if (p >= 0.0 && p <= 1.0)
            {
                IoC.Get<IEventAggregator>().PublishOnUIThread(new MyActionMessage { sAction = "tabScroll", sMessage = p });
            }
        }

        public void OnTabAdd()
        {
            // Adding is refused once 31 tabs are open; the page and scroll refresh only if
            // OpenProject changed the tab count, so reopening an already open path skips them.
            if (FileList.Count < 31)
            {
                int oldCount = FileList.Count;
                OpenProject();
                if (oldCount != FileList.Count)
                {
                    OnTabSelectionChanged();
                    ScrollTo(1.0);
                }
            }
        }
        #endregion

        #region File Monitor

        /// <summary>
        /// 开启档案监视器
        /// </summary>
        /// <param name="strFilePath"></param>
        public void OpenFileMonitor(string strFilePath)
        {
            // Watches a single file name inside its directory; each call replaces directoryMonitor
            // with a new watcher.
            string strDirPath = Path.GetDirectoryName(strFilePath);
            string strFile = Path.GetFileName(strFilePath);
            directoryMonitor = new DirectoryMonitor(strDirPath, strFile);
            directoryMonitor.FileChangeHandler += new FileSystemEventHandler(directoryMonitor_FileChangeHandler);
            directoryMonitor.Start();
        }

        private void directoryMonitor_FileChangeHandler(object sender, FileSystemEventArgs e)
        {
            // The prompt shows only if the changed file still exists.
            if (File.Exists(e.FullPath))
            {
                Growl.Ask("文件已修改，是否重新載入？", isConfirmed =>
                {
                    return true;
                }, "");
            }
        }
        #endregion

        #region Smart Setting


        /// <summary>
        /// 一键智能设定
        /// </summary>
        public void QuicklySmartSetting()
        {
            if (subBaseSetting != null)
            {
                // Does nothing until a file is loaded.
                subBaseSetting.QuicklySmartSetting();
            }
        }

        /// <summary>
        /// 复原出厂设定
        /// </summary>
        public void ResetSmartSetting()
        {
            if (subBaseSetting != null)
            {
                // Does nothing until a file is loaded.
                subBaseSetting.ResetSmartSetting();
            }
        }

        /// <summary>
        /// 将UI内容保存到AP区或档案
        /// </summary>
        /// <returns></returns>
        private bool SaveSetting()
        {
            // Returns false when no file is loaded, which makes SaveSmartSetting skip saving.
            bool value = false;
            if (subBaseSetting != null)
            {
                value = subBaseSetting.SaveSetting();
            }
            return value;
        }

        /// <summary>
        /// 将档内设置更新到UI
        /// </summary>
        /// <returns></returns>
        private bool CheckSmartSetting()
        {
            // Returns false when no file is loaded, which makes DownloadSmartSetting skip the
            // download.
            bool value = false;
            if (subBaseSetting != null)
            {
                value = subBaseSetting.CheckSmartSetting();
            }

            return value;
        }

        /// <summary>
        /// 下载智能设定
        /// </summary>
        public void DownloadSmartSetting()
        {
            // The download runs only after the sub view confirms the smart settings.
            if (CheckSmartSetting())
            {
                ExecuteAction("DownloadSmartProgrammingSettings", true);
            }
        }

        /// <summary>
        /// 更新档内容
        /// </summary>
        public void AutoSmartSetting()
        {
            if (subBaseSetting != null)
            {
                // Does nothing until a file is loaded.
                subBaseSetting.AutoSmartSetting();
            }
        }

        /// <summary>
        /// 检验设定合理性
        /// </summary>
        /// <returns></returns>
        private bool CheckSmartSetting2()
        {
            // Always true for non-HT32 files; for HT32, result 0 passes, 1 and 2 show their
            // warnings and fail, and any other non-zero code fails without a message.
            bool value = true;
            if (IsHT32)
            {
                var temp = subBaseSetting as ViewModels.HT32.HT32SubBaseSettingViewModel;
                if (temp != null)
                {
                    int check = temp.smartProgrammingViewModel.CheckSmartSetting2();

                    value = check == 0;
                    string tip = "";
                    if (check == 1)
                    {
                        tip = Lang.SmartSettingTip6;
                    }
                    else if (check == 2)
                    {
                        tip = Lang.SmartSettingTip2;
                    }

                    if (tip.Length > 0)
                    {
                        MessageBox.Show(tip, Lang.Warning);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// 保存设定
        /// </summary>
        public void SaveSmartSetting()
        {
            // After a passing check and a successful UI save, HT32 hex or bin files go through the
            // save-as-h32 flow; everything else is saved in place.
            bool rt = CheckSmartSetting2();
            if (rt && SaveSetting())
            {
                string filepath = currentfilepath.ToLower();
                if (IsHT32 && (filepath.EndsWith(".hex") || filepath.EndsWith(".bin")))
                {
                    SaveAsProjectToh32InSmartSetting();
                }
                else
                {
                    SaveFile(currentfilepath);
                }
            }
        }


        #endregion
    }
}

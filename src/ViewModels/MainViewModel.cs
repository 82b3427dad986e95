/*
 * Acts as the application shell: it holds one active screen, owns the menu view model and busy
 * indicator, and hooks the main window's Win32 message loop. The constructor exits the process if
 * another listed program is running. Once the view loads, InitWindowProc reads INI settings,
 * registers an optional broadcast message, and starts the IC and writer managers with the window
 * handle. MainWindowProc routes progress, text, writer and device-change messages, and compares
 * connected writers with cached lists. It can also open a file on request and write the download
 * result as flags in Setting.ini. While the window is inactive, a timer polls for other listed
 * programs and kills them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Message;
using HOPE5000.Model;
using HOPE5000.ViewModels.HT8;
using HOPE5000.ViewModels.HT8.Voice;
using Syvadex.Util;
using UICoreFramework;
using UICoreFramework.Util;
using Action = System.Action;
using Application = System.Windows.Application;
using MessageBox = HandyControl.Controls.MessageBox;

namespace HOPE5000.ViewModels
{
    //
    // 摘要:
    //     Factory for the application shell.
    [Export(typeof(MainViewModel))]
    public class MainViewModel : Conductor<object>.Collection.OneActive, IShell
    {
        /// <summary>
        /// Created in the constructor with this shell as its owner; the handlers below read its
        /// writer flags and open views through it.
        /// </summary>
        public MenuViewModel ActiveMenu { get; set; }

        /// <summary>
        /// IsBusy controls two things here: it blocks closing the window and it turns off the
        /// Ctrl+Alt+Shift shortcuts.
        /// </summary>
        public BusyIndicatorHelper BusyHelper { get; private set; }
        /// <summary>
        /// The custom message ids are offsets above the Windows WM_USER base (0x400), the range
        /// kept for private window messages; MainWindowProc switches on them.
        /// </summary>
        public const int WM_USER = 1024;
        public const int WM_SETMESSAGE = WM_USER + 200;
        public const int WM_UPDATE_PROGRESS_RANGE = WM_USER + 800;
        public const int WM_UPDATE_PROGRESS_POS = WM_USER + 801;
        public const int WM_UPDATE_MESSAGE = WM_USER + 802;
        public const int WM_WRITER_CHANGED = WM_USER + 803;
        /// <summary>
        /// Standard Windows device-change message; its wParam carries one of the DBT_ event codes
        /// below.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x0219;


        public const int DBT_DEVICEARRIVAL = 0x8000;//就是指一个设备或媒体已被插入一块，现在可用。 
        public const int DBT_CONFIGCHANGECANCELED = 0x0019; // 要求更改当前的配置（或取消停靠硬件）的请求已被取消 
        public const int DBT_CONFIGCHANGED = 0x0018;//当前的配置已更改，由于码头或取消码头。 
        public const int DBT_CUSTOMEVENT = 0x8006;//自定义的事件发生。lParam的消息是指向DEV_BROADCAST_HDR的结构。 
        public const int DBT_DEVICEQUERYREMOVE = 0x8001; //审批删除一个设备或媒体作品。任何应用程序也不能否认这一要求，并取消删除。 
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;  //请求删除一个设备或媒体部分已被否决。该设备或媒体已不可用。 
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004; //一个设备或媒体部分已被删除。 
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;   //一个设备或媒体部分被删除。无法停止使用的设备或媒体。 
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;//一个设备特定的事件发生。 
        public const int DBT_DEVNODES_CHANGED = 0x0007;//已发生更改一些设备，可能会导致的设备的重新配置 
        public const int DBT_QUERYCHANGECONFIG = 0x0017;//该请求的更改当前配置（或码头）的许可本应用程序。 
        public const int DBT_USERDEFINED = 0xFFFF;//该wParam的值表明的lParam消息的第一个成员是一个以null结尾的字符串。
        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public MainViewModel()
        {
            BusyHelper = new BusyIndicatorHelper();
            // Static reference to the shell instance, reachable from other classes through
            // mainView.
            mainView = this;

            _events = IoC.Get<IEventAggregator>();
            _events.Subscribe(this);
            ActiveMenu = new MenuViewModel(this);
            try
            {
                // The names are checked in order; the name at index 2 is shown to the user under a
                // display label instead of its process name.
                string[] arrayToOpen = { "HOPE3000", "HOPE3200", "HP5_ProgrammingInterface" };
                int nTotalProcessNum = 0;
                for (int i = 0; i < arrayToOpen.Length; i++)
                {
                    Process[] process = Process.GetProcessesByName(arrayToOpen[i]);
                    if (process.Length > 0)
                    {
                        var names = arrayToOpen[i];
                        if (i == 2)
                        {
                            names = "HOPE5000 Command Line Tool";
                        }
                        MessageBox.Show(string.Format(Lang.Hope5000OpenTip0, names));
                        nTotalProcessNum++;
                        // Stops at the first running program, so only one message box appears
                        // before the process exits.
                        break;
                    }
                }
                if (nTotalProcessNum > 0)
                {
                    // Ends the whole process once the user dismisses the modal message, before the
                    // shell is ever shown.
                    Environment.Exit(0);
                }
            }
            catch (Exception es)
            {
                // A failure while listing processes is only logged, and start-up goes on.
                Console.WriteLine("TimeCallback error:" + es.Message);
            }
        }
        protected override void OnViewLoaded(object view)
        {
            // The handlers are attached before the base call. InitWindowProc runs last because it
            // needs the window's HwndSource, which exists once the view has loaded.
            var window = (Window)view;
            window.Closing += WindowClosing;
            window.Activated += MainWindow_Activated;
            window.Deactivated += MainWindow_Deactivated;
            base.OnViewLoaded(view);
            InitWindowProc(window);
        }
        void WindowClosing(object send, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while a busy operation runs, so the user cannot exit in the
            // middle of one.
            if (BusyHelper.IsBusy)
            {
                e.Cancel = true;
                return;
            }
            ActiveMenu.Close();
            // Each leftover temp file is deleted on its own; a failure on one is logged and the
            // others are still tried.
            foreach (var item in TempFileList)
            {
                if (File.Exists(item))
                {
                    try
                    {
                        File.Delete(item);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            var window = (Window)send;
            // Only Deactivated is detached, so a deactivation during shutdown cannot create or
            // restart the polling timer; the timer is then disposed.
            window.Deactivated -= MainWindow_Deactivated;
            if (TimerForHope3000 != null)
            {
                TimerForHope3000.Dispose();
            }
            Console.WriteLine("WindowClose...");
        }
        /// <summary>
        /// Wraps the main window's Win32 handle; it is used for the message hook and is passed to
        /// the native managers.
        /// </summary>
        private System.Windows.Interop.HwndSource hwndSource;
        public void InitWindowProc(Window window)
        {
            // With no HwndSource there is no handle to hook, so nothing below is set up.
            hwndSource = PresentationSource.FromVisual(window) as System.Windows.Interop.HwndSource;
            if (hwndSource == null)
                return;
            // Setting.ini is read from the parent of the base directory. For a base of D:\a\b\,
            // the trailing backslash is dropped to give D:\a\b, then the last segment is cut,
            // giving D:\a\Setting.ini.
            var path = AppDomain.CurrentDomain.BaseDirectory;
            if (path.EndsWith(@"\"))
                path = path.Substring(0, path.Length - 1);
            path = path.Substring(0, path.LastIndexOf(@"\"));
            TestSettingIniPath = string.Format(@"{0}\Setting.ini", path);
            // If no BroadcastMessage name is set, WM_BROADCAST stays -1 and ThreadIndex keeps its
            // default 0, so broadcast handling stays off.
            var text = INIOperation.IniReadvalue("INFO", "BroadcastMessage", TestSettingIniPath).Trim();
            if (!string.IsNullOrEmpty(text))
            {
                // RegisterWindowMessage returns the same id to every process that registers the
                // same string, so another process can send this window that message.
                WM_BROADCAST = RegisterWindowMessage(text);
                // ThreadIndex picks which broadcasts this instance answers and which INI keys it
                // reads and writes. A missing or non-numeric ID gives -1, which MainWindowProc
                // treats as no match.
                text = INIOperation.IniReadvalue("Current ID", "ID", string.Format(@"{0}ConfigID.ini", AppDomain.CurrentDomain.BaseDirectory)).Trim();
                if (!string.IsNullOrEmpty(text))
                {
                    if (!int.TryParse(text, out ThreadIndex))
                    {
                        ThreadIndex = -1;
                    }

                }
                else
                {
                    ThreadIndex = -1;
                }
            }
            // The hook is added before the handle goes to the managers, so any message sent to the
            // handle from then on reaches MainWindowProc.
            hwndSource.AddHook(MainWindowProc);
            Singleton<IC_Manager_Agent>.Instance.InitialICManager(hwndSource.Handle);
            ActiveMenu.projectRecentViewModel.UpdateData();
            // This callback runs once the writer manager is initialized. It sets up the group
            // writer on the same handle and records which writers of each kind are connected.
            Singleton<Writer_Manager_Agent>.Instance.InitialWriterManager(hwndSource.Handle, () =>
            {
                Singleton<GroupWriter>.Instance.InitialGroupWriter(hwndSource.Handle, Writer_Manager_Agent.WM_GROUPWRITER_NOTIFY);
                var d = Singleton<GroupWriter>.Instance.UpdateDevice();
                ActiveMenu.HasGroupWriterConnect = d.Count > 0;
                // These caches are the baseline that CheckGroupWriterDevice and
                // CheckOtherWriterDevice compare against on later device changes.
                GroupWriterCache = d;

                var w = Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(true, uint.MaxValue);
                ActiveMenu.HasOtherWriterConnect = w.Count > 0;
                OtherWriterCache = w;

                // Firmware updates start only when no base-setting view exists; they run on the UI
                // thread for each writer kind that is connected.
                if (ActiveMenu.subBaseSetting == null)
                {
                    Action sub = () =>
                    {
                        if (ActiveMenu.HasGroupWriterConnect)
                        {
                            ActiveMenu.UpdateGroupWriterFW();
                        }
                        if (ActiveMenu.HasOtherWriterConnect)
                        {
                            ActiveMenu.UpdateOtherWriterFW();
                        }
                    };
                    Execute.OnUIThread(sub);
                }
            });
        }

        /// <summary>
        /// Win32 call that maps a message name to a message id shared across processes; it returns
        /// 0 on failure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Ansi)]
        public static extern int RegisterWindowMessage(string message);//返回一个32位整数值 

        /// <summary>
        /// -1 means no broadcast message is registered; MainWindowProc checks this before comparing
        /// msg.
        /// </summary>
        int WM_BROADCAST = -1;
    /// <summary>
    /// Holds the native info of the file opened by OpenMainFile; it is released before each new
    /// open and again when a download finishes.
    /// </summary>
    HOPE5000.Core.MCU_INFO_NBIT mcuInfo = new HOPE5000.Core.MCU_INFO_NBIT();
        private int ThreadIndex;
        private string TestSettingIniPath;
        /// <summary>
        /// A due time of Timeout.Infinite suspends the timer, so polling runs only while the window
        /// is inactive.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            if (TimerForHope3000 != null)
            {
                try
                {
                    TimerForHope3000.Change(Timeout.Infinite, 1000);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }
        }
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                GC.Collect();

                // The first deactivation creates the timer and later ones restart it: the first
                // tick comes after 100 ms, then one every 1000 ms.
                if (TimerForHope3000 != null)
                {
                    TimerForHope3000.Change(100, 1000);
                }
                else
                {
                    TimerForHope3000 = new System.Threading.Timer(new TimerCallback(TimeCallback), this, 100, 1000);

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }
        /// <summary>
        /// Paths of temporary files shared across the application; WindowClosing deletes any that
        /// still exist.
        /// </summary>
        public static readonly List<string> TempFileList = new List<string>();
        public static MainViewModel mainView;
        /// <summary>
        /// 轮询HOPE3000.exe是否启动，如果启动把它杀了，并弹出提示
        /// </summary>
        /// <param name="obj"></param>
        void TimeCallback(object obj)
        {
            // Runs on a thread-pool thread, so the warning is sent to the UI thread with
            // Execute.OnUIThread.
            try
            {
                string[] arrayToClose = { "HOPE3000", "HOPE3200" };
                Action sub = null;
                for (int i = 0; i < arrayToClose.Length; i++)
                {
                    Process[] process = Process.GetProcessesByName(arrayToClose[i]);
                    if (process.Length > 0)
                    {
                        // Only the first process with each name is killed per tick; any other
                        // instance is killed on a later tick.
                        process[0].Kill();
                        if (sub == null)
                        {
                            sub = () => HandyControl.Controls.Growl.WarningGlobal(string.Format(Lang.Hope5000OpenTip1, arrayToClose[i]));
                        }
                        Execute.OnUIThread(sub);
                    }
                }
            }
            catch (Exception es)
            {
                Console.WriteLine("TimeCallback error:" + es.Message);
            }
        }
        /// <summary>
        /// Polling timer for TimeCallback; null until the window is first deactivated.
        /// </summary>
        private Timer TimerForHope3000;
        /// <summary>
        /// Last known group-writer list. It is null until first filled, and CheckGroupWriterDevice
        /// treats null as meaning any present device is new.
        /// </summary>
        List<WriterInfoModel> GroupWriterCache;
        public List<WriterInfoModel> OtherWriterCache;
        private readonly IEventAggregator _events;


        public void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (BusyHelper.IsBusy) return;
            if (e == null) return;
            if (e.KeyboardDevice.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift))
            {
                if (e.Key == Key.T)
                {
                    if (IC_Manager_Agent.CanUseInternalFunction())
                    {
                        ActiveMenu.OpenInternalFunction();
                    }
                    return;
                }
                if (e.Key == Key.I)
                {
                    if (IC_Manager_Agent.CanUseInternalFunction())
                    {
                        ActiveMenu.OpenSelectIC();
                    }
                    return;
                }
            }
        }
        private void GetWriterInfo()
        {
            // Publishes an UpdateWriterInfo action message from a background task; the aggregator
            // delivers it to handlers on the UI thread.
            Task.Factory.StartNew(() =>
            {
                _events.PublishOnUIThreadAsync(new MyActionMessage() { sAction = "UpdateWriterInfo", sMessage = null });
            });
        }
        private void PrepareWriterParam(WriterInfoModel w, MCU_INFO_NBIT info)
        {
            // Goes on only if the writer has a nonzero DeviceType and the native info has a
            // nonzero InfoType and a non-null MCU pointer; otherwise the info is left unchanged.
            if (w != null && info != null
                && w.writerStruct.DeviceType != 0
                && (info.pInfo.InfoType != 0) && info.pInfo.MCU_Info != IntPtr.Zero)
            {
                object mcuInfo = null;
                // Turns the native info into a managed structure, writes the writer's DeviceType
                // into it, and stores it back before reading writer parameters from it.
                if (IC_Manager_Agent.GetMcuInfo(info.pInfo, ref mcuInfo) && mcuInfo != null
                    && Syvadex.Util.Tool.SetFieldValueEx(mcuInfo, "DeviceType", w.writerStruct.DeviceType))
                {
                    IC_Manager_Agent.UpdateMcuInfo<Object>(ref info.pInfo, ref mcuInfo, true);
                    object param = null;
                    if (IC_Manager_Agent.GetWriterParam(mcuInfo, ref param) && param != null)
                    {
                        // Stays empty for structures that are neither 8-bit nor 32-bit, and then
                        // no programming package is chosen.
                        var programmingPackages = "";
                        if (mcuInfo is HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit)
                        {
                            var mcu8Bit = (HOPE5000.Core.MCU_INFO_8BIT.MCU_Info_8Bit)mcuInfo;
                            programmingPackages = mcu8Bit.OptionalItems.SupportProgrammingPackages;
                        }
                        else if (mcuInfo is HOPE5000.Core.MCU_INFO_32BIT.MCU_Info_32Bit)
                        {
                            var mcu32Bit = (HOPE5000.Core.MCU_INFO_32BIT.MCU_Info_32Bit)mcuInfo;
                            programmingPackages = mcu32Bit.OptionalItems.SupportProgrammingPackages;
                        }
                        if (programmingPackages.Length > 0)
                        {
                            // Empty entries are dropped, so A,,B yields A and B, and A is chosen.
                            var programmingPackagesStrings = programmingPackages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (programmingPackagesStrings.Length > 0)
                            {
                                Syvadex.Util.Tool.TryUpdateFieldValue(param, "UserSelectProgrammingPackage", programmingPackagesStrings[0]);
                            }
                        }
                        // ParameterType stays emNoneParam if the field cannot be read; the
                        // software version string is looked up from it.
                        var ParameterType = ManagerType.emParamType.emNoneParam;
                        Syvadex.Util.Tool.GetFieldValue(mcuInfo, "ParameterType", ref ParameterType);
                        var version = BaseSettingViewModel.GetSWVersionStr(ParameterType);
                        Syvadex.Util.Tool.TryUpdateFieldValue(param, "SW_Version", version);
                        // Sets the buzzer off and skips the firmware-version check. The order
                        // matters: the parameters go into the managed info first, then the managed
                        // info goes back into the native structure.
                        Syvadex.Util.Tool.TryUpdateFieldValue(param, "BuzzerControl", (byte)0);
                        Syvadex.Util.Tool.TryUpdateFieldValue(param, "IgnoreCheckFirmwareVersion", true);
                        IC_Manager_Agent.UpdateWriterParam(ref mcuInfo, param);
                        IC_Manager_Agent.UpdateMcuInfo<Object>(ref info.pInfo, ref mcuInfo, true);
                    }

                }

            }
        }
        private bool OpenMainFile(string fileName)
        {
            bool bRet = false;
            // The previous file's native data is released before a new file is opened, even when
            // fileName turns out not to exist.
            IC_Manager_Agent.ReleaseData(ref mcuInfo.pInfo);
            if (fileName.Length > 0 && File.Exists(fileName))
            {
                mcuInfo = new MCU_INFO_NBIT();
                mcuInfo.pInfo = IC_Manager_Agent.OpenFile(fileName, ref mcuInfo.mcuName, ref mcuInfo.bodyIndexInDriver);
                // Takes the bare file name after the last backslash for use in error keys:
                // C:\x\a.hex gives a.hex. With no backslash, LastIndexOf returns -1 and the whole
                // name is kept.
                var name = fileName.Substring(fileName.LastIndexOf(@"\") + 1);
                // The open counts as successful only with a nonzero type, a non-null info pointer
                // and a non-empty MCU name.
                if (mcuInfo.pInfo.InfoType != 0 && mcuInfo.pInfo.MCU_Info != IntPtr.Zero && !string.IsNullOrEmpty(mcuInfo.mcuName))
                {
                    // Only the first supported, connected writer is used; if none is connected,
                    // nothing is downloaded and no flags are written.
                    var writerList = Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(mcuInfo, true);
                    var index = writerList.Count;
                    if (index > 0)
                    {
                        var writer = writerList[0].writerStruct;
                        PrepareWriterParam(writerList[0], mcuInfo);
                        // This callback runs when the download ends. It releases the native data,
                        // writes F{ThreadIndex}_OpenFile as TRUE or FALSE, adds an error entry on
                        // failure, and writes F{ThreadIndex}_Download = TRUE last.
                        Singleton<Writer_Manager_Agent>.Instance.ExecuteWriterAction(mcuInfo.pInfo, "DownloadFile", writer, true, (actionResult) =>
                        {
                            bRet = actionResult == 0;
                            IC_Manager_Agent.ReleaseData(ref mcuInfo.pInfo);
                            INIOperation.IniWritevalue("Flag", string.Format("F{0}_OpenFile", ThreadIndex), bRet.ToString().ToUpper(), TestSettingIniPath);

                            if (!bRet)
                            {
                                // The error code is written in decimal, then in hex: 255 becomes
                                // 255(0xFF).
                                INIOperation.IniWritevalue("Flag", string.Format("F{0}_DownloadFile_{1}_Error", ThreadIndex, name), string.Format("{0}(0x{1})", actionResult, actionResult.ToString("X")), TestSettingIniPath);
                            }
                            INIOperation.IniWritevalue("Flag", string.Format("F{0}_Download", ThreadIndex), "TRUE", TestSettingIniPath);

                        });
                    }
                }
                else
                {
                    // A failed open records the IC manager's last error the same way. Both paths
                    // end with the Download flag set to TRUE.
                    INIOperation.IniWritevalue("Flag", string.Format("F{0}_OpenFile", ThreadIndex), "FALSE", TestSettingIniPath);
                    var error = Singleton<IC_Manager_Agent>.Instance.GetLastError();
                    INIOperation.IniWritevalue("Flag", string.Format("F{0}_OpenFile_{1}_Error", ThreadIndex, name), string.Format("{0}(0x{1})", error, error.ToString("X")), TestSettingIniPath);
                    INIOperation.IniWritevalue("Flag", string.Format("F{0}_Download", ThreadIndex), "TRUE", TestSettingIniPath);
                }
            }
            return bRet;
        }
        /// <summary>
        /// Hands formatting to the base-setting view when it exists and returns an empty string
        /// otherwise; callers pass either a string or a Func&lt;string&gt;.
        /// </summary>
        private string ShowComplexInfo(object info)
        {
            var str = "";
            if (ActiveMenu != null && ActiveMenu.subBaseSetting != null)
            {
                str = ActiveMenu.subBaseSetting.ShowComplexInfo(info);
            }
            return str;
        }
        private void CheckUsbDevices()
        {
            // Runs on the UI dispatcher and waits for it. It lists Plug and Play entities with
            // ConfigManagerErrorCode 0 and logs those whose names mention HID.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0"))
                {
                    foreach (ManagementObject device in searcher.Get())
                    {
                        object name = device["Name"];
                        if (name != null)
                        {
                            string test = name.ToString();
                            if (test != null && (test.Contains("HID") || test.Contains("Human Interface Device")))
                            {
                                Console.WriteLine("Found Human Interface Device: " + test);
                                Console.WriteLine("Device ID: " + device["DeviceID"]);
                            }

                        }
                        
                    }
                }
            }));
        }
        private void CheckGroupWriterDevice(int evenType,IntPtr wparam, IntPtr lparam)
        {
            // bIn is true only for arrival. A removal still refreshes the list and the connect
            // flag, but never starts a firmware update or shows a tip.
            var bIn = DBT_DEVICEARRIVAL == evenType;
            // Hands the raw message parameters to GroupWriter before its device list is read
            // again.
            GroupWriter.GWD_OnDeviceChanged(wparam, lparam);
            var d = Singleton<GroupWriter>.Instance.UpdateDevice();

            // A change is detected in three cases: there is no cache and a device is now present,
            // the counts differ, or the counts match but a current name is missing from the cache.
            // For example, cache [A,B] against [A,C] is a change because C is new.
            var update = false;
            if (GroupWriterCache == null)
            {
                update = d.Count > 0;
            }
            else
            {
                update = GroupWriterCache.Count != d.Count;
                if (!update && d.Count > 0)
                {

                    foreach (var item in d)
                    {
                        var iIndex = GroupWriterCache.IndexOf(m => m.Name == item.Name);
                        if (iIndex < 0)
                        {
                            update = true;
                            break;
                        }
                    }
                }
            }
            // The cache is replaced even when the change is not acted on below, such as while the
            // group writer is busy, so the next event compares with this list.
            GroupWriterCache = d;
            if (update && !Singleton<GroupWriter>.Instance.IsBusy && ActiveMenu != null)
            {
                var connect = d.Count > 0;
                ActiveMenu.HasGroupWriterConnect = connect;
                // An open group-writer view just refreshes its list. Otherwise, on arrival only,
                // the recent-projects screen starts a firmware update and any other screen shows a
                // tip.
                if (GroupWriterViewModel.GroupWriterViewIsOpen)
                {
                    if (ActiveMenu.GroupWriterView != null)
                    {
                        Console.WriteLine("GroupWriterView.UpdateWriter...");
                        ActiveMenu.GroupWriterView.UpdateWriter();
                    }
                }
                else if (connect)
                {
                    if (bIn)
                    {
                        if (ActiveItem != null && ActiveItem is ProjectRecentViewModel)
                        {
                            Console.WriteLine("Execute.OnUIThread...");
                            Action sub = () =>
                            {
                                ActiveMenu.UpdateGroupWriterFW();
                            };
                            // Posted without awaiting, so the window procedure returns before the
                            // firmware update runs.
                            Execute.OnUIThreadAsync(async () => sub());
                        }
                        else
                        {
                            Func<string> subW = () => { return Lang.BaseBoardTip0; };
                            ShowComplexInfo(subW);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same detection and response as CheckGroupWriterDevice, but for other supported
        /// writers, through the writer manager with its own cache and busy flag.
        /// </summary>
        private void CheckOtherWriterDevice(int evenType)
        {
            var bIn = DBT_DEVICEARRIVAL == evenType;
            // This is the same query that fills the cache in InitWindowProc, so the two lists are
            // comparable.
            var d = Singleton<Writer_Manager_Agent>.Instance.GetSupportAndConnectedDevice(true, uint.MaxValue);

            var update = false;
            if (OtherWriterCache == null)
            {
                update = d.Count > 0;
            }
            else
            {
                update = OtherWriterCache.Count != d.Count; 

                if (!update && d.Count > 0)
                {

                    foreach (var item in d)
                    {
                        var iIndex = OtherWriterCache.IndexOf(m => m.Name == item.Name);
                        if (iIndex < 0)
                        {
                            update = true;
                            break;
                        }
                    }
                }
            }
            OtherWriterCache = d;
            if (update && !Singleton<Writer_Manager_Agent>.Instance.IsBusy && ActiveMenu != null)
            {
                var connect = d.Count > 0;
                ActiveMenu.HasOtherWriterConnect = connect;
                if (OtherWriterViewModel.OtherWriterViewIsOpen)
                {
                    if (ActiveMenu.OtherWriterView != null)
                    {
                        Console.WriteLine("OtherWriterView.UpdateWriter...");
                        ActiveMenu.OtherWriterView.UpdateWriter();
                    }
                }
                else if (connect)
                {
                    if (bIn)
                    {
                        if (ActiveItem != null && ActiveItem is ProjectRecentViewModel)
                        {
                            Console.WriteLine("Execute.OnUIThread UpdateOtherWriterFW...");
                            Action sub = () =>
                            {
                                ActiveMenu.UpdateOtherWriterFW();
                            };
                            Execute.OnUIThreadAsync(async () => sub());
                        }
                        else
                        {
                            Func<string> subW = () => { return Lang.OtherDeviceTip; };
                            ShowComplexInfo(subW);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every message is passed on: the hook returns zero and leaves handel unchanged, so WPF's
        /// own processing still runs.
        /// </summary>
        private IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handel)
        {
            // The registered broadcast id is checked first because it is assigned at run time and
            // cannot be a case label.
            if (WM_BROADCAST != -1 && msg == WM_BROADCAST)
            {
                Console.WriteLine("WM_BROADCAST:" + msg);
                // wParam names the target instance; only the instance whose ThreadIndex matches
                // reads its Thread{n}_File entry and opens that file.
                var threadIndex = (int)wparam;
                if (ThreadIndex != -1 && ThreadIndex == threadIndex)
                {
                    var fileName = INIOperation.IniReadvalue("Current File", string.Format("Thread{0}_File", ThreadIndex), TestSettingIniPath).Trim();
                    OpenMainFile(fileName);
                }
            }
            else
            {
                switch (msg)
                {
                    case WM_UPDATE_PROGRESS_RANGE:
                        // lParam carries the progress range; position updates are applied only
                        // while a progress bar is showing.
                        BusyHelper.SetRange((long)lparam);
                        break;
                    case WM_UPDATE_PROGRESS_POS:
                        if (BusyHelper.IsBusy && BusyHelper.IsShowProgress)
                            BusyHelper.ProgressValue = (int)lparam;
                        break;
                    case WM_UPDATE_MESSAGE:
                        // lParam points to a UTF-16 string. One key brings up a warning box; any
                        // other text becomes the group-writer view's message or, if that view is
                        // absent, the busy text.
                        var nopinion = System.Runtime.InteropServices.Marshal.PtrToStringUni(lparam);
                        if ("IDS_NEED_01UF_WARNING" == nopinion)
                        {
                            Execute.OnUIThreadAsync(async () =>
                                    HandyControl.Controls.MessageBox.Show(Lang.SpecialICTip,
                                    Lang.Tip));
                        }
                        else
                        {


                            if (ActiveMenu != null && ActiveMenu.GroupWriterView != null)
                            {
                                ActiveMenu.GroupWriterView.MessageStr = Singleton<Writer_Manager_Agent>.Instance.GetMessage(nopinion);
                            }
                            else
                            {
                                nopinion = ShowComplexInfo(nopinion);
                                BusyHelper.BusyText = nopinion;
                            }
                        }
                        break;
                    case WM_WRITER_CHANGED:
                        Console.WriteLine("WM_WRITER_CHANGED...");
                        // Ignored while the writer manager is busy; otherwise an open
                        // firmware-update view refreshes and writer info is published again.
                        if (Singleton<Writer_Manager_Agent>.Instance.IsBusy)
                            break;
                        if (InternalUpdateFwViewModel.InternalUpdateFwViewIsOpen && ActiveMenu.InternalUpdateFwView != null)
                        {
                            ActiveMenu.InternalUpdateFwView.UpdateWriter();
                        }
                        GetWriterInfo();
                        break;
                    case WM_DEVICECHANGE:
                        // Only arrival and removal-complete events are handled; both caches are
                        // checked again, group writers first.
                        int aa = (int)wparam;
                        if (aa == DBT_DEVICEARRIVAL || aa == DBT_DEVICEREMOVECOMPLETE)
                        {
                            var bIn = DBT_DEVICEARRIVAL == aa;
                            Console.WriteLine(bIn ? "DBT_DEVICEARRIVAL..." : "DBT_DEVICEREMOVECOMPLETE...");
                            CheckGroupWriterDevice(aa, wparam, lparam);
                            CheckOtherWriterDevice(aa);
                        }
                        break;
                    default:
                        break;
                }
            }
            return IntPtr.Zero;
        }

    }

}

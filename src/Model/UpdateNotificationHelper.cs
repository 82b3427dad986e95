/*
 * Checks a server for a newer build of the application and, if one exists, offers it through a
 * tray balloon, then downloads and launches it. StartUpdateCheck runs NeedToUpdate on a background
 * thread. NeedToUpdate asks the native AppUpdate plugin for the server file name, derives the
 * local download path and the version from it, and compares versions. Clicking the balloon opens
 * an UpdateAppViewModel window and starts Download on a second thread, whose progress callback
 * feeds that view model. UI work from these worker threads is marshalled through the owner
 * window's Dispatcher, and after a successful download the installer runs through a self-deleting
 * script.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Drawing;
using System.Threading;
using Caliburn.Micro;
using Application = System.Windows.Application;
using System.Text.RegularExpressions;
using HOPE5000.Langs;
using HOPE5000.ViewModels;
using Form = System.Windows.Forms.Form;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HOPE5000.Model
{
    public class UpdateNotificationHelper
    {
        private readonly IWindowManager _windowManager;
        private readonly Window _ownerWindow;
        /// <summary>
        /// Tray icon created in the constructor; its balloon tip is the entry point for the
        /// download, and Dispose hides and releases it.
        /// </summary>
        private NotifyIcon _notifyIcon;
        private HttpClientAdapter _httpAdapter;
        /// <summary>
        /// Kept in a field so the delegate handed to HttpClientAdapter stays referenced while the
        /// download runs.
        /// </summary>
        private ProgressCallbackDelegate _progressCallback;
        /// <summary>
        /// Set when the balloon is clicked; Dispose aborts it if it is still running.
        /// </summary>
        private Thread _downloadThread;

        /// <summary>
        /// Set by NeedToUpdate from the plugin's file name. _serverFile is the download source,
        /// _localFile the checked target path under the roaming application-data folder,
        /// _serveFileName the default name in the save dialog, and _serverVer the version shown in
        /// the balloon.
        /// </summary>
        private string _serverFile;
        private string _localFile;
        private string _serveFileName;
        private string _serverVer;

        /// <summary>
        /// Created on balloon click before the download thread starts; while it is null, OnProgress
        /// does nothing.
        /// </summary>
        private UpdateAppViewModel _updateApp;

        /// <summary>
        /// NeedToUpdate treats a true result as the go-ahead and uses the ref string as the server
        /// file name.
        /// </summary>
        [DllImport("Plugins\\AppUpdate\\AppUpdate.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetAppFileNameServer(string wstrServerAppName, ref string wstrAPPFileNameServer);

        /// <summary>
        /// Receives the version text cut from the server file name and the local version with every
        /// v removed; a true result triggers the notification.
        /// </summary>
        [DllImport("Plugins\\AppUpdate\\AppUpdate.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CompareServerVersionHigherLocalVersion(string wstrServerVersion, string wstrLocalVersion);

        /// <summary>
        /// The owner's Dispatcher is used for UI calls from worker threads, and the tray icon is
        /// created here so it exists before any balloon is shown.
        /// </summary>
        public UpdateNotificationHelper(Window ownerWindow)
        {
            _ownerWindow = ownerWindow;
            _windowManager = IoC.Get<IWindowManager>();
            InitializeNotifyIcon();
        }

        /// <summary>
        /// 开始异步检查更新
        /// </summary>
        public void StartUpdateCheck()
        {
            // The native calls run on this thread so they do not hold up the caller; IsBackground
            // lets the process exit without waiting for it.
            Thread updateThread = new Thread(CheckUpdateInBackground)
            {
                IsBackground = true
            };
            // The apartment state must be set before Start, which is why it comes first.
            updateThread.SetApartmentState(ApartmentState.STA);
            updateThread.Start();
        }

        /// <summary>
        /// 后台检查更新
        /// </summary>
        private void CheckUpdateInBackground()
        {
            // A notification is shown only when every step of NeedToUpdate succeeds and the server
            // version compares higher.
            if (NeedToUpdate())
            {
                ShowUpdateNotification();
            }
        }

        /// <summary>
        /// 确定是否需要更新
        /// </summary>
        /// <returns></returns>
        private bool NeedToUpdate()
        {
            string wstrAPPFileNameServer = "";
            bool needUpdate = false;
            // A false result here skips all the path and version work and is returned as is.
            needUpdate = GetAppFileNameServer("HOPE5000", ref wstrAPPFileNameServer);
            if (needUpdate)
            {
                _serverFile = wstrAPPFileNameServer;
                // Downloads go to a HOPE5000 folder under the roaming application-data directory,
                // created on first use.
                string wageDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\HOPE5000\\";
                if (!Directory.Exists(wageDirectory))
                {
                    Directory.CreateDirectory(wageDirectory);
                }

                string baseDirectory = Path.GetFullPath(wageDirectory);
                string localFile = Path.GetFullPath(Path.Combine(baseDirectory, wstrAPPFileNameServer));
                // Guards the combined path. A server name such as ..\x.exe resolves outside
                // baseDirectory and fails StartsWith, and an empty name resolves to baseDirectory
                // itself and fails the length test; either way no update is offered.
                if (!localFile.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase)
                    || localFile.Length == baseDirectory.Length)
                {
                    return false;
                }

                _localFile = localFile;

                _serveFileName = wstrAPPFileNameServer;
                // Takes the shortest text between HOPE5000V and Build, so HOPE5000V2.1.0Build5.exe
                // gives 2.1.0; with no match, an empty server version goes to the comparison.
                Regex regex = new Regex(@"HOPE5000V(.*?)Build");
                Match match = regex.Match(wstrAPPFileNameServer);
                string tempServerVer = match.Success ? match.Groups[1].Value : string.Empty;
                _serverVer = tempServerVer;

                string wstrLocalVersion = BaseSettingViewModel.SW_Version;

                if (!string.IsNullOrEmpty(wstrLocalVersion))
                {
                    // Lower-cases the text and removes every v, so V2.0.3 becomes 2.0.3, the same
                    // form as the text cut from the server name.
                    wstrLocalVersion = wstrLocalVersion.ToLower().Replace("v", "");
                }

                needUpdate = CompareServerVersionHigherLocalVersion(tempServerVer, wstrLocalVersion);
            }

            return needUpdate;
        }

        /// <summary>
        /// Progress callback reached through HttpClientAdapter; it forwards the values to the
        /// update window in the argument order UpdateProgress takes, and always returns true.
        /// </summary>
        private bool OnProgress(double dProgress, int nTotalSize, int nRecevied)
        {
            _updateApp?.UpdateProgress(dProgress, nRecevied, nTotalSize);
            return true;
        }

        /// <summary>
        /// 显示错误提示
        /// </summary>
        /// <param name="message"></param>
        private void ShowErrorMessage(string message)
        {
            // Invoke blocks the calling worker thread until the message box is closed.
            _ownerWindow.Dispatcher.Invoke(new Action(() =>
            {
                HandyControl.Controls.MessageBox.Show(message, Lang.error);
            }));
        }

        /// <summary>
        /// 显示更新提示（托盘弹窗）
        /// </summary>
        private void ShowUpdateNotification()
        {
            _ownerWindow.Dispatcher.Invoke(new Action(() =>
            {
                // The balloon shows for 3000 ms with the server version formatted into the
                // localized text; clicking it runs the handler set up in InitializeNotifyIcon.
                _notifyIcon.ShowBalloonTip(3000,
                "HOPE5000",
                string.Format(Lang.UpdateAppTip1, _serverVer),
                ToolTipIcon.Info);
            }));
        }

        /// <summary>
        /// 初始化托盘图标和菜单
        /// </summary>
        private void InitializeNotifyIcon()
        {
            _notifyIcon = new NotifyIcon
            {
                Icon = SystemIcons.Information,
                Visible = true
            };

            // 创建右键菜单
            var contextMenu = new System.Windows.Forms.ContextMenu();
            // This only menu item hides the icon without disposing it.
            var closeItem = new System.Windows.Forms.MenuItem("关闭提示");

            // 添加菜单项点击事件
            closeItem.Click += (s, e) =>
            {
                var closeAndHideFloatingDialog = new Action(() =>
                    {
                        _notifyIcon.Visible = false;
                    });

                closeAndHideFloatingDialog();
            };

            contextMenu.MenuItems.Add(closeItem);
            _notifyIcon.ContextMenu = contextMenu;

            // 修改文字提示点击事件
            _notifyIcon.BalloonTipClicked += (s, e) =>
            {
                // The update window is created synchronously on the UI thread before the download
                // thread starts, so _updateApp is already set when the first progress report
                // arrives.
                _ownerWindow.Dispatcher.Invoke(new Action(() =>
                {
                    _updateApp = new UpdateAppViewModel(_serverFile);
                    var windowSettings = new Dictionary<string, object>
                    {
                        { "Owner", _ownerWindow },
                        { "ShowInTaskbar", false },
                        { "WindowStartupLocation", WindowStartupLocation.CenterOwner }
                    };
                    IoC.Get<IWindowManager>().ShowWindow(_updateApp, null, windowSettings);
                }));

                // Each balloon click starts a new download thread and replaces _downloadThread.
                _downloadThread = new Thread(Download)
                {
                    IsBackground = true
                };
                _downloadThread.Start();
            };
        }

        private void Download()
        {
            try
            {
                _progressCallback = new ProgressCallbackDelegate(OnProgress);
                // The adapter gets an absolute path built from the assembly's folder, while the
                // DllImport declarations above use the relative path.
                string strFilePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string dllPath = Path.Combine(strFilePath, @"Plugins\AppUpdate\AppUpdate.dll");
                _httpAdapter = new HttpClientAdapter(dllPath, _progressCallback);
                var downLoadResult = _httpAdapter.DownLoadFile(_serverFile, _localFile);

                if (!downLoadResult)
                {
                    // 下载失败：显示提示
                    ShowErrorMessage(Lang.UpdateAppTip2);
                }
                else
                {
                    // 下载成功：提示保存并运行安装包
                    _ownerWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // The save prompt only offers a copy of the file. Unless a copy attempt
                        // fails, the installer is then run from _localFile whatever the answer.
                        if (HandyControl.Controls.MessageBox.Show(Application.Current.MainWindow, Lang.UpdateAppTip0, Lang.Tip, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                            {
                                Filter = "*.exe|*.exe",
                                AddExtension = true,
                                RestoreDirectory = true,
                                FileName = _serveFileName
                            };
                            var saveResult = saveFileDialog.ShowDialog();
                            if (saveResult == true)
                            {
                                string savePath = saveFileDialog.FileName;
                                try
                                {
                                    // Overwrites any existing file at the chosen path; a failed
                                    // copy shows a localized error and returns before the
                                    // installer is run.
                                    File.Copy(_localFile, savePath, overwrite: true);
                                }
                                catch (IOException ex)
                                {
                                    ShowErrorMessage(Lang.CopyFileErrTip0);
                                    Console.WriteLine(ex.Message);
                                    return;
                                }
                                catch (UnauthorizedAccessException ex)
                                {
                                    ShowErrorMessage(Lang.CopyFileErrTip1);
                                    Console.WriteLine(ex.Message);
                                    return;
                                }
                                File.Copy(_localFile, savePath, overwrite: true); // true: 覆盖已存在文件
                            }
                        }

                        // After a successful launch, the main window is closed, but only if it
                        // exists, is loaded and its dispatcher is not shutting down.
                        var runResult = RunExe(_localFile);
                        if (!runResult)
                        {
                            ShowErrorMessage(Lang.UpdateAppTip2);
                            return;
                        }

                        var mainWindow = Application.Current.MainWindow;
                        if (mainWindow != null && mainWindow.IsLoaded && !mainWindow.Dispatcher.HasShutdownStarted)
                        {
                            mainWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                mainWindow.Close();
                            }));
                        }
                    }));
                }
            }
            catch (DllNotFoundException ex)
            {
                // Plugin failures, including a missing DLL or export, are only written to the
                // console; no message is shown to the user.
                Console.WriteLine($"找不到第三方 DLL：{ex.Message}");
            }
            catch (EntryPointNotFoundException ex)
            {
                Console.WriteLine($"DLL 导出函数不存在：{ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"调用失败：{ex.Message}\n{ex.StackTrace}");
            }
        }

        public bool RunExe(string exePath)
        {
            if (!File.Exists(exePath))
            {
                Console.WriteLine($"未找到指定的 EXE 文件：{exePath}");
                return false;
            }

            // A .cmd script is placed next to the installer and named after it; % is doubled in
            // both paths because cmd would otherwise treat it as a variable marker.
            string batPath = exePath + ".cmd";
            string batExePath = exePath.Replace("%", "%%");
            string batSelfPath = batPath.Replace("%", "%%");

            using (var writer = new StreamWriter(batPath, false, System.Text.Encoding.UTF8))
            {
                try
                {
                    writer.WriteLine("@echo off");
                    writer.WriteLine("chcp 65001");
                    writer.WriteLine("setlocal");
                    // start /w waits for the installer to exit, then the script deletes the
                    // installer and finally itself.
                    writer.WriteLine("start /w \"\" \"" + batExePath + "\"");
                    writer.WriteLine("del /q \"" + batExePath + "\"");
                    writer.WriteLine("del /q \"" + batSelfPath + "\"");
                }
                finally
                {
                    writer.Close();
                }
            }

            // Runs the script through the shell with its console window hidden and returns without
            // waiting, so true only means the script was started.
            var si = new System.Diagnostics.ProcessStartInfo
            {
                FileName = batPath,
                UseShellExecute = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };

            System.Diagnostics.Process.Start(si);
            return true;
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        public void Dispose()
        {
            // Hiding the icon before Dispose removes it from the tray; nulling the field makes a
            // second call skip this block.
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }

            if (_downloadThread != null && _downloadThread.IsAlive)
            {
                _downloadThread.Abort();
            }
        }
    }
}

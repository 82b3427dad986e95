/*
 * Lets only one copy of the application run at a time, using a named mutex built from the entry
 * assembly's name. A second launch passes the first process's main window handle to
 * WindowEx.SetShowForegroundWindow and exits before any XAML loads. A log writer appends
 * timestamped lines to log.txt, and a dispatcher exception handler formats exception details into
 * that log.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using UICoreFramework.Util;
using System.Reflection;
using System.Runtime.InteropServices;

namespace HOPE5000
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {


        public App()
        {
            // The instance check comes before InitializeComponent, so a duplicate launch exits
            // before any application resources load.
            if (InstanceExist())
            {
                Environment.Exit(0);
            }

            InitializeComponent();

        }

        /// <summary>
        /// Kept in a field so the named mutex stays referenced, and owned, while this instance
        /// runs.
        /// </summary>
        Mutex mutex;
        private bool InstanceExist()
        {
            bool createdNew;
            // The mutex is requested as initially owned; createdNew comes back false when another
            // process already holds a mutex of the same name.
            mutex = new Mutex(true, Assembly.GetEntryAssembly().GetName().Name, out createdNew);
            if (!createdNew)
            {
                var current = System.Diagnostics.Process.GetCurrentProcess();
                foreach (System.Diagnostics.Process exection in System.Diagnostics.Process.GetProcessesByName(current.ProcessName))
                {
                    // Only the first process found with the same name and a different Id is
                    // brought forward.
                    if (exection.Id != current.Id)
                    {
                        WindowEx.SetShowForegroundWindow(exection.MainWindowHandle);
                        break;
                    }
                }

            }
            return !createdNew;
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            SaveLog(string.Format("{0}-{1}@@{2}\nStackTrace--->{3}", e.Exception.Source, e.Exception.TargetSite.ToString(), e.Exception.Message, e.Exception.StackTrace));
        }

        public static void SaveLog(string msg, bool isError = true)
        {
            string file = AppDomain.CurrentDomain.BaseDirectory + "log.txt";
            // A false isError leaves the label empty, so the line reads "[time]:msg". The file is
            // created on first write.
            File.AppendAllText(file, string.Format("[{0}]{1}:{2}\n", DateTime.Now.ToString(), isError ? "程序异常" : "", msg), System.Text.Encoding.UTF8);
        }


        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int ShellExecute(IntPtr hwnd,
                 string lpszOp,
                 string lpszFile,
                 string lpszParams,
                 string lpszDir,
                 int FsShowCmd);
    }

}

/*
 * Allows only one running copy of the application and logs any exception that reaches the WPF
 * dispatcher unhandled. The constructor checks for another instance before the XAML is loaded. If
 * one exists, that instance's window is brought forward and this process exits. SaveLog is static,
 * so any code can append to the same log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using UICoreFramework.Util;

namespace HOPE5000
{
    public partial class App : Application
    {
        /// <summary>
        /// Platform-invoke declaration of the Unicode ShellExecute entry point in shell32.dll.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public extern static int ShellExecute(IntPtr hwnd, string lpszOp, string lpszFile, string lpszParams, string lpszDir, int FsShowCmd);

        /// <summary>
        /// Kept in a field so the named mutex stays referenced for the life of the process, and
        /// later launches keep seeing it as already created.
        /// </summary>
        private Mutex mutex;

        public App()
        {
            // The check runs before InitializeComponent, so a second copy exits without loading
            // any XAML resources.
            if (this.InstanceExist())
            {
                Environment.Exit(0);
            }

            this.InitializeComponent();
        }

        private bool InstanceExist()
        {
            bool ret;
            // The mutex is named after the entry assembly. ret is true only when this process
            // created it, and the process then also owns it.
            mutex = new Mutex(true, Assembly.GetEntryAssembly().GetName().Name, out ret);
            if (!ret)
            {
                Process instance = Process.GetCurrentProcess();
                Process[] processes = Process.GetProcessesByName(instance.ProcessName);
                // Picks the first process with the same name but a different Id, and passes its
                // main window handle on. Only the first match is used.
                foreach (Process process in processes)
                {
                    if (process.Id != instance.Id)
                    {
                        WindowEx.SetShowForegroundWindow(process.MainWindowHandle);
                        break;
                    }
                }
            }
            // True means another copy already holds the mutex.
            return !ret;
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Packs source, target site, message and stack trace into one entry.
            string msg = string.Format("{0}-{1}@@{2}\nStackTrace--->{3}"
                                                        , e.Exception.Source
                                                        , e.Exception.TargetSite.ToString()
                                                        , e.Exception.Message
                                                        , e.Exception.StackTrace);
            SaveLog(msg, true);
        }

        public static void SaveLog(string msg, bool isError = true)
        {
            string logPath = AppDomain.CurrentDomain.BaseDirectory + "log.txt";
            // Appends one line per call in UTF-8, prefixed with the local time and, when isError
            // is set, a fixed error label.
            File.AppendAllText(logPath, string.Format("[{0}]{1}:{2}\n", DateTime.Now.ToString(), isError ? "程序异常" : "", msg), Encoding.UTF8);
        }

    }
}

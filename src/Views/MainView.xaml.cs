/*
 * Sets up the main window. It moves the window to the top-left corner when the window is larger
 * than the primary screen. It then reads the CheckVersion flag from AppData\INI\Config.ini. When
 * that flag is 1 and both update plugin DLLs exist, it creates one update helper that starts
 * checking once the window has loaded and is disposed when the window closes. Key presses are
 * handed to the MainViewModel.
 */
using HOPE5000.Model;
using Syvadex.Util;
using System;
using System.IO;
using System.Windows;

namespace HOPE5000.Views
{
	/// <summary>
	/// MainView.xaml 的交互逻辑
	/// </summary>
	public partial class MainView : Window
	{
		public MainView()
		{
			this.InitializeComponent();
			double primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
			double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
			// For example, a window 900 high on a screen 768 high is placed at (20,20). Manual is
			// needed so that Left and Top take effect.
			if (primaryScreenHeight < base.Height || primaryScreenWidth < base.Width)
			{
				base.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
				base.Left = 20.0;
				base.Top = 20.0;
			}
			string str = AppDomain.CurrentDomain.BaseDirectory + "AppData\\";
			IniFile config = new IniFile(str + "INI\\Config.ini", false);
			string SecValue = config.IniReadvalue("AppConfig", "CheckVersion");
			// A missing or empty key skips the update check, while a non-numeric value makes
			// int.Parse throw inside the constructor.
			if (!string.IsNullOrEmpty(SecValue) && int.Parse(SecValue) == 1)
			{
				bool canCheckUpdate = true;
				string appupdatedllpath = AppDomain.CurrentDomain.BaseDirectory + "Plugins\\AppUpdate\\AppUpdate.dll";
				string adaptedllpath = AppDomain.CurrentDomain.BaseDirectory + "Plugins\\AppUpdate\\HttpClientAdapter.dll";
				// Both files are checked separately, so each missing one gets its own message
				// before the check is dropped.
				if (!File.Exists(appupdatedllpath))
				{
					global::HandyControl.Controls.MessageBox.Show($"未找到{appupdatedllpath}");
					canCheckUpdate = false;
				}
				if (!File.Exists(adaptedllpath))
				{
					global::HandyControl.Controls.MessageBox.Show($"未找到{adaptedllpath}");
					canCheckUpdate = false;
				}
				if (canCheckUpdate)
				{
					// Both handlers capture this single instance, so the helper that is started is
					// the same one that is disposed.
					UpdateNotificationHelper _updateHelper = new UpdateNotificationHelper(this);
					Loaded += delegate
					{
						_updateHelper.StartUpdateCheck();
					};
					Closed += delegate
					{
						_updateHelper.Dispose();
					};
				}
			}
		}

		/// <summary>
		/// The hard cast requires DataContext to be a MainViewModel here.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			((HOPE5000.ViewModels.MainViewModel)DataContext).Window_PreviewKeyDown(sender, e);
		}
	}
}

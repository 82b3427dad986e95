/*
 * Passes the window's Closing event, with the sender and the CancelEventArgs, to
 * HT32ReadLockICInfoViewModel. The Cancel flag on those args lets the view model keep the window
 * open.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32ReadLockICInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32ReadLockICInfoView : Window
    {
        public HT32ReadLockICInfoView()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT32.HT32ReadLockICInfoViewModel)?.WindowClosing(this, e);
        }

       
    }
}

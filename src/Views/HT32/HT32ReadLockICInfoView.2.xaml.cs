/*
 * Code-behind for the HT32 read-lock IC info window; it only loads its XAML layout and has no
 * handlers of its own.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Message;
using System.Windows;
using UICoreFramework.Win32;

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

        
    }
}

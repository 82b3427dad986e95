/*
 * Window code-behind for the HT32 protected-area settings view; its constructor only loads the
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32ProtectedAreaSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32ProtectedAreaSettingView : Window
    {
        public HT32ProtectedAreaSettingView()
        {
            InitializeComponent();
        }


    }

}

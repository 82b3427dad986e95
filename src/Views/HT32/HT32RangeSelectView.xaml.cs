namespace HOPE5000.Views.HT32
{
    using System.Windows;
    using System.Windows.Controls;
    using HandyControl.Controls;
    using HOPE5000.Views.Helper;
    using HOPE5000.Views.Message;
    using HOPE5000_Mvvm;
    using Microsoft.Win32;

    /// <summary>
    /// HT32RangeSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32RangeSelectView : System.Windows.Window
    {
        public HT32RangeSelectView()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for a window whose layout comes entirely from XAML; it holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Syvadex.Util;
using HandyControl.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// IDESelectView.xaml 的互動邏輯
    /// </summary>
    public partial class IDESelectView : System.Windows.Window
    {
        public IDESelectView()
        {
            InitializeComponent();
        }
    }
}

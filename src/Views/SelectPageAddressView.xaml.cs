/*
 * Code-behind for the RangeSelectView window: the constructor loads the XAML layout, and the
 * Window_Loaded handler has an empty body, so loading does no extra work here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using UICoreFramework.Util;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Message;
using HOPE5000.Model;
using HOPE5000.Util;

namespace HOPE5000.Views
{
    /// <summary>
    /// RangeSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class RangeSelectView : Window
    {
        public RangeSelectView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

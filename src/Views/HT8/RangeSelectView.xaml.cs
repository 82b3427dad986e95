using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using HOPE5000.Message;
using HOPE5000.Core;
using HandyControl.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// RangeSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class RangeSelectView : System.Windows.Window
    {
        /// <summary>
        /// Code-behind only loads the XAML. Named buttons have no handlers here.
        /// </summary>
        public RangeSelectView()
        {
            InitializeComponent();
        }
    }

    public partial class MessageView : System.Windows.Window
    {
        /// <summary>
        /// MessageView shares this file but loads MessageView.xaml.
        /// </summary>
        public MessageView()
        {
            InitializeComponent();
        }

    }
}

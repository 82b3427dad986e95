/*
 * Code-behind for a message window; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// MessageView.xaml 的交互逻辑
    /// </summary>
    public partial class MessageView : Window
    {
        public MessageView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a WPF window with no logic beyond loading its XAML-defined content.
 */
using System.Windows;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// SimplyLCMView.xaml 的交互逻辑
    /// </summary>
    public partial class SimplyLCMView : Window
    {
        public SimplyLCMView()
        {
            InitializeComponent();
        }
    }
}

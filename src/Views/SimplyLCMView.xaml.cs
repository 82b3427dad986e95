/*
 * Code-behind for the SimplyLCMView window; its constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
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

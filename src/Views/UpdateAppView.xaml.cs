/*
 * Code-behind for a window whose content comes from its XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// UpdateAppView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateAppView : Window
    {
        public UpdateAppView()
        {
            InitializeComponent();
        }
    }
}

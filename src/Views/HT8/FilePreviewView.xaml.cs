/*
 * Code-behind for a window whose content is defined entirely in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// FilePreviewView.xaml 的交互逻辑
    /// </summary>
    public partial class FilePreviewView : Window
    {
        public FilePreviewView()
        {
            InitializeComponent();
        }
    }
}

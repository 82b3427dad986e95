/*
 * Code-behind of the file preview window; it only loads the window's XAML content.
 */
using System.Windows;

namespace HOPE5000.Views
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

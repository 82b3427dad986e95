/*
 * Code-behind for a user control whose constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// ProjectRecentView.xaml 的互動邏輯
    /// </summary>
    public partial class ProjectRecentView : UserControl
    {
        public ProjectRecentView()
        {
            InitializeComponent();
        }
    }
}

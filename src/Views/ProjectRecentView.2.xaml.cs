/*
 * Code-behind that only loads the view's XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// ProjectRecentView.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectRecentView : UserControl
    {
        public ProjectRecentView()
        {
            InitializeComponent();
        }
    }
}

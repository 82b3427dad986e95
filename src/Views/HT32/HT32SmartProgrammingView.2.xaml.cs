/*
 * Code-behind for the smart programming control; it only loads the markup-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32SmartProgrammingView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32SmartProgrammingView : UserControl
    {
        public HT32SmartProgrammingView()
        {
            InitializeComponent();
        }
    }
}

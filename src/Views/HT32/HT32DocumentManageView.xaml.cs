/*
 * Code-behind for the HT32 document management view; the constructor only loads its XAML content
 * and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32DocumentManageView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32DocumentManageView
    {
        public HT32DocumentManageView()
        {
            InitializeComponent();
        }

    }
}

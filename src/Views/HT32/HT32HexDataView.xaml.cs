/*
 * Code-behind for a user control; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32HexDataView.xaml 的互動邏輯
    /// </summary>
    public partial class HT32HexDataView : UserControl
    {
        public HT32HexDataView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the HT32 music hex data user control; it only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace HOPE5000.Views.HT32.Music
{
    /// <summary>
    /// HT32MusicHexDataView.xaml 的互動邏輯
    /// </summary>
    public partial class HT32MusicHexDataView : UserControl
    {
        public HT32MusicHexDataView()
        {
            InitializeComponent();
        }
    }
}

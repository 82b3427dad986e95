/*
 * Code-behind for a WPF window that only loads its XAML layout.
 */
namespace HOPE5000.Views.HT32
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HT32BinFileOpenModeSelectView.xaml
    /// </summary>
    public partial class HT32BinFileOpenModeSelectView : Window
    {
        public HT32BinFileOpenModeSelectView()
        {
            // Loads the XAML markup, so its controls exist once construction ends.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the HT32 music hex data edit window; its OK button asks the view model to close
 * with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32.Music
{
    /// <summary>
    /// HT32MusicHexDataModifyView.xaml 的互動邏輯
    /// </summary>
    public partial class HT32MusicHexDataModifyView : Window
    {
        public HT32MusicHexDataModifyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as cast and null-conditional call make this do nothing when DataContext is another
        /// type.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT32.Music.HT32MusicHexDataModifyViewModel)?.TryClose(true);
        }
    }
}

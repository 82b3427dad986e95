using System.Windows;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// Boot memory protection choice (HT32BootMemoryAPModeSettingViewModel). OK confirms it, Cancel
    /// closes with a false result.
    /// </summary>
    public partial class HT32BootMemoryAPModeSettingView : Window
    {
        public HT32BootMemoryAPModeSettingView()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT32.HT32BootMemoryAPModeSettingViewModel)?.TryClose(true);
        }
    }
}

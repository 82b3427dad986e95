/*
 * Window code-behind that hands the OK button click to its view model, which closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32AdvancedProtectionSettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class HT32AdvancedProtectionSettingsView : Window
    {
        public HT32AdvancedProtectionSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If DataContext is null or a different type, the click does nothing; otherwise the view
        /// model's TryClose receives 1.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT32.HT32AdvancedProtectionSettingsViewModel)?.TryClose(1);
        }
    }
}

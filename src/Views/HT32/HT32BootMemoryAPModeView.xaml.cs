/*
 * Code-behind that loads the view's XAML and closes the view model on OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32BootMemoryAPModeView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32BootMemoryAPModeView
    {
        public HT32BootMemoryAPModeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes through the view model's TryClose(1) only when the DataContext is an
        /// HT32BootMemoryAPModeViewModel; otherwise the click does nothing.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT32.HT32BootMemoryAPModeViewModel)?.TryClose(1);
        }

    }

}

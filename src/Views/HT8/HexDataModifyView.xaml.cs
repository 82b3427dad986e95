/*
 * Code-behind for a WPF window whose OK button asks the bound HexDataModifyViewModel to close,
 * passing true.
 */
using System.Windows;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// HexDataModifyView.xaml 的交互逻辑
    /// </summary>
    public partial class HexDataModifyView : Window
    {
        public HexDataModifyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The null-conditional cast makes the click do nothing when DataContext is not that view
        /// model.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT8.HexDataModifyViewModel)?.TryClose(true);
        }
    }
}

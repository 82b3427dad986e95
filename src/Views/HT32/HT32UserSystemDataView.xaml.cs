/*
 * WPF window code-behind that loads its XAML layout and passes block clicks on to the window's
 * view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32UserSystemDataView.xaml の相互作用ロジック
    /// </summary>
    public partial class HT32UserSystemDataView : Window
    {
        public HT32UserSystemDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked element's own data item goes to BlockIsChecked; if the window's DataContext
        /// is not that view model, the click is ignored.
        /// </summary>
        private void Block_Click(object sender, RoutedEventArgs e) => (DataContext as HOPE5000.ViewModels.HT32.HT32UserSystemDataViewModel)?.BlockIsChecked((sender as FrameworkElement)?.DataContext);
    }
}

/*
 * Window code-behind that hands its Loaded event and page clicks to the view model held in its
 * DataContext.
 */
namespace HOPE5000.Views.HT32
{
    using System.Windows;
    using System.Windows.Controls;
    using HandyControl.Controls;
    using Microsoft.Win32;

    /// <summary>
    /// HT32RangeSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32RangeSelectView : System.Windows.Window
    {
        public HT32RangeSelectView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is unset or of another type, so both handlers then do nothing.
        /// </summary>
        private HOPE5000.ViewModels.HT32.HT32RangeSelectViewModel ViewModel => DataContext as HOPE5000.ViewModels.HT32.HT32RangeSelectViewModel;

        private void Window_Loaded(object sender, RoutedEventArgs e) => ViewModel?.LoadView();

        /// <summary>
        /// Passes the clicked element's bound data item, or null when the sender is not a
        /// FrameworkElement.
        /// </summary>
        private void Page_Click(object sender, RoutedEventArgs e) => ViewModel?.PageIsChecked((sender as FrameworkElement)?.DataContext);
    }
}

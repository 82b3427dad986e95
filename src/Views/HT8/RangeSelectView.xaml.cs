/*
 * Window code-behind that passes page clicks and page-size changes on to its RangeSelectViewModel.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using HOPE5000.Message;
using HOPE5000.Core;
using HandyControl.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// RangeSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class RangeSelectView : System.Windows.Window
    {
        public RangeSelectView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is null when DataContext is some other type, and then both handlers do nothing.
        /// </summary>
        private HOPE5000.ViewModels.HT8.RangeSelectViewModel ViewModel => DataContext as HOPE5000.ViewModels.HT8.RangeSelectViewModel;

        /// <summary>
        /// Passes PageIsChecked the DataContext of the clicked element, not that of the window.
        /// </summary>
        private void Page_Click(object sender, RoutedEventArgs e) => ViewModel?.PageIsChecked((sender as FrameworkElement)?.DataContext);

        private void PageSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e) => ViewModel?.PageSizeChange();
    }
}

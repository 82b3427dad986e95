/*
 * Window code-behind that forwards its Loaded and Closing events to the ReadLockICInfoViewModel in
 * DataContext, passing itself along; if DataContext holds another type, both handlers do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// ReadLockICInfoView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ReadLockICInfoView : Window
    {
        public ReadLockICInfoView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) => (DataContext as HOPE5000.ViewModels.HT8.ReadLockICInfoViewModel)?.LoadView(this);

        /// <summary>
        /// Passing the CancelEventArgs on lets the view model set Cancel to keep the window open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) => (DataContext as HOPE5000.ViewModels.HT8.ReadLockICInfoViewModel)?.WindowClosing(this, e);
    }
}

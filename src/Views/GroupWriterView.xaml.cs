using Caliburn.Micro;
using HOPE5000.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// GroupWriterView.xaml 的互動邏輯
    /// </summary>
    public partial class GroupWriterView : Window
    {
        /// <summary>
        /// Window shell: loads the XAML; its closing goes to the view model.
        /// </summary>
        public GroupWriterView()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as GroupWriterViewModel)?.WindowClosing(sender, e);
        }
    }
}

using HOPE5000.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace HOPE5000.Views
{
    /// <summary>
    /// The files stored on a writer (DocumentManageViewModel): a row's Delete button and the window's
    /// closing go to the view model.
    /// </summary>
    public partial class DocumentManageView : Window
    {
        public DocumentManageView()
        {
            InitializeComponent();
        }

        private void DocRemove_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as DocumentManageViewModel)?.OnDocRemove(((FrameworkElement)sender).DataContext);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (DataContext as DocumentManageViewModel)?.WindowClosing(sender, e);
        }
    }
}

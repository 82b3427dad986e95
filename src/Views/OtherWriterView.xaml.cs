using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// Interaction logic for OtherWriterView
    /// </summary>
    public partial class OtherWriterView : Window
    {
        /// <summary>
        /// Window holding the cbWriterList combo box; its closing goes to the view model.
        /// </summary>
        public OtherWriterView()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.OtherWriterViewModel)?.WindowClosing(sender, e);
        }
    }
}

/*
 * WPF window code-behind that passes its closing event, with the cancel arguments, to its view
 * model.
 */
using System.Windows;

namespace HOPE5000.Views
{
    public partial class InternalUpdateFwView : Window
    {
        public InternalUpdateFwView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing if DataContext is unset or of another type.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.InternalUpdateFwViewModel)?.WindowClosing(sender, e);
        }
    }
}

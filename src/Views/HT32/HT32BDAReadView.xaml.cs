using System.ComponentModel;
using System.Windows;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// Reads the device ID and BDAs through the writer (HT32BDAReadViewModel). Closing goes through
    /// the view model, which refuses it while a read runs.
    /// </summary>
    public partial class HT32BDAReadView : Window
    {
        public HT32BDAReadView()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT32.HT32BDAReadViewModel)?.WindowClosing(this, e);
        }
    }
}

using System.Windows;

namespace HOPE5000.Views.HT8.Voice
{
    /// <summary>
    /// Modify dialog of a voice (PND) file's hex data.
    /// </summary>
    public partial class HT8HexDataModifyView : Window
    {
        public HT8HexDataModifyView()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT8.Voice.HT8HexDataModifyViewModel)?.TryClose(true);
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32.Music
{
    /// <summary>
    /// Smart-programming settings of a 32-bit file with music (HT32MusicSmartProgrammingViewModel).
    /// The buttons pass their step name (Tag) to the view model.
    /// </summary>
    public partial class HT32MusicSmartProgrammingView : UserControl
    {
        public HT32MusicSmartProgrammingView()
        {
            InitializeComponent();
        }

        private HOPE5000.ViewModels.HT32.Music.HT32MusicSmartProgrammingViewModel ViewModel => DataContext as HOPE5000.ViewModels.HT32.Music.HT32MusicSmartProgrammingViewModel;

        private static string Operation(object sender) => (sender as FrameworkElement)?.Tag as string;

        private void Add_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), true);

        private void Remove_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), false);

        private void Protection_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask("ProtectionOrBDA", (sender as CheckBox)?.IsChecked == true);

        private void Counter_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask("Counter", (sender as CheckBox)?.IsChecked == true);

        private void ProtectedArea_Click(object sender, RoutedEventArgs e) => ViewModel?.OpenProtectedAreaSetting(true);

        private void USDEdit_Click(object sender, RoutedEventArgs e) => ViewModel?.OpenUSDEditView("Code");

        // Only a choice the user makes runs the range step, not a value the view model sets.
        private void USDRom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb && (cb.IsDropDownOpen || cb.IsKeyboardFocusWithin))
                ViewModel?.SelectChangeRange("Code", Operation(sender));
        }
    }
}

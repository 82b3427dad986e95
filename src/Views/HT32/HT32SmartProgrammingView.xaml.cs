/*
 * Forwards each click in the HT32 smart programming view to the view model in DataContext: shared
 * buttons pass their Tag string as the operation name, and check boxes pass their checked state.
 */
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    public partial class HT32SmartProgrammingView:UserControl
    {
        public HT32SmartProgrammingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is any other type, and then every handler does nothing.
        /// </summary>
        private HOPE5000.ViewModels.HT32.HT32SmartProgrammingViewModel ViewModel => DataContext as HOPE5000.ViewModels.HT32.HT32SmartProgrammingViewModel;

        /// <summary>
        /// Null when the sender is not a FrameworkElement or its Tag is not a string.
        /// </summary>
        private static string Operation(object sender) => (sender as FrameworkElement)?.Tag as string;

        private void Add_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), true);

        private void Remove_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), false);

        /// <summary>
        /// An indeterminate box, with IsChecked null, passes false.
        /// </summary>
        private void Protection_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask("ProtectionOrBDA", (sender as CheckBox)?.IsChecked == true);

        private void Counter_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask("Counter", (sender as CheckBox)?.IsChecked == true);

        private void Range_Click(object sender, RoutedEventArgs e) => ViewModel?.OpenRangeSelect(Operation(sender));

        private void ProtectedArea_Click(object sender, RoutedEventArgs e) => ViewModel?.OpenProtectedAreaSetting(true);

        private void UserSystemData_Click(object sender, RoutedEventArgs e) => ViewModel?.OpenUserSystemDataSetting(true);

        private void BDA_Click(object sender, RoutedEventArgs e) => ViewModel?.OpenBDASetting();

        // checkBoot opens the protection dialog, then shows the file's flag again, whatever the click toggled.
        private void Boot_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.OpenAdvancedProtectionSetting();
            ViewModel?.NotifyOfPropertyChange(nameof(ViewModel.EnableBootMemoryProtection));
        }
    }
}

/*
 * Forwards the smart-programming panel's clicks to HT8SmartProgrammingViewModel.HandleTask. Add
 * and Remove pass the clicked element's string Tag as the operation, with true or false. The
 * counter check box passes "Counter" with its checked state. Nothing happens while the DataContext
 * is not that view model.
 */
using System.Windows;
using System.Windows.Controls;
using HOPE5000.ViewModels.HT8.Voice;

namespace HOPE5000.Views.HT8.Voice
{
    /// <summary>
    /// Smart programming settings of a voice (PND) file.
    /// </summary>
    public partial class HT8SmartProgrammingView : UserControl
    {
        public HT8SmartProgrammingView()
        {
            InitializeComponent();
        }

        private HT8SmartProgrammingViewModel ViewModel => DataContext as HT8SmartProgrammingViewModel;

        /// <summary>
        /// A sender that is not a FrameworkElement, or whose Tag is not a string, gives null as the
        /// operation.
        /// </summary>
        private static string Operation(object sender) => (sender as FrameworkElement)?.Tag as string;

        private void Add_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), true);

        private void Remove_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), false);

        private void Counter_Click(object sender, RoutedEventArgs e) => ViewModel?.HandleTask("Counter", (sender as CheckBox)?.IsChecked == true);
    }
}

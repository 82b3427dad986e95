/*
 * Code-behind for a WPF view that loads its XAML and limits a text box to hexadecimal input by
 * filtering key presses before the box receives them.
 */
using HOPE5000.ViewModels.HT8;
using System.Windows.Input;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// InternalFunctionView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class InternalFunctionView
    {
        public InternalFunctionView()
        {
            InitializeComponent();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the query handled stops it from routing further up the element tree.
            e.Handled = true;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Top-row digits count only with no modifier, so Shift+4 is rejected; numpad digits
            // pass with any modifier.
            bool isDigit = ((e.Key >= Key.D0 && e.Key <= Key.D9) && (e.KeyboardDevice.Modifiers == ModifierKeys.None)) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            // A–F pass plain or with Shift, so both cases are accepted; Ctrl+C is rejected.
            bool isHexLetter = ((e.Key >= Key.A && e.Key <= Key.F) && e.KeyboardDevice.Modifiers == ModifierKeys.None) || ((e.Key >= Key.A && e.Key <= Key.F) && e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
            bool isBackspace = (e.Key == Key.Back);
            bool isArrow = (e.Key == Key.Left) || (e.Key == Key.Right);

            if (isHexLetter || isDigit || isBackspace || isArrow)
            {
                e.Handled = false;
            }
            else
            {
                // Any other key, such as Delete, Space or Tab, is swallowed here and never reaches
                // the text box.
                e.Handled = true;
            }
        }
    }
}

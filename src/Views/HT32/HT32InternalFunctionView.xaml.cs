/*
 * A window whose code-behind limits a text box's key presses to hexadecimal digits and editing
 * keys, and leaves a bound command disabled.
 */
using System.Windows;
using System.Windows.Input;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32InternalFunctionView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32InternalFunctionView : Window
    {
        public HT32InternalFunctionView()
        {
            InitializeComponent();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute stays false, and marking the event handled stops further routing, so the
            // bound command cannot run.
            e.Handled = true;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Top-row digits count only with no modifier, so Shift+3 is rejected. Number-pad
            // digits pass with any modifier.
            bool isNumber = (e.Key >= Key.D0 && e.Key <= Key.D9 && e.KeyboardDevice.Modifiers == ModifierKeys.None) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool isHexLetter = (e.Key >= Key.A && e.Key <= Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.None) || (e.Key >= Key.A && e.Key <= Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.Shift);

            bool Backspace = e.Key == Key.Back;
            bool LeftAndRight = e.Key == Key.Left || e.Key == Key.Right;

            if (isNumber || isHexLetter || Backspace || LeftAndRight)
            {
                e.Handled = false;
            }
            else
            {
                // Every other key is swallowed, including Delete, Tab, Home, End and Ctrl
                // shortcuts.
                e.Handled = true;
            }
        }
    }
}

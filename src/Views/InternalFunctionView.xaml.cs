/*
 * Code-behind for a window laid out in XAML; it limits key input in a text box to hex editing keys
 * and answers its command bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syvadex.Util;
using HandyControl.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// InternalFunctionView.xaml 的互動邏輯
    /// </summary>
    public partial class InternalFunctionView : System.Windows.Window
    {
        public InternalFunctionView()
        {
            InitializeComponent();
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {            
        }

        /// <summary>
        /// Marks the query handled while CanExecute keeps its default false, so the bound command
        /// stays unavailable.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool a = ((e.Key >= Key.D0 && e.Key <= Key.D9 && e.KeyboardDevice.Modifiers == ModifierKeys.None) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9));//數字鍵盤
            bool b = ((e.Key >= Key.A && e.Key <= Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.None) || (e.Key >= Key.A && e.Key <= Key.F && (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)));//字母       
            bool d = (e.Key == Key.A && e.KeyboardDevice.Modifiers == ModifierKeys.Control);
            bool h = (e.Key == Key.V && e.KeyboardDevice.Modifiers == ModifierKeys.Control);
            bool i = (e.Key == Key.Back);//退格鍵
            bool l = ((e.Key == Key.Left) || (e.Key == Key.Right));
            bool m = ((e.Key == Key.Up) || (e.Key == Key.Down));
            // Only digits (top row unmodified, or numpad), A to F unmodified or with Shift,
            // Backspace and Left/Right pass. Any other key, Ctrl+A and Ctrl+V included, is marked
            // handled and never reaches the text box.
            if ((b || a || i || l))
            {
                e.Handled = false;
            }
    
            else
            {
                e.Handled = true;
            }
        }
    }
}

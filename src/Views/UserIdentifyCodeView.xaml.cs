/*
 * Code-behind for an identification-code window. Its text box handler lets through only letters,
 * digits, Backspace and Left/Right, and one command binding is marked handled without doing
 * anything.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HOPE5000.Views
{
    /// <summary>
    /// UserIdentifyCodeView.xaml 的交互逻辑
    /// </summary>
    public partial class UserIdentifyCodeView : Window
    {
        public UserIdentifyCodeView()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool bNumber = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            // Any letter key from A to Z counts, whatever modifiers are held.
            bool bHex = (e.Key >= Key.A && e.Key <= Key.Z) || (e.Key >= Key.A && e.Key <= Key.Z && e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
            bool bBackSpace = e.Key == Key.Back;
            bool bLeftRight = e.Key == Key.Left || e.Key == Key.Right;
            if (bHex || bNumber || bBackSpace || bLeftRight)
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Marks the query as handled so it stops routing further up the tree; CanExecute
            // itself is not set here.
            e.Handled = true;
        }
    }
}

/*
 * Window code-behind with the same pattern. Clicks forward the bound item of the clicked element
 * to the view model. A PreviewKeyDown filter driven by each text box's Tag limits typing to
 * digits, hex letters, backspace and horizontal arrows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// UserDefinedView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserDefinedView : Window
    {
        public UserDefinedView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The cast yields null for any other DataContext, which makes every click handler a no-op
        /// through the null-conditional calls.
        /// </summary>
        private HOPE5000.ViewModels.HT8.UserDefinedViewModel ViewModel => DataContext as HOPE5000.ViewModels.HT8.UserDefinedViewModel;

        /// <summary>
        /// The button's DataContext is the item it was templated for, and it is handed over
        /// unchanged, possibly null.
        /// </summary>
        private void PreloadFile_Click(object sender, RoutedEventArgs e) => ViewModel?.PreloadFile((sender as FrameworkElement)?.DataContext);

        private void PreviewFile_Click(object sender, RoutedEventArgs e) => ViewModel?.PreviewFile((sender as FrameworkElement)?.DataContext);

        private void DeleteUserDefinedGroup_Click(object sender, RoutedEventArgs e) => ViewModel?.DeleteUserDefinedGroup((sender as FrameworkElement)?.DataContext);

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.Tag is string type)
                {
                    if (!string.IsNullOrEmpty(type))
                    {
                        bool isNumber = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
                        bool pressedBackSpace = e.Key == Key.Back;
                        bool pressedArrow = e.Key == Key.Left || e.Key == Key.Right;

                        // A Tag that is null, not a string, or empty skips filtering entirely. Any
                        // other Tag starts from backspace and arrows only, so a Tag with neither
                        // "hex" nor "number" blocks typing.
                        bool approved = pressedBackSpace || pressedArrow;
                        if (type.Contains("hex"))
                        {
                            approved = approved || isNumber || (e.Key >= Key.A && e.Key <= Key.F) || (e.Key >= Key.A && e.Key <= Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
                        }
                        if (type.Contains("number"))
                        {
                            approved = approved || isNumber;
                        }

                        // Setting Handled during the preview stage stops the key before the
                        // TextBox processes it, and this includes Tab and Delete.
                        e.Handled = !approved;
                    }
                }
            }
        }
    }
}

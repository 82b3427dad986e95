/*
 * Code-behind for a window whose text boxes filter keystrokes according to their Tag.
 * PreviewKeyDown marks any key that is not allowed as handled, so the key never reaches the box.
 * Window_Loaded is empty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using UICoreFramework.Util;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Message;
using HOPE5000.Model;
using HOPE5000.Util;
using HOPE5000.ViewModels;
namespace HOPE5000.Views
{
    /// <summary>
    /// UserDefinedView.xaml 的交互逻辑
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

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                // A box without a string Tag, or with an empty one, is not filtered at all.
                string strTag = fe.Tag as string;
                if (!string.IsNullOrEmpty(strTag))
                {
                    bool bNumber = (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
                    bool bBackSpace = e.Key == Key.Back;
                    bool bLeftRight = e.Key == Key.Left || e.Key == Key.Right;
                    // In a tagged box, Backspace and the Left and Right keys always pass; every
                    // other key is blocked unless a tag word below allows it.
                    bool bNoPass = bBackSpace || bLeftRight ? true : false;
                    if (strTag.Contains("hex"))
                    {
                        // A tag containing "hex" also lets the digit keys and the A through F keys
                        // through, so both "3f" and "3F" can be typed.
                        bNoPass = bNoPass || bNumber || (e.Key >= Key.A && e.Key <= Key.F) || (e.Key >= Key.A && e.Key <= Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
                        // 16进制模式
                    }
                    if (strTag.Contains("number"))
                    {
                        // A tag containing "number" adds only the digit keys; a tag such as
                        // "hexnumber" gets the hex set, and a tag with neither word allows only
                        // the editing keys.
                        bNoPass = bNoPass ? true : bNumber;
                    }
                    // Setting Handled to true stops the key; for example, G is blocked in a "hex"
                    // box.
                    e.Handled = !bNoPass;
                }
            }

        }
    }
}

/*
 * Code-behind that loads the HT32 sLib settings view and filters key presses in text boxes by a
 * Tag marker: "hex" allows hex digits and "number" allows decimal digits.
 */
using HOPE5000.Views.HT32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32sLibSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32sLibSettingView
    {
        public HT32sLibSettingView()
        {
            InitializeComponent();
        }
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var b = sender as FrameworkElement;
            if (b != null)
            {
                var tag = b.Tag as string;
                if (!string.IsNullOrEmpty(tag))
                {
                    bool isNumber = ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9));
                    bool isAllow = e.Key == Key.Back;
                    bool isNextLocation = e.Key == Key.Left || e.Key == Key.Right;
                    // Backspace, Left and Right are accepted for every tagged box.
                    isAllow = isAllow ? isAllow : isNextLocation;
                    if (tag.Contains("hex"))
                    {
                        // Letter keys A to F are accepted with or without Shift, along with 0–9 on
                        // the main row and the numeric keypad.
                        isAllow = isAllow || isNumber || (e.Key >= Key.A && e.Key <= Key.F) || (e.Key >= Key.A && e.Key <= Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
                    }
                    if (tag.Contains("number"))
                    {
                        isAllow = isAllow ? isAllow : isNumber;
                    }
                    // Any other key, including Delete and Tab, is marked handled and never reaches
                    // the box; a Tag with neither marker leaves only Backspace, Left and Right.
                    e.Handled = !isAllow;
                }
            }
        }
    }
}

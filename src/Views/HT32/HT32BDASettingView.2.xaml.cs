/*
 * Filters keystrokes in this window's text boxes. Each box's Tag string selects hex or decimal
 * input, and any key outside the allowed set is marked handled so that the box never receives it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32BDASettingView.xaml 的交互逻辑
    /// </summary>
    public partial class HT32BDASettingView : Window
    {
        public HT32BDASettingView()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Boxes without a non-empty string Tag are left unfiltered.
            if(sender is FrameworkElement fe && fe.Tag is string s && !string.IsNullOrEmpty(s))
            {
                var upKey = (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                    (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);

                bool isHex = s.Contains("hex");
                bool isDecInput = s.Contains("number");

                //特殊按键
                var isBackSpace = e.Key == Key.Back;
                var isFunctional = e.Key == Key.Left || e.Key == Key.Right;

                // Backspace and the Left/Right arrows are allowed in every mode, so a Tag
                // containing neither keyword permits only these keys.
                bool allowed = isBackSpace || isFunctional;
                if (isHex)
                {
                    allowed = allowed || upKey ||
                        (e.Key >= Key.A && e.Key <= Key.F)
                        || (e.Key >= Key.A && e.Key <= Key.F && e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
                }
                if (isDecInput)
                {
                    allowed = allowed ? true : upKey;
                }

                // Handling the preview event blocks the key. For example, 'G' in a hex box is
                // blocked.
                e.Handled = !allowed;
            }
        }
    }
}

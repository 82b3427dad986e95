// Stand-in for HandyControl.Controls.MessageBox (HandyControl, not served by any registry): every shape the
// program calls exists on System.Windows.MessageBox, so each call is handed on to it.
using System.Windows;

namespace HandyControl.Controls
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption = null, MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption ?? string.Empty, button, icon, defaultResult);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption = null, MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            if (owner == null)
                return Show(messageBoxText, caption, button, icon, defaultResult);
            return System.Windows.MessageBox.Show(owner, messageBoxText, caption ?? string.Empty, button, icon, defaultResult);
        }
    }
}

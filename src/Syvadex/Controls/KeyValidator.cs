/*
 * Sorts WPF Key values for the hex editor: modifier keys to skip, keys that type a hex digit and
 * the digit each gives, and the navigation keys. Every test compares against Key members only, so
 * the Shift and CapsLock state do not change the result.
 */
using System.Windows.Input;

namespace Syvadex.Controls
{
    /// <summary>
    /// Sorts the keys HexEditorEx handles: hex digits edit, arrows move the cursor, paging keys scroll.
    /// </summary>
    public static class KeyValidator
    {
        public static bool IsIgnoredKey(Key key)
        {
            // Key.System is what WPF reports for a key pressed while Alt is held.
            return key == Key.LeftShift || key == Key.RightShift || key == Key.LeftCtrl || key == Key.RightCtrl
                || key == Key.LeftAlt || key == Key.RightAlt || key == Key.System || key == Key.CapsLock;
        }

        public static bool IsHexKey(Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9) || (key >= Key.A && key <= Key.F);
        }

        /// <summary>
        /// The digit a hex key types, '0'..'9' or 'A'..'F'.
        /// </summary>
        public static char GetHexFromKey(Key key)
        {
            // D0..D9 and NumPad0..NumPad9 are each contiguous in the Key enum, so the offset from
            // the first member gives the digit: Key.D7 - Key.D0 is 7, giving '7'.
            if (key >= Key.D0 && key <= Key.D9)
                return (char)('0' + (key - Key.D0));
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
                return (char)('0' + (key - Key.NumPad0));
            // Any other key is taken as A..F: Key.C - Key.A is 2, giving 'C'. Callers check
            // IsHexKey first, because a key outside these ranges gives a character outside
            // '0'..'9' and 'A'..'F'.
            return (char)('A' + (key - Key.A));
        }

        public static bool IsArrowKey(Key key)
        {
            return IsLeftKey(key) || IsRightKey(key) || IsUpKey(key) || IsDownKey(key);
        }

        public static bool IsLeftKey(Key key) { return key == Key.Left; }
        public static bool IsRightKey(Key key) { return key == Key.Right; }
        public static bool IsUpKey(Key key) { return key == Key.Up; }
        public static bool IsDownKey(Key key) { return key == Key.Down; }
        public static bool IsPageUpKey(Key key) { return key == Key.PageUp; }
        public static bool IsPageDownKey(Key key) { return key == Key.PageDown; }
        public static bool IsHomeKey(Key key) { return key == Key.Home; }
        public static bool IsEndKey(Key key) { return key == Key.End; }
    }
}

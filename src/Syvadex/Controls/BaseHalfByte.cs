using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Syvadex.Controls
{
    /// <summary>
    /// One cell of HexEditorEx: the high or low hex digit of a byte ("*" while the editor hides its
    /// data, "-" for a locked byte), or the blank between two bytes (isSpace; its Data is the byte
    /// before it). A click moves the editor's cursor here.
    /// </summary>
    public class BaseHalfByte : TextBlock
    {
        private static readonly Typeface HexTypeface = new Typeface("Consolas");
        private const double HexFontSize = 12;

        /// <summary>
        /// One digit in the cell font; its Height is the height of one row.
        /// </summary>
        public static readonly FormattedText _FormattedText = new FormattedText("0", CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, HexTypeface, HexFontSize, Brushes.Black, 1.0);

        private readonly HexEditorEx _editor;
        private ByteData _data;

        public bool isSpace;
        public bool IsHighHalf { get; set; }

        /// <summary>
        /// The text shown now.
        /// </summary>
        public string _RealText { get; private set; } = "";

        public BaseHalfByte(HexEditorEx editor)
        {
            _editor = editor;
            FontFamily = HexTypeface.FontFamily;
            FontSize = HexFontSize;
        }

        public ByteData Data
        {
            get { return _data; }
            set { _data = value; UpdateText(); }
        }

        public void UpdateText()
        {
            if (isSpace)
                _RealText = " ";
            else if (_data == null)
                _RealText = "";
            else if (_editor.IsHideData)
                _RealText = "*";
            else if (_data.IsLock)
                _RealText = "-";
            else
                _RealText = _data.Text[IsHighHalf ? 0 : 1].ToString();
            Text = _RealText;
        }

        public void UpdateLock()
        {
            UpdateText();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _editor.ClickHalfByte(this);
        }
    }
}

namespace Syvadex.Controls
{
    /// <summary>
    /// The cursor of HexEditorEx: the byte index it stands on (-1 for none) and which of the byte's
    /// two hex digits.
    /// </summary>
    public class ByteHelper
    {
        public int Position { get; set; } = -1;
        public bool IsHighHalf { get; set; } = true;
    }
}

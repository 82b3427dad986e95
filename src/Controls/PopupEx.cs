using System.Windows.Controls.Primitives;

namespace HOPE5000.Controls
{
    /// <summary>
    /// The drop-down panels of the menu and the smart programming views: a plain popup.
    /// </summary>
    public class PopupEx : Popup
    {
    }
}

using System.Windows.Controls;

namespace HOPE5000.Controls
{
    /// <summary>
    /// The area a conductor view shows its active item in (x:Name="ActiveItem"): a plain content
    /// control, so the binding conventions show the active view model's view in it.
    /// </summary>
    public class ContentHost : ContentControl
    {
    }
}

using System.Windows.Controls;

namespace HOPE5000.Controls
{
    /// <summary>
    /// The small range buttons of the smart programming views: a plain button.
    /// </summary>
    public class FButton : Button
    {
    }
}

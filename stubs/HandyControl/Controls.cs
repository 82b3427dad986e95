// Stand-in for the HandyControl controls the program names (HandyControl, not served by any registry):
// ScrollViewer and NumericUpDown (XAML hc:), SearchBar (code). The XAML namespace is HandyControl's.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    /// <summary>A scroll viewer (the tab strip's).</summary>
    public class ScrollViewer : System.Windows.Controls.ScrollViewer
    {
    }

    /// <summary>A text box holding search text.</summary>
    public class SearchBar : TextBox
    {
    }

    /// <summary>A number box: Value (any number) edited as text.</summary>
    public class NumericUpDown : RangeBase
    {
        static NumericUpDown()
        {
            MinimumProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(double.MinValue));
            MaximumProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(double.MaxValue));
            ValueProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetBinding(TextBox.TextProperty, new Binding("Value") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            TemplateProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(NumericUpDown)) { VisualTree = text }));
        }
    }
}

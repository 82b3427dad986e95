/*
 * Makes a RichTextBox's content bindable. The DocumentBind dependency property holds a
 * FlowDocument, and its change callback copies that value into the control's Document.
 */
namespace HOPE5000.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    internal class BindableRichTextBox : RichTextBox
    {
        public FlowDocument DocumentBind
        {
            get
            {
                // The default value is null, and it is replaced here with a new empty
                // FlowDocument. That SetValue raises the change callback, so Document receives the
                // same empty document.
                if ((FlowDocument)GetValue(BindableRichTextBox.DocumentBindsProperty) == null)
                {
                    this.SetValue(BindableRichTextBox.DocumentBindsProperty, new FlowDocument());
                }

                return (FlowDocument)this.GetValue(BindableRichTextBox.DocumentBindsProperty);
            }

            set { this.SetValue(BindableRichTextBox.DocumentBindsProperty, value); }
        }

        public static readonly DependencyProperty DocumentBindsProperty =
            DependencyProperty.Register(
                "DocumentBind",
                typeof(FlowDocument),
                typeof(BindableRichTextBox),
                new PropertyMetadata(new PropertyChangedCallback(BindableRichTextBox.DocumentsPropertyChanged)));

        public static void DocumentsPropertyChanged(DependencyObject inDO, DependencyPropertyChangedEventArgs inArgs)
        {
            if (!(inDO is BindableRichTextBox richbox))
            {
                return;
            }

            // Bindings set the value without going through the getter. Reading it back through the
            // getter here means a null assignment still leaves an empty document in the box.
            richbox.Document = richbox.DocumentBind;
        }
    }
}

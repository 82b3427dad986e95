/*
 * Exposes the RichTextBox content as a bindable dependency property: whenever DocumentBind
 * changes, the change callback copies the new FlowDocument into the control's own Document, so a
 * view model can supply the content through a binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace HOPE5000.Controls
{
    class BindableRichTextBox : RichTextBox
    {
        /// <summary>
        /// 绑定文档
        /// </summary>
        public FlowDocument DocumentBind
        {
            get
            {
                // Reading an unset or null value stores a fresh empty FlowDocument, which fires
                // the change callback and installs that document in the control.
                if (this.GetValue(DocumentBindsProperty) == null)
                    this.SetValue(DocumentBindsProperty, new FlowDocument());
                return (FlowDocument)this.GetValue(DocumentBindsProperty);
            }
            set
            {
                this.SetValue(DocumentBindsProperty, value);
            }
        }
        /// <summary>
        /// 依赖属性字段
        /// </summary>
        public static readonly DependencyProperty DocumentBindsProperty =
            DependencyProperty.Register("DocumentBind",
            typeof(FlowDocument),
            typeof(BindableRichTextBox),
            new PropertyMetadata(new PropertyChangedCallback(DocumentsPropertyChanged)));
        /// <summary>
        /// 绑定属性更改事件
        /// </summary>
        /// <param name="inDO">事件对象</param>
        /// <param name="inArgs">事件参数</param>
        public static void DocumentsPropertyChanged(DependencyObject inDO, DependencyPropertyChangedEventArgs inArgs)
        {
            BindableRichTextBox _OBJInstance = inDO as BindableRichTextBox;

            if (_OBJInstance == null)
                return;
            // Reads through the getter rather than inArgs.NewValue, so a null new value is
            // replaced by an empty document before it reaches Document.
            _OBJInstance.Document = _OBJInstance.DocumentBind;
        }
    }
}

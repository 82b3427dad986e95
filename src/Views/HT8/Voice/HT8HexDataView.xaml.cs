/*
 * Is the code-behind for a user control whose layout comes entirely from its compiled XAML
 * resource. The constructor loads that resource once, guarded by _contentLoaded, and no named
 * elements or event handlers are wired here.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using nspHandyControl = HandyControl.Controls;

namespace HOPE5000.Views.HT8.Voice
{
    public class HT8HexDataView : UserControl, IComponentConnector
    {
        private bool _contentLoaded;

        public HT8HexDataView()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocator = new Uri("/HOPE5000;component/views/ht8/voice/ht8hexdataview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Ignores every connection id and only marks the content as loaded.
            _contentLoaded = true;
        }
    }
}

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using nspHandyControl = HandyControl.Controls;

namespace HOPE5000.Views.HT32
{
    public class HT32BDASettingView : Window, IComponentConnector
    {
        internal Button tryClose;

        private bool _contentLoaded;

        public HT32BDASettingView()
        {
            InitializeComponent();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement == null) return;

            string text = frameworkElement.Tag as string;
            if (string.IsNullOrEmpty(text)) return;

            bool flag = (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                        (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);

            bool flag2 = e.Key == Key.Back;
            bool flag3 = e.Key == Key.Left || e.Key == Key.Right;
            bool flag5 = flag2 || flag3;
            if (text.Contains("hex"))
            {
                flag5 = (flag5 || flag || (e.Key >= Key.A && e.Key <= Key.F));
            }
            if (text.Contains("number"))
            {
                flag5 = (flag5 || flag);
            }
            e.Handled = !flag5;

        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocator = new Uri("/HOPE5000;component/views/ht32/ht32bdasettingview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    tryClose = (Button)target;
                    break;
                case 2:
                    {
                        TextBox textBox = (TextBox)target;
                        textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                        break;
                    }
                case 3:
                    {
                        TextBox textBox2 = (TextBox)target;
                        textBox2.PreviewKeyDown += TextBox_PreviewKeyDown;
                        break;
                    }
                case 4:
                    {
                        TextBox textBox3 = (TextBox)target;
                        textBox3.PreviewKeyDown += TextBox_PreviewKeyDown;
                        break;
                    }
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}

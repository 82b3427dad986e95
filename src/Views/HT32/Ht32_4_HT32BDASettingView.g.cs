#pragma warning disable 1591

namespace HOPE5000.Views.HT32 {
    
    
    /// <summary>
    /// HT32BDASettingView
    /// </summary>
    public partial class HT32BDASettingView : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line hidden
        
        
        #line 167 "..\..\..\..\..\Views\HT32\HT32BDASettingView.xaml"
        internal System.Windows.Controls.Button tryClose;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/HOPE5000;component/views/ht32/ht32bdasettingview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Views\HT32\HT32BDASettingView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.tryClose = ((System.Windows.Controls.Button)(target));
            return;
            case 2:
            
            #line 196 "..\..\..\..\..\Views\HT32\HT32BDASettingView.xaml"
            ((System.Windows.Controls.TextBox)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 211 "..\..\..\..\..\Views\HT32\HT32BDASettingView.xaml"
            ((System.Windows.Controls.TextBox)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 226 "..\..\..\..\..\Views\HT32\HT32BDASettingView.xaml"
            ((System.Windows.Controls.TextBox)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.TextBox_PreviewKeyDown);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

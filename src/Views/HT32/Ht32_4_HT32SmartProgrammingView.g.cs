#pragma warning disable 1591

namespace HOPE5000.Views.HT32 {
    
    
    /// <summary>
    /// HT32SmartProgrammingView
    /// </summary>
    public partial class HT32SmartProgrammingView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line hidden
        
        
        #line 95 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid grM4M33;
        
        #line default
        #line hidden
        
        
        #line 166 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.StackPanel spM0plusM3;
        
        #line default
        #line hidden
        
        
        #line 168 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid grErase0;
        
        #line default
        #line hidden
        
        
        #line 169 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnEraseSel;
        
        #line default
        #line hidden
        
        
        #line 170 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.ComboBox cbErase0;
        
        #line default
        #line hidden
        
        
        #line 173 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid grCPV0;
        
        #line default
        #line hidden
        
        
        #line 174 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnCheckSel0;
        
        #line default
        #line hidden
        
        
        #line 175 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnProgramSel0;
        
        #line default
        #line hidden
        
        
        #line 176 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnVerifySel0;
        
        #line default
        #line hidden
        
        
        #line 177 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.ComboBox cbProgram0;
        
        #line default
        #line hidden
        
        
        #line 179 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.StackPanel spUserSystemData;
        
        #line default
        #line hidden
        
        
        #line 180 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.CheckBox checkUserSystemData;
        
        #line default
        #line hidden
        
        
        #line 182 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid grUSD0;
        
        #line default
        #line hidden
        
        
        #line 183 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnUSDSel;
        
        #line default
        #line hidden
        
        
        #line 184 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.ComboBox cbUSDPro0;
        
        #line default
        #line hidden
        
        
        #line 185 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.ComboBox cbUSDProData;
        
        #line default
        #line hidden
        
        
        #line 187 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.StackPanel stProtection0;
        
        #line default
        #line hidden
        
        
        #line 188 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid grProtection0;
        
        #line default
        #line hidden
        
        
        #line 189 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnProtectionSetting0;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.CheckBox checkLock0;
        
        #line default
        #line hidden
        
        
        #line 191 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.CheckBox checkBoot;
        
        #line default
        #line hidden
        
        
        #line 193 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid grProtection1;
        
        #line default
        #line hidden
        
        
        #line 194 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnProtectionSetting1;
        
        #line default
        #line hidden
        
        
        #line 195 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.CheckBox checkProtectedArea;
        
        #line default
        #line hidden
        
        
        #line 198 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.StackPanel stBDA;
        
        #line default
        #line hidden
        
        
        #line 200 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid grBDA;
        
        #line default
        #line hidden
        
        
        #line 201 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnBDA;
        
        #line default
        #line hidden
        
        
        #line 202 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.CheckBox checkBDA;
        
        #line default
        #line hidden
        
        
        #line 210 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid proCounter;
        
        #line default
        #line hidden
        
        
        #line 211 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Grid addgrid;
        
        #line default
        #line hidden
        
        
        #line 212 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton popuptarget;
        
        #line default
        #line hidden
        
        
        #line 213 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal HOPE5000.Controls.PopupEx opPopup;
        
        #line default
        #line hidden
        
        
        #line 216 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnErase;
        
        #line default
        #line hidden
        
        
        #line 217 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnBlankCheck;
        
        #line default
        #line hidden
        
        
        #line 218 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnProgram;
        
        #line default
        #line hidden
        
        
        #line 219 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnVerify;
        
        #line default
        #line hidden
        
        
        #line 221 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnUSD;
        
        #line default
        #line hidden
        
        
        #line 222 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
        internal System.Windows.Controls.Button btnProtection;
        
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
            System.Uri resourceLocater = new System.Uri("/HOPE5000;component/views/ht32/ht32smartprogrammingview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Views\HT32\HT32SmartProgrammingView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.grM4M33 = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.spM0plusM3 = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 3:
            this.grErase0 = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.btnEraseSel = ((System.Windows.Controls.Button)(target));
            return;
            case 5:
            this.cbErase0 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 6:
            this.grCPV0 = ((System.Windows.Controls.Grid)(target));
            return;
            case 7:
            this.btnCheckSel0 = ((System.Windows.Controls.Button)(target));
            return;
            case 8:
            this.btnProgramSel0 = ((System.Windows.Controls.Button)(target));
            return;
            case 9:
            this.btnVerifySel0 = ((System.Windows.Controls.Button)(target));
            return;
            case 10:
            this.cbProgram0 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 11:
            this.spUserSystemData = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 12:
            this.checkUserSystemData = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 13:
            this.grUSD0 = ((System.Windows.Controls.Grid)(target));
            return;
            case 14:
            this.btnUSDSel = ((System.Windows.Controls.Button)(target));
            return;
            case 15:
            this.cbUSDPro0 = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 16:
            this.cbUSDProData = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 17:
            this.stProtection0 = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 18:
            this.grProtection0 = ((System.Windows.Controls.Grid)(target));
            return;
            case 19:
            this.btnProtectionSetting0 = ((System.Windows.Controls.Button)(target));
            return;
            case 20:
            this.checkLock0 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 21:
            this.checkBoot = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 22:
            this.grProtection1 = ((System.Windows.Controls.Grid)(target));
            return;
            case 23:
            this.btnProtectionSetting1 = ((System.Windows.Controls.Button)(target));
            return;
            case 24:
            this.checkProtectedArea = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 25:
            this.stBDA = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 26:
            this.grBDA = ((System.Windows.Controls.Grid)(target));
            return;
            case 27:
            this.btnBDA = ((System.Windows.Controls.Button)(target));
            return;
            case 28:
            this.checkBDA = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 29:
            this.proCounter = ((System.Windows.Controls.Grid)(target));
            return;
            case 30:
            this.addgrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 31:
            this.popuptarget = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 32:
            this.opPopup = ((HOPE5000.Controls.PopupEx)(target));
            return;
            case 33:
            this.btnErase = ((System.Windows.Controls.Button)(target));
            return;
            case 34:
            this.btnBlankCheck = ((System.Windows.Controls.Button)(target));
            return;
            case 35:
            this.btnProgram = ((System.Windows.Controls.Button)(target));
            return;
            case 36:
            this.btnVerify = ((System.Windows.Controls.Button)(target));
            return;
            case 37:
            this.btnUSD = ((System.Windows.Controls.Button)(target));
            return;
            case 38:
            this.btnProtection = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591

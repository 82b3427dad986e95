using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Message;
using System;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;
using HandyControl.Controls.Window;
using Control = HOPE5000.UserControls.Control;
using ExtendedControl = HOPE5000.UserControls.ExtendedControl;
using Window = System.Windows.Window;
using HandyControl.Data;
using UpdateConfigView = HOPE5000.UserControls.Action;
using OperationView = HOPE5000.UserControls.Operation;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using IoC = Caliburn.Micro.IoC;

namespace HOPE5000.Views
{
    /// <summary>
    /// 调用 LeftMainView.xaml 的交互式逻辑
    /// </summary>
    public partial class LeftMainView : UserControl, IHandle<MyActionMessage>
    {
        public LeftMainView()
        {
            InitializeComponent();
            //注册事件
            IoC.Get<IEventAggregator>().Subscribe(this);
            
        }

        
        private void leftView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Gives the info box the panel height minus 288 and 25 of fixed space; when
                // nothing is left, the old height is kept.
                double height = leftView.ActualHeight - 288 - 25;
                if (height > 0)
                {
                    textInfo.Height = height;
                    if(textInfo.Text != null && textInfo.Text.Length > 0)
                    {
                        // Keeps the newest text in view after a resize; skipped when the box is
                        // empty.
                        textInfo.ScrollToEnd();
                    }
                }
            }
        }

        //handle MyActionMessage
        public void Handle(MyActionMessage message)
        {
            string msg = message.sAction;
            switch (msg)
            {
                // Collapses the package expander on "closePackagePopup"; any other action is
                // ignored.
                case "closePackagePopup":
                    expander.IsChecked = false;
                    break;
            }
            
        }
    }
}

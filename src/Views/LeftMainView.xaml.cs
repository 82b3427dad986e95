/*
 * Code-behind for the left panel control. It subscribes to the event aggregator when created and
 * resizes the info text box to fill the panel height. It also closes the package popup when a
 * message asks for it and forwards program setting selection changes to LeftMainViewModel.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Langs;
using HOPE5000.Message;
using System;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;
using Window = System.Windows.Window;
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
                // The text box gets the panel height minus a fixed 313, so a panel 500 high gives
                // 187. At a panel height of 313 or less, the old height is kept.
                double height = leftView.ActualHeight - 288 - 25;
                if (height > 0)
                {
                    textInfo.Height = height;
                    if(textInfo.Text != null && textInfo.Text.Length > 0)
                    {
                        // Scrolls to the last line after resizing, but only when there is text.
                        textInfo.ScrollToEnd();
                    }
                }
            }
        }

        //handle MyActionMessage
        public System.Threading.Tasks.Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            string msg = message.sAction;
            switch (msg)
            {
                // Only this action is handled, and it unchecks the expander; any other sAction is
                // ignored and the task still completes.
                case "closePackagePopup":
                    expander.IsChecked = false;
                    break;
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// If DataContext is null or of another type, the ?. call does nothing.
        /// </summary>
        private void ProgramSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.LeftMainViewModel)?.ProgramSettingChanged();
        }
    }
}

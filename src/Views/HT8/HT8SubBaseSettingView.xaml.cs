/*
 * Panel code-behind that subscribes itself to the shared event aggregator, so a
 * "closePackagePopup" action unchecks its expander. When the panel's height changes, the text box
 * is resized to fill the space that is left and scrolled to its last line. The bootloader range
 * click is passed on to the view model.
 */
using Caliburn.Micro;
using HOPE5000.Message;
using HOPE5000.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// HT8SubBaseSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class HT8SubBaseSettingView : UserControl, IHandle<MyActionMessage>
    {
        public HT8SubBaseSettingView()
        {
            InitializeComponent();                        
            IoC.Get<IEventAggregator>().Subscribe(this);            
        }

        public System.Threading.Tasks.Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            // Any other action is ignored, and the handler finishes synchronously.
            switch (message.sAction)
            {
                case "closePackagePopup":
                    this.expander.IsChecked = false;
                    break;
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void ht8SubBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // 343 pixels are held back for the rest of the panel: an ActualHeight of 600 gives
                // the text box 257, and 343 or less leaves its height unchanged.
                double needH = ht8SubBase.ActualHeight - 55-233-55;
                if (needH > 0) {
                    textInfo.Height = needH;
                    if (textInfo.Text !=null && textInfo.Text.Length > 0)
                    {
                        textInfo.ScrollToEnd();
                    }
                   
                }
                    
            }
        }

        private void RangeIncludeBootloader_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT8.HT8SubBaseSettingViewModel)?.BootloaderChange();
        }
    }
}

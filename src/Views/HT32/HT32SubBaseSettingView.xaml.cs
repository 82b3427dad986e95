/*
 * Code-behind for an HT32 settings panel. It collapses its expander when a "closePackagePopup"
 * message arrives through the event aggregator, and it sizes the info text box to the panel height
 * left after fixed space.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HOPE5000.Message;
using Caliburn.Micro;

namespace HOPE5000.Views.HT32
{
    /// <summary>
    /// HT32SubBaseSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class HT32SubBaseSettingView : UserControl, IHandle<MyActionMessage>
    {
        public HT32SubBaseSettingView()
        {
            InitializeComponent();
            // Registers this view so that HandleAsync receives MyActionMessage instances; any
            // action other than closePackagePopup is ignored.
            IoC.Get<IEventAggregator>().Subscribe(this);
        }
        public System.Threading.Tasks.Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            switch (message.sAction)
            {
                case "closePackagePopup":
                    {
                        expander.IsChecked = false;
                        break;
                    }
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void ht32SubBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Takes 288 and 55 off the panel height, so a panel height of 500 leaves 157 for
                // textInfo.
                double height = ht32SubBase.ActualHeight - 288 - 55;
                // For panel heights of 343 or less, textInfo keeps its previous height.
                if (height > 0)
                {
                    textInfo.Height = height;
                    // Scrolls only when there is text, so the newest lines stay visible after a
                    // resize.
                    if (textInfo.Text != null && textInfo.Text.Length > 0)
                    {
                        textInfo.ScrollToEnd();     // 捲至結尾
                    }
                }
            }
        }
    }
}

/*
 * Code-behind for the HT8 sub-base settings control. It listens on the event aggregator so it can
 * close its package popup on request, and it resizes its info text box to fill the height left
 * over.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Message;
using System;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// HT8SubBaseSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class HT8SubBaseSettingView : UserControl,IHandle<MyActionMessage>
    {

        public HT8SubBaseSettingView()
        {
            InitializeComponent();
            IoC.Get<IEventAggregator>().Subscribe(this);
        }
        public void Handle(MyActionMessage message)
        {
            // Only "closePackagePopup" is handled, by unchecking the expander; every other action
            // is ignored.
            switch (message.sAction)
            {
                case "closePackagePopup":
                    {
                        expander.IsChecked = false;
                    }
                    break;
                default:
                    break;
            }

        }

        private void ht8SubBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Height left after subtracting 288 and 55: an ActualHeight of 500 gives a 157
                // text box, and at 343 or below the box keeps its height.
                double delta = (ht8SubBase.ActualHeight - 288 - 55);
                if (delta > 0)
                {
                    textInfo.Height = delta;
                    if (textInfo.Text != null&&textInfo.Text.Length>0)
                    {
                        textInfo.ScrollToEnd();
                    }
                }
            }
        }
    }
}

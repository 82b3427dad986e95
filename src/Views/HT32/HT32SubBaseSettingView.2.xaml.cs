/*
 * Code-behind for a settings view: closes its package expander when the event aggregator sends
 * "closePackagePopup", and resizes the info text box to fit its height.
 */
using System.Windows;
using System.Windows.Controls;

using HandyControl.Data;

using Caliburn.Micro;

using HOPE5000.Data;
using HOPE5000.Core;
using HOPE5000.Util;
using HOPE5000.Message;
using HOPE5000.Extensions;
using UICoreFramework.Util;
using HandyControl.Tools.Extension;

namespace HOPE5000.Views.HT32
{
    public partial class HT32SubBaseSettingView : UserControl, IHandle<MyActionMessage>
    {
        public HT32SubBaseSettingView()
        {
            this.InitializeComponent();

            // Subscribes here so that Handle gets MyActionMessage broadcasts for as long as the
            // view lives.
            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        public void Handle(MyActionMessage message)
        {
            switch (message.sAction)
            {
                case "closePackagePopup":
                        expander.IsChecked = false;
                    break;
                default:
                    break;
            }
        }

        private void ht32SubBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Leaves 343 units for the rest of the layout; e.g. a height of 500 gives 157.
                // Zero or negative values leave the box as it is.
                double fH = ht32SubBase.ActualHeight - 288 - 55;
              
                if (fH > 0)
                {
                    this.textInfo.Height = fH;

                    if ((null != this.textInfo.Text) && (this.textInfo.Text.Length > 0))
                    {
                        // Keeps the newest text in view after the resize, and only when there is
                        // text to scroll.
                        this.textInfo.ScrollToEnd();
                    }
                }
            }
        }

    }
}

/*
 * Code-behind for a settings view that listens on the shared event aggregator, scrolls its tab
 * strip to the right end on a "tabScroll" action and caps the strip's width as the view resizes.
 */
using Caliburn.Micro;
using HOPE5000.Message;
using HOPE5000.ViewModels.HT8;
using System;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// BaseSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class BaseSettingView : UserControl, IHandle<MyActionMessage>
    {
        public BaseSettingView()
        {
            InitializeComponent();

            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        public void Handle(MyActionMessage message)
        {
            switch (message.sAction)
            {
                case "tabScroll":
                    tabScrollViewer.ScrollToRightEnd();
                    break;
                // Any other action string is ignored.
                default:
                    break;
            }

        }

        private void baseView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Leaves room for twice the add button's width: a 600-wide view with a 40-wide
                // button gives a 520 cap. A zero or negative result leaves the previous cap in
                // place.
                double maxWidth = baseView.ActualWidth - addButton.ActualWidth * 2;
                if (maxWidth > 0)
                {
                    tabScrollViewer.MaxWidth = maxWidth;
                }
            }
        }
    }
}

/*
 * Code-behind for a tabbed settings view. It subscribes to the event aggregator so that a
 * "tabScroll" message scrolls the tab strip to its right end. On resize it limits the tab strip's
 * width, and it forwards tab close and add clicks to the BaseSettingViewModel held in its
 * DataContext.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Controls;
using HOPE5000.Message;
using HOPE5000.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace HOPE5000.Views
{
    /// <summary>
    /// BaseSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class BaseSettingView : UserControl, IHandle<MyActionMessage>
    {
        public BaseSettingView()
        {
            this.InitializeComponent();

            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        public async System.Threading.Tasks.Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            // Actions other than "tabScroll" are ignored.
            switch (message.sAction)
            {
                case "tabScroll":
                    tabScrollViewer.ScrollToRightEnd();
                    break;
            }
        }

        private void baseView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // This leaves room for twice the add button's width: an 800-wide view with a
                // 40-wide button gives 720. A zero or negative result keeps the previous MaxWidth.
                var width = baseView.ActualWidth - (addButton.ActualWidth * 2);

                if (width > 0)
                {
                    tabScrollViewer.MaxWidth = width;
                }
            }
        }

        // The file tabs' commands, with the tab's CheckFileInfoModel.
        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            ((BaseSettingViewModel)DataContext).OnTabChecked(((FrameworkElement)sender).DataContext);
        }

        /// <summary>
        /// The sender's DataContext is the tab's own item. The view's DataContext must be a
        /// BaseSettingViewModel, or the cast throws.
        /// </summary>
        private void TabClose_Click(object sender, RoutedEventArgs e)
        {
            ((BaseSettingViewModel)DataContext).OnTabClose(((FrameworkElement)sender).DataContext);
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            ((BaseSettingViewModel)DataContext).OnTabAdd();
        }
    }
}

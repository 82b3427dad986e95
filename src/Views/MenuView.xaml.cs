/*
 * Connects the menu's XAML to its MenuViewModel: the click and drop-down handlers cast DataContext
 * to MenuViewModel and forward the call, so DataContext must be of that type. The view also
 * listens on the shared event aggregator for MyActionMessage and, on a "closePopup" action, closes
 * one of its two named popups.
 */
using Caliburn.Micro;
using HOPE5000.Controls;
using HOPE5000.Message;
using HOPE5000.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace HOPE5000.Views
{
    /// <summary>
    /// MenuView.xaml 的交互逻辑
    /// </summary>
    public partial class MenuView : UserControl, IHandle<MyActionMessage>
    {
        public MenuView()
        {
            InitializeComponent();
            // Registers this view with the event aggregator obtained from the IoC container, so
            // HandleAsync runs when a MyActionMessage is published.
            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        public async System.Threading.Tasks.Task HandleAsync(MyActionMessage message, System.Threading.CancellationToken cancellationToken)
        {
            string action = message.sAction;
            if (action == "closePopup")
            {
                Popup pop = null;
                // sMessage must not be null here, because ToString is called on it.
                string sWho = message.sMessage.ToString();
                if (sWho == "writerPopup")
                {
                    pop = writerPopup;
                }
                else if (sWho == "advancedSettingPopup")
                {
                    pop = advancedSettingPopup;
                }

                // An unrecognised name leaves pop null, so the message is ignored.
                if (pop != null)
                {
                    // StaysOpen is cleared before closing and set back to true afterwards, so the
                    // popup will again stay open when it is next shown.
                    pop.StaysOpen = false;
                    pop.IsOpen = false;
                    pop.StaysOpen = true;
                }
            }
        }

        // The menu commands that take an argument or change a choice without a matching convention.
        private void DocumentManage_Click(object sender, RoutedEventArgs e)
        {
            // Calls a static method and passes the view model's subBaseSetting.
            MenuViewModel.OpenDocumentManageView(((MenuViewModel)DataContext).subBaseSetting);
        }

        private void OptionViewer_Click(object sender, RoutedEventArgs e)
        {
            ((MenuViewModel)DataContext).ExecuteOptionViewer();
        }

        /// <summary>
        /// Runs when the drop-down closes, not on each change of selection.
        /// </summary>
        private void UserCode_DropDownClosed(object sender, EventArgs e)
        {
            ((MenuViewModel)DataContext).UserCodeSetting();
        }

        /// <summary>
        /// Passes 0 to open the user manual; the command-line handler below passes 1.
        /// </summary>
        private void UserManual_Click(object sender, RoutedEventArgs e)
        {
            ((MenuViewModel)DataContext).ShowUserManual(0);
        }

        private void CommandLineManual_Click(object sender, RoutedEventArgs e)
        {
            ((MenuViewModel)DataContext).ShowUserManual(1);
        }
    }
}

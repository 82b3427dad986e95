/*
 * Dialog code-behind whose OK button asks the view model to close the window with a true result.
 * Any other DataContext makes the click do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Message;

namespace HOPE5000.Views.HT8.Voice
{
    public partial class HT8CheckProgramRomCodeSettingView : Window
    {
        public HT8CheckProgramRomCodeSettingView()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.HT8.Voice.HT8CheckProgramRomCodeSettingViewModel)?.TryClose(true);
        }
    }
}

/*
 * Code-behind for a plain window whose content comes entirely from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using HOPE5000.ViewModels.HT8;

namespace HOPE5000.Views.HT8
{
    public partial class MessageView : Window
    {
        public MessageView()
        {
            InitializeComponent();
        }

    }
}

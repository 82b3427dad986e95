/*
 * Code-behind for the smart programming user control. Its constructor only loads the XAML layout,
 * and it adds no event handlers or other logic.
 */
using Caliburn.Micro;
using HOPE5000.ViewModels;
using System.Windows;
using System.Windows.Controls;
using IoC = Caliburn.Micro.IoC;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace HOPE5000.Views
{
    /// <summary>
    /// SmartProgrammingView.xaml 的互動邏輯
    /// </summary>
    public partial class SmartProgrammingView : UserControl
    {
        public SmartProgrammingView()
        {
            InitializeComponent();
        }
    }
}

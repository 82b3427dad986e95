/*
 * Code-behind for the SimplyLCMView window; the constructor only loads its XAML layout.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using System.Windows;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// SimplyLCMView.xaml 的交互逻辑
    /// </summary>
    public partial class SimplyLCMView : Window
    {
        public SimplyLCMView()
        {
            InitializeComponent();
        }
    }
}

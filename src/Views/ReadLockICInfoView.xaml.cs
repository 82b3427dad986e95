/*
 * Code-behind for the locked IC info window; it only loads the XAML layout, with no logic of its
 * own.
 */
using Caliburn.Micro;
using HOPE5000.Langs;
using HOPE5000.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// ReadLockICInfoView.xaml 的互動邏輯
    /// </summary>
    public partial class ReadLockICInfoView : Window
    {
        public ReadLockICInfoView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the hex edit window; it only loads the XAML layout and adds no logic of its own.
 */
using Caliburn.Micro;
using HOPE5000.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// HexDataModifyView.xaml 的互動邏輯
    /// </summary>
    public partial class HexDataModifyView : Window
    {
        public HexDataModifyView()
        {
            InitializeComponent();
        }
    }
}

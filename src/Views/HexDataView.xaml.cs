/*
 * Code-behind for a hex data user control; it only loads the XAML layout and adds no logic.
 */
using Caliburn.Micro;
using HOPE5000.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// HexDataView.xaml 的互動邏輯
    /// </summary>
    public partial class HexDataView : UserControl
    {
        public HexDataView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the HT8 hex data control; it only loads the XAML layout and adds no logic.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// HexDataView.xaml 的交互逻辑
    /// </summary>
    public partial class HexDataView : UserControl
    {
        public HexDataView()
        {
            InitializeComponent();
        }
    }
}

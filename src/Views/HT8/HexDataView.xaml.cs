using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// HexDataView.xaml 的互動邏輯
    /// </summary>
    public partial class HexDataView : UserControl
    {
        public HexDataView()
        {
            // InitializeComponent builds the XAML-defined content; named elements stay null before
            // it runs.
            InitializeComponent();
        }
    }//class HexDataView------------------------------------
}//namespace HOPE5000.Views.HT8

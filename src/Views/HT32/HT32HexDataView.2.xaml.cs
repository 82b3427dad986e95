using System.Windows.Controls;

namespace HOPE5000.Views.HT32 {
    /// <summary>
    /// Interaction logic for HT32HexDataView.xaml
    /// </summary>
    public partial class HT32HexDataView : UserControl {
        /// <summary>
        /// Code-behind only loads the XAML; this control adds no logic itself.
        /// </summary>
        public HT32HexDataView() {
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// Interaction logic for HexDataModifyView
    /// </summary>
    public partial class HexDataModifyView : Window
    {
        /// <summary>
        /// Window with an empty grid; the code-behind only loads the XAML.
        /// </summary>
        public HexDataModifyView()
        {
            InitializeComponent();
        }
    }
}

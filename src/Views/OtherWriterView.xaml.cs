using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// Interaction logic for OtherWriterView
    /// </summary>
    public partial class OtherWriterView : Window
    {
        /// <summary>
        /// Window holding only the cbWriterList combo box; no code-behind logic.
        /// </summary>
        public OtherWriterView()
        {
            InitializeComponent();
        }
    }
}

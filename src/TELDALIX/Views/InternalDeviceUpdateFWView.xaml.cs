using System.Windows;

namespace TELDALIX.Views
{
    public partial class InternalUpdateFwView : Window
    {
        /// <summary>
        /// Code-behind for the XAML window; the writer list is the cbWriterList combo box.
        /// </summary>
        public InternalUpdateFwView()
        {
            // Must run first so that cbWriterList exists before anything uses it.
            InitializeComponent();
        }
    }
}

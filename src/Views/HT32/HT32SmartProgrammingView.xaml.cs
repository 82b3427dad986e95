using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views.HT32
{
    public partial class HT32SmartProgrammingView:UserControl
    {
        /// <summary>
        /// InitializeComponent must run first so the named XAML elements exist before any use.
        /// </summary>
        public HT32SmartProgrammingView()
        {
            InitializeComponent();
        }
    }
}

using Caliburn.Micro;
using HOPE5000.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Views
{
    /// <summary>
    /// GroupWriterView.xaml 的互動邏輯
    /// </summary>
    public partial class GroupWriterView : Window
    {
        /// <summary>
        /// Window shell only; loads the XAML and nothing else.
        /// </summary>
        public GroupWriterView()
        {
            InitializeComponent();
        }
    }
}

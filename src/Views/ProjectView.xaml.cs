using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Model;
using System.Windows;
using System.Windows.Controls;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using UICoreFramework;
using HOPE5000.CustomClass;

namespace HOPE5000.Views
{
    /// <summary>
    /// ProjectView.xaml 的互動邏輯
    /// </summary>
    public partial class ProjectView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; named elements exist only after InitializeComponent
        /// returns.
        /// </summary>
        public ProjectView()
        {
            InitializeComponent();

        }
    }
}

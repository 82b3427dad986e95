/*
 * Code-behind for a user control whose layout lives in its XAML. The constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using HOPE5000.ViewModels.HT8;

namespace HOPE5000.Views.HT8
{
    /// <summary>
    /// <see cref="SmartProgrammingViewModel"/>
    /// </summary>
    public partial class SmartProgrammingView : UserControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SmartProgrammingView()
        {
            InitializeComponent();
        }
    }
}

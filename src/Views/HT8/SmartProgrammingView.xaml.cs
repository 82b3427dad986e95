using System.Windows.Controls;

namespace HOPE5000.Views.HT8
{
	/// <summary>
	/// SmartProgrammingView.xaml 的交互逻辑
	/// </summary>
	public partial class SmartProgrammingView : UserControl
	{
		public SmartProgrammingView()
		{
			// Builds the controls declared in XAML; the named fields stay null until this runs.
			this.InitializeComponent();
		}
	}
}

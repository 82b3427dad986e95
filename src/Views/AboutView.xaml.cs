/*
 * Code-behind for the About view; its constructor only loads the XAML-defined content.
 */
using System.Windows;


namespace HOPE5000.Views
{
	public partial class AboutView
	{
		public AboutView()
		{
			InitializeComponent();
		}

	}
}

/*
 * Code-behind that forwards button, checkbox and combo box events to the SmartProgrammingViewModel
 * held in DataContext. Each control's Tag string names the operation. Add and remove buttons pass
 * true or false, the counter checkbox passes its checked state, and range controls pair the Tag
 * with a fixed region key, "emProgramROM" or "emDataROM". When DataContext is not that view model,
 * every handler does nothing.
 */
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
			this.InitializeComponent();
		}

		private HOPE5000.ViewModels.HT8.SmartProgrammingViewModel ViewModel => DataContext as HOPE5000.ViewModels.HT8.SmartProgrammingViewModel;

		/// <summary>
		/// Yields null when the sender is not a FrameworkElement or its Tag is not a string, and
		/// that null is passed on as the operation.
		/// </summary>
		private static string Operation(object sender) => (sender as System.Windows.FrameworkElement)?.Tag as string;

		private void Add_Click(object sender, System.Windows.RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), true);

		private void Remove_Click(object sender, System.Windows.RoutedEventArgs e) => ViewModel?.HandleTask(Operation(sender), false);

		/// <summary>
		/// An unchecked or indeterminate (null) state both count as false.
		/// </summary>
		private void Counter_Click(object sender, System.Windows.RoutedEventArgs e) => ViewModel?.HandleTask("Counter", (sender as CheckBox)?.IsChecked == true);

		private void ProgramRange_Click(object sender, System.Windows.RoutedEventArgs e) => ViewModel?.ClickRange("emProgramROM", Operation(sender));

		private void DataRange_Click(object sender, System.Windows.RoutedEventArgs e) => ViewModel?.ClickRange("emDataROM", Operation(sender));

		// Only a choice the user makes runs the range step, not a value the view model sets.
		private void ProgramRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// IsKeyboardFocusWithin lets a keyboard selection through even while the drop-down is
			// closed.
			if (sender is ComboBox cb && (cb.IsDropDownOpen || cb.IsKeyboardFocusWithin))
				ViewModel?.SelectChangeRange("emProgramROM", Operation(sender));
		}

		/// <summary>
		/// Uses the same user-choice guard as the program range handler, for the data region.
		/// </summary>
		private void DataRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender is ComboBox cb && (cb.IsDropDownOpen || cb.IsKeyboardFocusWithin))
				ViewModel?.SelectChangeRange("emDataROM", Operation(sender));
		}
	}
}

using Caliburn.Micro;
using HOPE5000.Core;
using HOPE5000.Model;
using System.Windows;
using System.Windows.Controls;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using UICoreFramework;

namespace HOPE5000.Views
{
    /// <summary>
    /// ProjectView.xaml 的互動邏輯
    /// </summary>
    public partial class ProjectView : UserControl
    {
        /// <summary>
        /// Loads the XAML; the search box and double clicks on the lists go to ProjectViewModel.
        /// Named elements exist only after InitializeComponent returns.
        /// </summary>
        public ProjectView()
        {
            InitializeComponent();

        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.ProjectViewModel)?.Search(searchBar, ItemsView);
        }

        private void OpenNew_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = ((ListBox)sender).SelectedItem;
            if (item != null)
                (DataContext as HOPE5000.ViewModels.ProjectViewModel)?.OpenNew(item, e);
        }

        private void OpenOld_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DataContext as HOPE5000.ViewModels.ProjectViewModel)?.OpenOld(((ListBox)sender).SelectedItem, e);
        }
    }
}

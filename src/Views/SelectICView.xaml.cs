using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HOPE5000.ViewModels;

namespace HOPE5000.Views
{
    /// <summary>
    /// The IC list for a new project (SelectICViewModel): search scrolls to the first match, and a
    /// double-click on a name chooses it and closes the dialog.
    /// </summary>
    public partial class SelectICView : Window
    {
        public SelectICView()
        {
            InitializeComponent();
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((SelectICViewModel)DataContext).Search(searchBar, ItemsView);
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((SelectICViewModel)DataContext).OpenNew(((ListBoxItem)sender).DataContext, e);
        }
    }
}

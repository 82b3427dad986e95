/*
 * WPF window that passes each block click to its view model, along with the clicked element's
 * bound item.
 */
using System.Windows;

namespace HOPE5000.Views.HT32;

public partial class HT32ProtectedAreaSettingView : Window
{
    public HT32ProtectedAreaSettingView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Does nothing unless DataContext is that view model; the passed item may be null.
    /// </summary>
    private void Block_Click(object sender, RoutedEventArgs e) => (DataContext as HOPE5000.ViewModels.HT32.HT32ProtectedAreaSettingViewModel)?.BlockIsChecked((sender as FrameworkElement)?.DataContext);
}

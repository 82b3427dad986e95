/*
 * Code-behind for a WPF window that loads its XAML and, on OK, has its view model close it.
 */
namespace HOPE5000.Views.HT32;

using System.Windows;

/// <summary>
/// HT32HexDataModifyView.xaml 的交互逻辑
/// </summary>
public partial class HT32HexDataModifyView : Window
{
    /// <summary>
    /// 初始化 HT32HexDataModifyView 实例
    /// </summary>
    public HT32HexDataModifyView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// If DataContext is not that view model, the as cast yields null and the click does nothing.
    /// </summary>
    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        (DataContext as HOPE5000.ViewModels.HT32.HT32HexDataModifyViewModel)?.TryClose(true);
    }
}

/*
 * Code-behind for a WPF window whose constructor only builds the window from its XAML markup.
 */
namespace HOPE5000.Views.HT32
{
    using System.Windows;
    using System.Windows.Controls;
    using MessageBox = HandyControl.Controls.MessageBox;
    using HOPE5000.ViewModels.HT32;
    using HexFile;
    using HOPE5000.Protocol;
    using CapWindows;
    using HOPE5000.Core;

    /// <summary>
    /// Interaction logic for HT32HexDataModifyView.xaml
    /// </summary>
    public partial class HT32HexDataModifyView : Window
    {
        public HT32HexDataModifyView()
        {
            // Creates the controls declared in the XAML for this window.
            InitializeComponent();
        }
    }
}

using System.Windows;

namespace HOPE5000.Views.HT32;

public partial class HT32ProtectedAreaSettingView : Window
{
    public HT32ProtectedAreaSettingView()
    {
        // Loads the XAML; Caliburn.Micro conventions bind to its x:Name values.
        InitializeComponent();
    }
}

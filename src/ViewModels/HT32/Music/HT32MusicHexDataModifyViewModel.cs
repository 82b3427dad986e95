/*
 * Adds only a close method to the shared hex data base, passing dialogResult through as the
 * window's DialogResult.
 */
using System.Windows;
using Caliburn.Micro;

namespace HOPE5000.ViewModels.HT32.Music
{
    public class HT32MusicHexDataModifyViewModel : HT32HexDataViewModelBase
    {
        public void TryClose(bool dialogResult)
        {
            var window = GetView() as Window;
            window.DialogResult = dialogResult;
        }
    }
}

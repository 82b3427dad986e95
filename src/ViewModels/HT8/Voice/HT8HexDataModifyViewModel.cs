/*
 * Closes the hosting dialog window and passes the caller's result back through DialogResult.
 */
using System.Windows;

namespace HOPE5000.ViewModels.HT8.Voice
{
    public class HT8HexDataModifyViewModel : HT8HexDataViewModelBase
    {
       
        public void TryClose(bool dialogResult)
        {
            var dialog = GetView() as Window;
            dialog.DialogResult = dialogResult;
        }
    }
}

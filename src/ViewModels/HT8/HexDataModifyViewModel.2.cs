/*
 * Reuses the HT8 hex data state for a dialog whose window closes with the result passed to
 * TryClose.
 */
using Caliburn.Micro;
using HOPE5000.Core;

namespace HOPE5000.ViewModels.HT8
{
    public class HexDataModifyViewModel : HT8HexDataViewModelBase
    {
        public void TryClose(bool dialogResult)
        {
            (GetView() as System.Windows.Window).DialogResult = dialogResult;
        }
    }
}

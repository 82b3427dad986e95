/*
 * A dialog built on the 8-bit ROM data view model. TryClose sets DialogResult on the bound window,
 * which closes a window opened with ShowDialog.
 */
using Caliburn.Micro;
using static HOPE5000.Core.ManagerType;
using HOPE5000.Model;
using HOPE5000.Util;
using HOPE5000.ViewModels.HT32;
using Syvadex.Controls;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.ViewModels.HT8
{
    public class HexDataModifyViewModel : HT8HexDataViewModelBase
    {
        public void TryClose(bool dialogResult)
        {
            var window = GetView() as Window;
            window.DialogResult = dialogResult;
        }
    }
}

/*
 * Dialog view model that holds a list of strings and a selected index, raising change notification
 * on each set, and closes its window with a true or false dialog result.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Windows;

namespace HOPE5000.ViewModels;

public class IDESelectViewModel : Screen
{
    List<string> _IDEList;

    public List<string> IDEList
    {
        get => _IDEList;
        set
        {
            _IDEList = value;
            NotifyOfPropertyChange(() => IDEList);
        }
    }
 
    int _IDEIndex = -1;

    public int IDEIndex
    {
        get => _IDEIndex;
        set
        {
            _IDEIndex = value;
            NotifyOfPropertyChange(() => IDEIndex);
        }
    }

    /// <summary>
    /// In WPF, setting DialogResult closes a window opened with ShowDialog.
    /// </summary>
    public void TryClose()
    {
        (GetView() as Window).DialogResult = true;
    }

    public void TryClose2()
    {
        (GetView() as Window).DialogResult = false;
    }
}

/*
 * Dialog view model that offers a list of choices with a selected index, and closes its hosting
 * window with a true or false dialog result.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Windows;

namespace HOPE5000.ViewModels.HT8
{
    public class IDESelectViewModel:Screen
    {
        List<string> _IDEList;
        public List<string> IDEList
        {
            get
            {
                return _IDEList;
            }
            set
            {
                _IDEList = value;
                NotifyOfPropertyChange(() => IDEList);
            }
        }
        /// <summary>
        /// -1 means no choice is selected until the view or the caller sets an index.
        /// </summary>
        int _IDEIndex = -1;
        public int IDEIndex
        {
            get
            {
                return _IDEIndex;
            }
            set
            {
                _IDEIndex = value;
                NotifyOfPropertyChange(() => IDEIndex);
            }
        }

        public void TryClose()
        {
            // Setting DialogResult closes a window that was opened with ShowDialog, and hands the
            // result back to the caller.
            var dialog = GetView() as Window;
            dialog.DialogResult = true;
        }
        public void TryClose2()
        {
            var dialog = GetView() as Window;
            dialog.DialogResult = false;
        }
    }
}

/*
 * Backs a dialog for choosing one entry from IDEList. IDEIndex holds the chosen position, and the
 * two close methods end the dialog as accept or cancel.
 */
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;

namespace HOPE5000.ViewModels.HT8
{
    public class IDESelectViewModel : Screen
    {
        private List<string> _IDEList;
        public List<string> IDEList
        {
            get { return _IDEList; }
            set
            {
                _IDEList = value;
                NotifyOfPropertyChange(() => IDEList);
            }
        }

        /// <summary>
        /// Starts at -1, which means nothing is chosen yet.
        /// </summary>
        private int _IDEIndex = -1;
        public int IDEIndex
        {
            get { return _IDEIndex; }
            set
            {
                _IDEIndex = value;
                NotifyOfPropertyChange(() => IDEIndex);
            }
        }

        public void TryClose()
        {
            var window = GetView() as Window;
            window.DialogResult = true;
        }
        /// <summary>
        /// Is the cancel path and sets DialogResult to false, while TryClose accepts with true.
        /// </summary>
        public void TryClose2()
        {
            var window = GetView() as Window;
            window.DialogResult = false;
        }
    }
}

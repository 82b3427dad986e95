/*
 * Holds one bindable on/off setting, EnableBootApMode, for a dialog view, and closes that dialog's
 * window with a chosen result.
 */
using Caliburn.Micro;
using System.Windows;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32BootMemoryAPModeSettingViewModel : Screen
    {
        private bool _EnableBootApMode;

        public bool EnableBootApMode
        {
            get
            {
                return _EnableBootApMode;
            }
            set
            {
                _EnableBootApMode = value;
                NotifyOfPropertyChange(() => EnableBootApMode);
            }
        }

        /// <summary>
        /// Setting DialogResult on the view's Window closes the dialog and hands b back to the
        /// caller of ShowDialog.
        /// </summary>
        public void TryClose(bool b)
        {
            (GetView() as Window).DialogResult = b;
        }
    }
}

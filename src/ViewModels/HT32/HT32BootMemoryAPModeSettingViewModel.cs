/*
 * Backs a dialog with a single bindable switch for boot memory protection, which can be read after
 * the dialog closes.
 */
using System.Windows;
using Caliburn.Micro;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32BootMemoryAPModeSettingViewModel : Screen
    {
        private bool _EnableBootMemoryProtection;

        public bool EnableBootMemoryProtection
        {
            get { return _EnableBootMemoryProtection; }
            set
            {
                _EnableBootMemoryProtection = value;
                NotifyOfPropertyChange(() => EnableBootMemoryProtection);
            }
        }

        /// <summary>
        /// Closes the hosting dialog window, passing b through as its DialogResult.
        /// </summary>
        public void TryClose(bool b)
        {
            var window = GetView() as Window;
            window.DialogResult = b;
        }
    }
}

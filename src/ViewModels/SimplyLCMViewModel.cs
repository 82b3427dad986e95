/*
 * Holds a product name and display toggles for a dialog. Each setter raises change notification
 * through Caliburn.Micro's Screen so bound controls refresh, and TryClsoe closes the dialog.
 */
using Caliburn.Micro;
using System.Windows;

namespace HOPE5000.ViewModels
{
    internal class SimplyLCMViewModel : Screen
    {
        private string _ProductName;
        private bool _IsShowLogo;
        private bool _IsShowProductName;
        private bool _IsShowSmartProgramming;
        private bool _IsShowChecksum;
        private bool _IsShowVerifyCode;

        public string ProductName
        {
            get { return _ProductName; }
            // Notifies even when the new value equals the old one, so bindings refresh on every
            // assignment.
            set
            {
                _ProductName = value;
                NotifyOfPropertyChange(() => ProductName);
            }
        }

        public bool IsShowLogo
        {
            get { return _IsShowLogo; }
            set
            {
                _IsShowLogo = value;
                NotifyOfPropertyChange(() => IsShowLogo);
            }
        }

        public bool IsShowProductName
        {
            get { return _IsShowProductName; }
            set
            {
                _IsShowProductName = value;
                NotifyOfPropertyChange(() => IsShowProductName);
            }
        }

        public bool IsShowSmartProgramming
        {
            get { return _IsShowSmartProgramming; }
            set
            {
                _IsShowSmartProgramming = value;
                NotifyOfPropertyChange(() => IsShowSmartProgramming);
            }
        }

        public bool IsShowChecksum
        {
            get { return _IsShowChecksum; }
            set
            {
                _IsShowChecksum = value;
                NotifyOfPropertyChange(() => IsShowChecksum);
            }
        }

        public bool IsShowVerifyCode
        {
            get { return _IsShowVerifyCode; }
            set
            {
                _IsShowVerifyCode = value;
                NotifyOfPropertyChange(() => IsShowVerifyCode);
            }
        }


        /// <summary>
        /// The view must be a Window shown with ShowDialog. The as-cast yields null for any other
        /// view type, and WPF rejects DialogResult on a window not shown modally. Setting it to
        /// true closes the window and makes ShowDialog return true.
        /// </summary>
        public void TryClsoe()
        {
            (GetView() as Window).DialogResult = true;
        }
    }
}

/*
 * Backs a dialog that collects a short identify code and will not close until the code's length is
 * valid.
 */
using System.Windows;
using Caliburn.Micro;
using HOPE5000.Langs;

namespace HOPE5000.ViewModels.HT8
{
    public class UserIdentifyCodeViewModel : Screen
    {
        private string _IdentifyCode = "";

        public string IdentifyCode
        {
            get { return _IdentifyCode; }
            set
            {
                _IdentifyCode = value;
                NotifyOfPropertyChange(() => IdentifyCode);
            }
        }

        public void TryClose()
        {
            // Accepts one to three characters: "AB" closes the dialog with true, while an empty
            // string or "ABCD" shows the tip and leaves the dialog open.
            if (IdentifyCode.Length > 0 && IdentifyCode.Length <= 3)
            {
                var window = GetView() as Window;
                window.DialogResult = true;
            }
            else
            {
                HandyControl.Controls.MessageBox.Show(Lang.IdentifyCodeTip);
            }
        }
    }
}

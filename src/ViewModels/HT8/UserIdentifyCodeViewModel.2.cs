/*
 * Holds a short identify code for a dialog and lets the dialog close only when the code has one to
 * three characters; otherwise it shows a tip.
 */
using Caliburn.Micro;
using System.Windows;

namespace HOPE5000.ViewModels.HT8
{
    public class UserIdentifyCodeViewModel : Screen
    {
        /// <summary>
        /// 用户识别码
        /// </summary>
        public string IdentifyCode
        {
            get { return _IdentifyCode; }
            set
            {
                _IdentifyCode = value;
                NotifyOfPropertyChange(() => IdentifyCode);
            }
        }
        private string _IdentifyCode = "";

        public void TryClose()
        {

            // Lengths 1 to 3 pass, so an empty code or "1234" keeps the dialog open; setting
            // DialogResult to true closes a window opened with ShowDialog.
            if (IdentifyCode.Length > 0 && IdentifyCode.Length <= 3)
            {
                (GetView() as Window).DialogResult = true;
            }
            else
            {
                HandyControl.Controls.MessageBox.Show(Langs.Lang.IdentifyCodeTip);
            }
        }
    }
}

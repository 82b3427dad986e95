/*
 * Backs a dialog that asks for an identify code and closes with a true result only when the code's
 * length is valid.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Langs;
using HOPE5000.Message;
using System.Windows;
using MessageBox = HandyControl.Controls.MessageBox;
using Window = System.Windows.Window;

namespace HOPE5000.ViewModels
{
    public class UserIdentifyCodeViewModel : Caliburn.Micro.Screen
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
            // Accepts one to three characters; for example, "AB" closes the dialog, while "" or
            // "ABCD" shows a tip and keeps it open.
            if(IdentifyCode.Length>0 && IdentifyCode.Length <= 3)
            {
                (base.GetView(null) as Window).DialogResult = true;
            }
            else
            {
                MessageBox.Show(Lang.IdentifyCodeTip);
            }
        }
    }
}

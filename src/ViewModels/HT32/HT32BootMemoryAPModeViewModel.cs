/*
 * Backs a confirmation dialog in which the user must type a code taken from a localized tip
 * string. The dialog closes with true only on an exact match and with false on cancel.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using HOPE5000.Langs;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32BootMemoryAPModeViewModel: Screen
    {
        private string _InputStr = "";

        public string InputStr
        {
            get { return _InputStr; }
            set
            {
                _InputStr = value;
                NotifyOfPropertyChange(() => InputStr);
            }
        }
        public void TryClose(int idx)
        {
            if(idx == 1)
            {
                string str = Lang.BootMemoryTip3;
                // Takes the 8 characters that end just before the final character. For a
                // 20-character string this is Substring(11, 8), which covers indices 11 to 18.
                string strPassword = str.Substring(str.Length - (8 + 1), 8);

                if (InputStr.Length > 0 && InputStr.Equals(strPassword))
                {
                    var window = GetView() as Window;
                    window.DialogResult = true;
                }
                else
                {
                    HandyControl.Controls.MessageBox.Show(Lang.InputError);
                }
            }
            else
            {
                var window = GetView() as Window;
                window.DialogResult = false;
            }
        }
    }
}

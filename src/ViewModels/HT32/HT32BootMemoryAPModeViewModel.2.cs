/*
 * Confirmation dialog that accepts only when the user types text matching a fragment of the
 * localized Lang.BootMemoryTip3 message; otherwise it shows an error and leaves the dialog open.
 */
using Caliburn.Micro;
using HandyControl.Tools.Extension;
using HOPE5000.Langs;
using Syvadex.Controls;
using System;
using System.Windows;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// BOOT MEMORY的.
    /// </summary>
    public class HT32BootMemoryAPModeViewModel : Screen
    {
        public string InputStr {
            get => _InputStr;
            set { 
                _InputStr = value; 
                NotifyOfPropertyChange(() => InputStr); 
            } 
        }
        private string _InputStr = "";

        public void TryClose(int idx)
        {
            if(idx == 1)
            {
                string query = Lang.BootMemoryTip3;
                // The expected text is the eight characters that end one character before the end
                // of the tip. For a 20-character tip this takes indices 11 to 18. Substring throws
                // if the tip has fewer than nine characters.
                query = query.Substring(query.Length - 9, 8);
                if (InputStr.Length > 0 && InputStr.Equals(query))
                {
                    (this.GetView() as Window).DialogResult = true;
                }
                else
                {
                    // The dialog's result is not set here, so the window stays open for another
                    // attempt.
                    HandyControl.Controls.MessageBox.Show(Lang.InputError);
                }

            }
            else
            {
                (this.GetView() as Window).DialogResult = false;
            }
        }

    }
}

/*
 * Dialog view model that reads a hexadecimal number typed into ChangeValueStr, stores it in the
 * public ChangeValue field, and closes its window with a true result, or shows an error message
 * when the text cannot be parsed. The cancel path closes the window with a false result.
 */
using Caliburn.Micro;
using HOPE5000.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.ViewModels.HT8
{
    public class InternalFunctionViewModel : Screen
    {
        private SettingModel _Settings;
        public SettingModel Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }

        private String _ChangeValueStr = "";
        public String ChangeValueStr
        {
            get { return _ChangeValueStr; }
            set
            {
                _ChangeValueStr = value;
                NotifyOfPropertyChange(() => ChangeValueStr);
            }
        }

        /// <summary>
        /// -1 means no value has been parsed; a successful parse stores a number from 0 to 65535.
        /// </summary>
        public int ChangeValue = -1;

        public void TryClose()
        {
            
            // Despite its name, true here means the dialog may close; only a failed parse sets it
            // to false.
            bool isError = true;
            // With empty input, parsing is skipped, ChangeValue keeps its earlier value, and the
            // dialog still closes with true.
            if (ChangeValueStr.Length > 0)
            {
                try
                {
                    // Parses as base 16, so "1F" gives 31; text with non-hex characters or a value
                    // above FFFF throws and goes to the catch block.
                    UInt16 value = Convert.ToUInt16(ChangeValueStr, 16);
                    ChangeValue = value;
                }
                catch (Exception ex)
                {
                    ChangeValue = -1;
                    isError = false;
                    Console.WriteLine(ex.StackTrace);
                }
            }

            if(isError == true)
            { 
                (this.GetView() as Window).DialogResult = true;
            }
            else
            {
                HandyControl.Controls.MessageBox.Show("Change PROM Value Input error!!!");
            }
        }
        /// <summary>
        /// Cancel path: sets DialogResult to false without reading the input.
        /// </summary>
        public void TryClose2()
        {
            (this.GetView() as Window).DialogResult = false;
        }
    }
}

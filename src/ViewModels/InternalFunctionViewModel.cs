/*
 * Backs a dialog that takes an optional hexadecimal value. TryClose parses the text as a 16-bit
 * number into ChangeValue and closes with a true result, or keeps the dialog open with an error
 * message when parsing fails; TryClose2 closes with a false result and leaves ChangeValue as it
 * was.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Model;
using System;
using System.Windows;

namespace HOPE5000.ViewModels
{
    public class InternalFunctionViewModel : Screen
    {
        SettingModel _Settings;
        public SettingModel Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                base.NotifyOfPropertyChange(() => Settings);
            }
        }

        string _ChangeValueStr = "";
        public string ChangeValueStr
        {
            get { return _ChangeValueStr; }
            set
            {
                _ChangeValueStr = value;
                base.NotifyOfPropertyChange(() => ChangeValueStr);
            }
        }

        /// <summary>
        /// -1 means no value; a parsed value is always 0 to 0xFFFF, so it never collides with -1.
        /// </summary>
        public int ChangeValue = -1;
        public InternalFunctionViewModel()
        { }
        public void TryClose()
        {
            var toClose = true;
            // Empty text skips parsing and closes with ChangeValue unchanged.
            if (ChangeValueStr.Length > 0)
            {
                try
                {
                    // Base-16 parse: "1A2F" gives 6703, while "10000" overflows UInt16 and "XYZ"
                    // is not hex, so both land in the catch.
                    var value = Convert.ToUInt16(ChangeValueStr, 16);
                    ChangeValue = value;
                }
                catch (Exception ex)
                {
                    ChangeValue = -1;
                    toClose = false;
                    Console.WriteLine(ex.StackTrace);
                }
            }
            if (toClose)
            {
                var window = this.GetView() as System.Windows.Window;
                window.DialogResult = true;
            }
            else
            {
                HandyControl.Controls.MessageBox.Show("Change PROM Value Input error!!!", null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
            }
        }
        public void TryClose2()
        {
            var window = this.GetView() as System.Windows.Window;
            window.DialogResult = false;
        }
    }
}

/*
 * Backs a dialog that reads a 16-bit hex replacement PROM value. TryClose parses the input and
 * closes the dialog with a true result, and TryClose2 cancels it. The caller reads ChangeValue
 * after the dialog closes, where −1 means no value was set.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Model;
using HT8GROUP;
using System;
using System.Windows;


namespace HOPE5000.ViewModels.HT8
{
    public class InternalFunctionViewModel : Screen
    {
        private string _ChangeValueStr = "";
        public int ChangeValue = -1;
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


        public string ChangeValueStr
        {
            get { return _ChangeValueStr; }
            set {
                _ChangeValueStr = value;
                NotifyOfPropertyChange(()=>ChangeValueStr);
            }
        }
        

        public InternalFunctionViewModel()
        {

        }
        

        public void TryClose()
        {
            bool ret = true;
            // Empty input closes with a true result and leaves ChangeValue as it was.
            if (ChangeValueStr.Length > 0)
            {
                try
                {
                    // Text that is not hex, or a value above 0xFFFF, throws. The dialog then stays
                    // open and an error box is shown.
                    var tmp = Convert.ToUInt16(ChangeValueStr, 16);
                    ChangeValue = tmp;
                }
                catch (Exception ee)
                {
                    this.ChangeValue = -1;
                    ret = false;
                    Console.WriteLine(ee.StackTrace);
                }
            }

            if (ret)
            {
                (GetView(null) as Window).DialogResult = true;
            }
            else
            {
                HandyControl.Controls.MessageBox.Show("Change PROM Value Input error!!!");
            }
        }

        public void TryClose2()
        {
            (GetView(null) as Window).DialogResult = false;
        }
    }
}

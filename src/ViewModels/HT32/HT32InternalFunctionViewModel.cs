using Caliburn.Micro;
using HOPE5000.Model;
using System;
using System.Windows;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// Hidden internal functions of a 32-bit file: the writer settings, a value to fill the code
    /// with, and whether to read the BDA afterwards. The caller acts on them after a true result.
    /// </summary>
    public class HT32InternalFunctionViewModel : Screen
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

        private bool _ReadBDA;
        public bool ReadBDA
        {
            get { return _ReadBDA; }
            set
            {
                _ReadBDA = value;
                NotifyOfPropertyChange(() => ReadBDA);
            }
        }

        /// <summary>
        /// Stays -1 (no change) until a hex value is parsed from ChangeValueStr.
        /// </summary>
        public int ChangeValue = -1;

        /// <summary>
        /// Closes with true when ChangeValueStr is empty or a hex value up to FFFF; otherwise the
        /// dialog stays open with an error.
        /// </summary>
        public void TryClose()
        {
            bool isOk = true;
            if (ChangeValueStr.Length > 0)
            {
                try
                {
                    ChangeValue = Convert.ToUInt16(ChangeValueStr, 16);
                }
                catch (Exception ex)
                {
                    ChangeValue = -1;
                    isOk = false;
                    Console.WriteLine(ex.StackTrace);
                }
            }

            if (isOk)
            {
                (this.GetView() as Window).DialogResult = true;
            }
            else
            {
                HandyControl.Controls.MessageBox.Show("Change PROM Value Input error!!!");
            }
        }

        public void TryClose2()
        {
            (this.GetView() as Window).DialogResult = false;
        }
    }
}

/*
 * Shows a confirmation dialog that closes with a true result only when the user types CompareStr
 * exactly. Any other input shows an error and leaves the dialog open, so callers can treat a true
 * result as an explicit confirmation of partial programming.
 */
using Caliburn.Micro;
using System;
using System.Windows;

namespace HOPE5000.ViewModels.HT8
{
    public class MessageViewModel : Screen
    {
        #region Properties

        private string _Tip0 = "若确认要使用部分烧录,";
        public string Tip0
        {
            get => _Tip0;
            set
            {
                _Tip0 = value;
                NotifyOfPropertyChange(() => Tip0);
            }
        }

        private string _Tip1 = "请在以下编辑框内输入\"Partial\"";
        public string Tip1
        {
            get => _Tip1;
            set
            {
                _Tip1 = value;
                NotifyOfPropertyChange(() => Tip1);
            }
        }

        private string _InputStr = "";
        public string InputStr
        {
            get => _InputStr;
            set
            {
                _InputStr = value;
                NotifyOfPropertyChange(() => InputStr);
            }
        }

        #endregion Properties

        /// <summary>
        /// The comparison uses string.Equals, which is ordinal and case-sensitive. The default Tip1
        /// text quotes this same word.
        /// </summary>
        public string CompareStr = "Partial";

        public void TryClose()
        {
            if (InputStr.Length > 0 && InputStr.Equals(CompareStr))
            {
                ((GetView() as Window).DialogResult) = true;
            }
            else
            {
                // On a mismatch the dialog stays open, so the user can retry.
                HandyControl.Controls.MessageBox.Show(Langs.Lang.InputError);
            }
        }
    }
}

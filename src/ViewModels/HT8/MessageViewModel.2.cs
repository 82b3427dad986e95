/*
 * Confirmation dialog that closes with a true DialogResult only when the typed text matches
 * CompareStr, and otherwise shows Lang.InputError and stays open. Tip0 and Tip1 hold the prompt
 * text, and InputStr is bound to the edit box.
 */
using Caliburn.Micro;
using HandyControl.Controls;
using HOPE5000.Langs;

namespace HOPE5000.ViewModels.HT8
{
    public class MessageViewModel : Screen
    {
        #region 
        private string _Tip0 = "若确认要使用部分烧录,";
        public string Tip0
        {
            get { return _Tip0; }
            set { _Tip0 = value; NotifyOfPropertyChange(() => Tip0); }
        }

        private string _Tip1 = "请在以下编辑框内输入\"Partial\"";
        public string Tip1
        {
            get { return _Tip1; }
            set { _Tip1 = value; NotifyOfPropertyChange(() => Tip1); }
        }

        private string _InputStr = "";
        public string InputStr
        {
            get { return _InputStr; }
            set { _InputStr = value; NotifyOfPropertyChange(() => InputStr); }
        }

        #endregion

        #region 字段

        public string CompareStr = "Partial";

        #endregion

        public void TryClose()
        {
            // Equals here is an ordinal, case-sensitive comparison, so "partial" is rejected.
            if (InputStr.Length > 0 && InputStr.Equals(CompareStr))
            {
                (GetView() as System.Windows.Window).DialogResult = true;
            }
            else
            {
                MessageBox.Show(Lang.InputError);
            }
        }
    }
}

/*
 * Backs a dialog holding one choice, whether program ROM code is checked, which is on by default;
 * TryClose ends the dialog by setting the window's DialogResult to the given value.
 */
using Caliburn.Micro;

namespace HOPE5000.ViewModels.HT8.Voice
{
    public class HT8CheckProgramRomCodeSettingViewModel : Screen
    {
        private bool _IsCheckProgramRomCode = true;
        public bool IsCheckProgramRomCode
        { 
            get
            {
                return _IsCheckProgramRomCode;
            }

            set 
            {
                _IsCheckProgramRomCode = value;
                NotifyOfPropertyChange(() => IsCheckProgramRomCode);
            }
        }

        public void TryClose(bool b)
        {
            (GetView() as System.Windows.Window).DialogResult = b;
        }
    }
}

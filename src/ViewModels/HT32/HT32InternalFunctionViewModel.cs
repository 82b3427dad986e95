using HOPE5000.ViewModels.HT8;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// Hidden internal functions of a 32-bit file: those of the 8-bit dialog (the writer settings and
    /// a value to fill the code with), and whether to read the BDA afterwards. The caller acts on
    /// them after a true result.
    /// </summary>
    public class HT32InternalFunctionViewModel : InternalFunctionViewModel
    {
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
    }
}

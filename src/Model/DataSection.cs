/*
 * Describes one selectable block of data by its page range, address range and display brush; only
 * IsSelected raises change notification, so changing the other public fields refreshes no bound
 * view.
 */
using Caliburn.Micro;
using System.Windows.Media;

namespace HOPE5000.Model
{
    public class DataSection : PropertyChangedBase
    {
        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }


        public int nStartPage = 0;
        public int nEndPage = 0;
        public int nStartAddress = 0;
        public int nEndAddress = 0;

        public Brush dataColor;

        /// <summary>
        /// Addresses print as four-digit uppercase hex, so an nStartAddress of 31 shows as 0x001F.
        /// </summary>
        public override string ToString()
        {
            return string.Format("page={0}~{1},address=0x{2}~0x{3},isSelect={4}", nStartPage , nEndPage, nStartAddress.ToString("X4"), nEndAddress.ToString("X4"), _IsSelected);
        }
    }
}

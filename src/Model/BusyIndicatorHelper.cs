/*
 * Holds bindable busy-indicator state for a view: a busy flag, a caption and an optional progress
 * range, with every setter raising change notification through Caliburn.Micro's
 * PropertyChangedBase. SetRange sets up the range and decides whether progress is shown, and
 * toggling IsBusy rewinds progress to Minimum.
 */
using Caliburn.Micro;

namespace HOPE5000.Model
{
    public class BusyIndicatorHelper:PropertyChangedBase
    {
        private bool _IsBusy;

        public bool IsBusy
        {
            get { return _IsBusy; }
            set {
                _IsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
                // Either toggle direction resets progress so each busy period starts from the
                // range start; the check skips a redundant notification.
                if(ProgressValue!=Minimum)
                {
                    ProgressValue = Minimum;
                }
            }
        }

        private bool _IsShowProgress;
        private int _Minimum;
        private int _Maximum;
        private int _ProgressValue;

        public bool IsShowProgress
        {
            get { return _IsShowProgress; }
            set
            {
                _IsShowProgress = value;
                NotifyOfPropertyChange(() => IsShowProgress);
            }
        }

        public int Minimum
        {
            get { return _Minimum; }
            set
            {
                _Minimum = value;
                NotifyOfPropertyChange(() => Minimum);
            }
        }

        public int Maximum
        {
            get { return _Maximum; }
            set
            {
                _Maximum = value;
                NotifyOfPropertyChange(() => Maximum);
            }
        }

        public int ProgressValue
        {
            get { return _ProgressValue; }
            set
            {
                _ProgressValue = value;
                NotifyOfPropertyChange(() => ProgressValue);
            }
        }

        private string _BusyText = "busy00";

        public string BusyText
        {
            get { return _BusyText; }
            set
            {
                _BusyText = value;
                NotifyOfPropertyChange(() => BusyText);
            }
        }

     
        public void SetRange(int min,int max)
        {
            Minimum = min;
            Maximum = max;
            ProgressValue = min;

            // Progress is shown only for a non-empty, non-negative range: (0,100) shows it, while
            // (0,0) or (5,3) hide it.
            IsShowProgress = max > min && min >= 0;
        }

        /// <summary>
        /// Unpacks a long whose low 16 bits are min and next 16 bits are max, ignoring higher bits;
        /// 0x00640000 gives max 100 and min 0, so min is never negative here.
        /// </summary>
        public void SetRange(long range)
        {
            int max = (int)(((range >> 0x10) & 0xffffL));
            int min = (int)((range & 0xffffL));
            SetRange(min, max);
        }


    }
}

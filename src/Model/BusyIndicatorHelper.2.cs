/*
 * Holds bindable busy-indicator state (busy flag, caption text and a progress range with its
 * current value) and raises property-change notifications through Caliburn.Micro's
 * PropertyChangedBase on each set. SetRange prepares the bar for a new operation, and toggling
 * IsBusy resets progress back to Minimum.
 */
using Caliburn.Micro;

namespace HOPE5000.Model
{
    public class BusyIndicatorHelper : Caliburn.Micro.PropertyChangedBase
    {
        private bool _IsBusy;
        private bool _IsShowProgress;
		private int _Minimum;
		private int _Maximum;
		private int _ProgressValue;
		public bool IsBusy
		{
			get
			{
				return this._IsBusy;
			}
			set
			{
				this._IsBusy = value;
				base.NotifyOfPropertyChange(() => this.IsBusy);
				// Every change of IsBusy, on or off, puts ProgressValue back to Minimum; the guard
				// only avoids a redundant notification when it is already there.
				if(this.ProgressValue != this.Minimum)
				{
                    this.ProgressValue = this.Minimum;
				}
			}
		}
        public bool IsShowProgress
        {
            get
            {
                return this._IsShowProgress;
            }
            set
            {
                this._IsShowProgress = value;
                base.NotifyOfPropertyChange(() => this.IsShowProgress);
            }
        }
        public int Minimum
        {
            get
            {
                return this._Minimum;
            }
            set
            {
                this._Minimum = value;
                base.NotifyOfPropertyChange(() => this.Minimum);
            }
        }
		public int Maximum
		{
			get
			{
				return this._Maximum;
			}
			set
			{
				this._Maximum = value;
				base.NotifyOfPropertyChange(() => this.Maximum);
			}
		}
        public int ProgressValue
        {
            get
            {
                return this._ProgressValue;
            }
            set
            {
                this._ProgressValue = value;
                base.NotifyOfPropertyChange(() => this.ProgressValue);
            }
        }
        private string _BusyText = "busy00";
        public string BusyText
        {
            get
            {
                return this._BusyText; 
            }
            set 
            { 
                this._BusyText = value;
                base.NotifyOfPropertyChange(() => this.BusyText);
            }
        }

        public BusyIndicatorHelper():base()
        {
        }

        /// <summary>
        /// 通过范围限定总值
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetRange(int min, int max)
        {
            this.Minimum = min;
            this.Maximum = max;
            this.ProgressValue = min;
            // The bar is shown only for a non-empty range with a non-negative start: SetRange(0,
            // 100) shows it, while SetRange(5, 5) or SetRange(-1, 10) hides it.
            this.IsShowProgress = max > min && min >= 0;
        }
        /// <summary>
        /// 64位数据范围表示区间最大最小值
        /// </summary>
        /// <param name="range"></param>
        public void SetRange(long range)
        {
            // Bits 16–31 give the maximum and bits 0–15 the minimum: a range of 0x0064000A yields
            // max 100 and min 10. Both are masked to 0–65535, so min is never negative here.
            int max = (int)((range >> 16) & 0xFFFF);
            int min = (int)(range & 0xFFFF);
            this.SetRange(min, max);
        }

    }

}

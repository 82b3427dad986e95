using Caliburn.Micro;

namespace HOPE5000.ViewModels
{
    /// <summary>
    /// Progress of downloading the new version's installer. UpdateNotificationHelper opens it when
    /// the update balloon is clicked and feeds it from the download thread.
    /// </summary>
    public class UpdateAppViewModel : Screen
    {
        public UpdateAppViewModel(string serverFile)
        {
            FileName = serverFile;
        }

        public string FileName { get; }

        private double _Progress;
        /// <summary>
        /// Download progress in percent.
        /// </summary>
        public double Progress
        {
            get { return _Progress; }
            set { _Progress = value; NotifyOfPropertyChange(() => Progress); }
        }

        private string _ProgressText = "";
        public string ProgressText
        {
            get { return _ProgressText; }
            set { _ProgressText = value; NotifyOfPropertyChange(() => ProgressText); }
        }

        public void UpdateProgress(double dProgress, int nRecevied, int nTotalSize)
        {
            Progress = dProgress;
            ProgressText = string.Format("{0} / {1}", nRecevied, nTotalSize);
        }
    }
}

/*
 * Observable row model for one document record. Each string property raises a change notification
 * when set, so bound views refresh, and every property except Id starts as an empty string rather
 * than null. The constructor gives each new instance an Id derived from its hash code.
 */
using Caliburn.Micro;

namespace HOPE5000.Model
{
    public class DocumentManageInformationModel:PropertyChangedBase
    {
        private string _Id;
        public string Id
        {
            get { return _Id; }
            set { _Id = value;NotifyOfPropertyChange(() => Id); }
        }
        private string _DocPosition = "";
        public string DocPosition
        {
            get { return _DocPosition; }
            set { _DocPosition = value;NotifyOfPropertyChange(() => DocPosition); }
        }
        private string _IC = "";
        public string IC
        {
            get { return _IC; }
            set { _IC = value; NotifyOfPropertyChange(() => IC); }
        }
        private string _FileName = "";
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; NotifyOfPropertyChange(() => FileName); }
        }
        private string _Package = "";
        public string Package
        {
            get { return _Package; }
            set { _Package = value;NotifyOfPropertyChange(() => Package); }
        }
        /// <summary>
        /// Filled from the fifth field of each parsed record; StrCheckCode below is filled only
        /// from a sixth field, when the view model is in HT8 mode.
        /// </summary>
        private string _StrCRCorCheckSum = "";
        public string StrCRCorCheckSum
        {
            get { return _StrCRCorCheckSum; }
            set { _StrCRCorCheckSum = value; NotifyOfPropertyChange(() => StrCRCorCheckSum); }
        }
        private string _StrCheckCode = "";
        public string StrCheckCode
        {
            get { return _StrCheckCode; }
            set { _StrCheckCode = value; NotifyOfPropertyChange(() => StrCheckCode); }
        }
        public DocumentManageInformationModel()
        {
            // Id is assigned through its setter, so its change notification fires during
            // construction.
            Id = this.GetHashCode().ToString();
        }
    }
}

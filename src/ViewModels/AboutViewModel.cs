/*
 * Holds the strings shown in an About dialog as bindable properties, and each setter raises a
 * change notification on every assignment, even when the value is unchanged. The view model has no
 * other logic: callers fill the properties, and TryClose ends the dialog by setting the hosting
 * window's DialogResult to false.
 */
using System;
using System.Windows;
using Caliburn.Micro;

namespace HOPE5000.ViewModels
{
    public class AboutViewModel: Screen
    {
        /// <summary>
        /// Is placeholder text shown until a caller assigns the real version. Build and
        /// DriverVersion follow the same pattern, while the other strings start empty.
        /// </summary>
        private string _Version = "Vx.x.x";
        public string Version
        {
            get
            {
                return _Version;
            }
            set
            {
                _Version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        private string _SW_Type = "";
        public string SW_Type
        {
            get
            {
                return _SW_Type;
            }
            set
            {
                _SW_Type = value;
                NotifyOfPropertyChange(() => SW_Type);
            }
        }

        private string _Build = "xxxxxx";
        public string Build
        {
            get
            {
                return _Build;
            }
            set
            {
                _Build = value;
                NotifyOfPropertyChange(() => Build);
            }
        }

        private string _DriverVersion = "xxxxxxxx-xxxx";
        public string DriverVersion
        {
            get
            {
                return _DriverVersion;
            }
            set
            {
                _DriverVersion = value;
                NotifyOfPropertyChange(() => DriverVersion);
            }
        }

        private string _FWVersion = "";
        public string FWVersion
        {
            get
            {
                return _FWVersion;
            }
            set
            {
                _FWVersion = value;
                NotifyOfPropertyChange(() => FWVersion);
            }
        }

        private string _WriterID = "";
        public string WriterID
        {
            get
            {
                return _WriterID;
            }
            set
            {
                _WriterID = value;
                NotifyOfPropertyChange(() => WriterID);
            }
        }

        /// <summary>
        /// Requires the view to be a Window opened with ShowDialog, because setting DialogResult is
        /// what closes it. If the view is not a Window, the cast yields null.
        /// </summary>
        public void TryClose()
        {
            var window = GetView() as Window;
            window.DialogResult = false;
        }
    }
}

/*
 * Base screen for HT8 smart-programming views, holding the popup state, settings map and change
 * flags that derived view models share. Its virtual smart-setting methods do nothing here, so
 * behaviour comes only from overrides.
 */
using Caliburn.Micro;
using HOPE5000.Model;
using System.Collections.Generic;
namespace HOPE5000.ViewModels.HT8
{
    public class HT8SmartProgrammingViewModelBase : Screen
    {

        /// <summary>
        /// These auto-properties, like the public fields below, raise no change notification,
        /// unlike the backed properties.
        /// </summary>
        public bool IsNeedCheckSmartSetting { get; set; } 
        public bool IsSmartSettingChanged { get; set; }

        private bool _IsCounterSel;
        public bool IsCounterSel {
            get { return _IsCounterSel; }
            set
            {
                _IsCounterSel = value;
                NotifyOfPropertyChange(() => IsCounterSel);
            }
        }

        public bool HasSmartSettingWarring = false;

        public bool IsGotoSmartSettingView = false;

        public CheckFileInfoModel self = null;
        private bool _IsShowPopup;
        public bool IsShowPopup {
            get { return _IsShowPopup; }
            set
            {              
                _IsShowPopup = value;
                NotifyOfPropertyChange(() => IsShowPopup);
            }
        }
        /// <summary>
        /// The capacity of 6 only presizes the dictionary; adding or removing entries does not
        /// notify, and only assigning a new dictionary does.
        /// </summary>
        private Dictionary<string, SmartSettingInfoModel> _Map = new Dictionary<string, SmartSettingInfoModel>(6);
        public Dictionary<string, SmartSettingInfoModel> Map
        {
            get { return _Map; }
            set
            {
                _Map = value;
                NotifyOfPropertyChange(() => Map);
            }
        }
        private SettingModel _Settings;
        public SettingModel Settings {
            get { return _Settings; }
            set {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }

        public virtual void OpenPopup()
        {
            // Toggles, so two calls in a row leave the popup as it was.
            IsShowPopup = !IsShowPopup;
        }

        public virtual void UpdateSmartInfo()
        {

        }

        /// <summary>
        /// The base version reports false whatever the argument; overrides decide the result.
        /// </summary>
        public virtual bool CheckSmartSetting(bool isLeaveSmartSettingViewCheck=false)
        {
            return false;
        }

        public virtual void  QuicklySmartSetting()
        {
  
        }

        public virtual void ResetSmartSetting()
        {

        }
        /// <summary>
        /// The base version returns an empty string and saves nothing.
        /// </summary>
        public virtual string SaveSmartSetting()
        {
            return "";
        }

        public virtual void  Clear()
        {

        }
    }
}

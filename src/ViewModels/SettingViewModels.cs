using Caliburn.Micro;
using Syvadex.Util;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using HOPE5000.Interfaces;
using System;
using System.Windows;


namespace HOPE5000.ViewModels
{
    public class BaseSettingViewModel : Conductor<object>.Collection.OneActive
    {
        private IniFile _ConfigIni;

        public BaseSettingViewModel(IMenuFunction menu)
        {
            this.MenuFunc = menu;
            IniFile cfgIni = this.ConfigIni;
            this.Version = cfgIni.IniReadvalue("AppConfig", "Version");
            this.Build   = cfgIni.IniReadvalue("AppConfig", "Build");
            if (!string.IsNullOrEmpty(this.Version))
            {
                // Lowercasing first lets both "V1.3.0" and "v1.3.0" become "1.3.0"; every "v" is
                // removed, not only a leading one. An empty or missing Version keeps the static
                // default.
                BaseSettingViewModel.SW_Version = this.Version.ToLower().Replace("v", "");
            }
        }

        public IniFile ConfigIni
        {
            get
            {
                // Created on first use; the constructor's read is what triggers it, from the
                // AppData\INI folder under the app base directory.
                if (_ConfigIni == null)
                {
                    string strDir = AppDomain.CurrentDomain.BaseDirectory + "AppData\\";
                    _ConfigIni = new IniFile(strDir + "INI\\Config.ini", false);
                }
                return _ConfigIni;
            }
        }

        public string Version
        {
            get
            {
                return this._Version;
            }
            set
            {
                this._Version = value;
                base.NotifyOfPropertyChange<string>(() => this.Version);
            }
        }

        public static String GetSWVersionStr(emParamType pt)
        {
            // Dots are dropped so a version such as "1.3.0" becomes "130", and "1.3x" becomes
            // "13x"; this dot-free form is what falls through for any type without its own case.
            String strVer = SW_Version.Replace(".", ""); //为了能用于功能检验，支持1.3x可直接转换为130；
            
            switch(pt)
            {
                // Write-only mode sends an empty code, so no firmware version ever matches.
                case emParamType.emNoneParam:         //若是仅写模式, 固件都不匹配
                    strVer = "";
                    break;
                // This writer always gets the fixed code "368" regardless of the app version read
                // from the config file.
                case emParamType.emeWriterProParam:   //V1.3.2 兼容 V1.3.0, 写入器底板是是V7B, 按V1.0.0传过去后，固件强制将其刷0.0.0
                    strVer = "368";                    //Wordid=5d487bd3，0X350处有个值（+0x50）才是V1.3.0 否则按V1.0.0转
                    break;
                // These types get the full dotted version, not the dot-free form, and the firmware
                // decides compatibility itself.
                case emParamType.emeWriterPro2Param:  //硬件类型有变更，但固件可兼容，那么这里都传实际版本号，具体兼容性由固件自行判断
                case emParamType.emElinkPro2Param:
                case emParamType.emeWriterPro2_32Param:
                case emParamType.emGangWriter00_32Param:
                    strVer = SW_Version;
                    break;
                case emParamType.emGangWriter00Param: //V1.3.2 兼容 V2.1.9_V1.3.0, 非共兼容的, 若出现，传过去后 固件强制将其刷为0.0.0
                    // Keeps only the part before the first underscore, e.g. "219_130" becomes
                    // "219"; an underscore at position 0 or none leaves the string whole.
                    int Index = strVer.IndexOf('_');
                    if (Index > 0)
                    {
                        strVer = strVer.Substring(0, Index);
                    }
                    break;
                // This writer always gets the fixed code "224".
                case emParamType.emeWriter32Param:    //电路无变更
                    strVer = "224";
                    break;
            }
            return strVer;
        }

        /// <summary>
        /// Static and shared by all instances, so the last constructed view model sets the value
        /// GetSWVersionStr uses.
        /// </summary>
        public static String SW_Version = "1.0.0";
        public String Build = "Build xxxxxx";
        public String SW_Type = "";
        private String _Version = "V1.0.0";

        #region Command
        public void OnTabClose(object obj)
        {
            MenuFunc.OnTabClose(obj);
        }
        public void OnTabChecked(object obj)
        {
            MenuFunc.OnTabChecked(obj);
        }
        public void OnTabAdd()
        {
            MenuFunc.OnTabAdd();
        }
        #endregion Command

        #region Properties
        public IMenuFunction MenuFunc
        {
            get;
            private set;
        }
        #endregion
    }

#if TELDALIX_ABOUT // a repeat of ViewModels/AboutViewModel.cs (the one the menu opens), kept out of the build
    public class AboutViewModel : Screen
    {
        #region Function
        public String Version
        {
            get
            {
                return _Version;
            }
            set
            {
                _Version = value;
                this.NotifyOfPropertyChange(() => this.Version);
            }
        }
        public String Build
        {
            get
            {
                return _Build;
            }
            set
            {
                _Build = value;
                this.NotifyOfPropertyChange(() => this.Build);
            }
        }
        public String DriverVersion
        {
            get
            {
                return _DriverVersion;
            }
            set
            {
                _DriverVersion = value;
                this.NotifyOfPropertyChange(() => this.DriverVersion);
            }
        }
        public String FWVersion
        {
            get
            {
                return _FWVersion;
            }
            set
            {
                _FWVersion = value;
                this.NotifyOfPropertyChange(() => this.FWVersion);
            }
        }
        public String WriterID
        {
            get
            {
                return _WriterID;
            }
            set
            {
                _WriterID = value;
                this.NotifyOfPropertyChange(() => this.WriterID);
            }
        }
        public void TryClose()
        {
            (GetView(null) as Window).DialogResult = false;
        }
        #endregion
        private String _Version = "Vx.x.x";
        private String _Build = "xxxxxx";
        private String _DriverVersion = "xxxxxxxx-xxxx";
        private String _FWVersion = "??? N/A";
        private String _WriterID = "N/A";
    }
#endif
}

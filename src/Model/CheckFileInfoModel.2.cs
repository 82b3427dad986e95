/*
 * Holds the state of one opened file: its path, display name, MCU info, a SettingModel tied back
 * to this instance, and a settings view model picked by the MCU's 8-bit or 32-bit info type. The
 * constructor must store mcuInfoNBit before building Settings, because SettingModel.init reads it
 * through its owner reference. UpdateSaveAs points the same instance at a new path and MCU info,
 * then re-runs the settings and view-model refresh in that same order. Clear drops the owned
 * objects so they can be collected.
 */
using Caliburn.Micro;
using HOPE5000.Common;
using HOPE5000.Core;
using HOPE5000.ViewModels;
using HOPE5000.ViewModels.HT8;
using Syvadex.Util;
using System;
using System.Windows;

namespace HOPE5000.Model
{
    /// <summary>
    /// model 屬性依順序,查看    class SubBaseSettingViewmodel : PropertyChangedBase
    /// </summary>
    public class CheckFileInfoModel : PropertyChangedBase
    {
        /// <summary>
        /// Stays null when the info type is neither the 8-bit nor the 32-bit type, since neither
        /// branch in the constructor runs.
        /// </summary>
        public ConductorViewModelBase subBaseSetting { get; private set; }

        public SettingModel Settings { get; private set; }
        public MCU_INFO_NBIT mcuInfoNBit { get; private set; }

        string _FilePath;
        public string FilePath
        {
            get => _FilePath; set
            {
                _FilePath = value;
                NotifyOfPropertyChange(() => FilePath);
            }
        }
        /// <summary>
        /// mcuInfoNBit is assigned first because Settings.init dereferences self.mcuInfoNBit.pInfo;
        /// swapping these lines would make init read a null field.
        /// </summary>
        public CheckFileInfoModel(string mtpFilePath, MCU_INFO_NBIT infoNBit, string ver = "V1.0.0")
        {
            mcuInfoNBit = infoNBit;
            Settings = new SettingModel(this);
            Settings.init();

            if (mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_8BIT_TYPE)
            {
                subBaseSetting = new HT8SubBaseSettingViewModel(this);
            }
            else if (mcuInfoNBit.pInfo.InfoType == ManagerType.emMCU_InfoType.MCU_INFO_32BIT_TYPE)
            {
                subBaseSetting = new ViewModels.HT32.HT32SubBaseSettingViewModel(this);
            }
            if (subBaseSetting != null)
            {
                // Only set when a view model was created; ver defaults to "V1.0.0" when the caller
                // gives none.
                subBaseSetting.Version = ver;
            }
            // Written to the backing field, so no FilePath change notice is raised while the
            // object is still being built.
            _FilePath = mtpFilePath;
            // Name is the text after the last backslash, e.g. "C:\\work\\a.mtp" gives "a.mtp";
            // with no backslash, or one only at index 0, Name is left unset.
            int posindex = mtpFilePath.LastIndexOf("\\");
            if (posindex > 0)
            {
                Name = mtpFilePath.Substring(posindex + 1);
            }
            // Id is the string form of this object's hash code.
            Id = this.GetHashCode().ToString();
        }

        /// <summary>
        /// Does nothing when the path is null or empty or the info is null. Otherwise mcuInfoNBit
        /// is replaced before Settings.init and the view-model refresh, because both read it.
        /// HasDownload is cleared last, so the new file counts as not yet downloaded.
        /// </summary>
        public void UpdateSaveAs(string newFilePath,MCU_INFO_NBIT newInfoNBit)
        {
            if (!string.IsNullOrEmpty(newFilePath) && newInfoNBit != null)
            {
                mcuInfoNBit = newInfoNBit;
                FilePath = newFilePath;
                int posindex = newFilePath.LastIndexOf("\\");
                if (posindex > 0)
                {
                    Name = newFilePath.Substring(posindex + 1);
                }
                // The same backslash rule as the constructor applies; if the new path has no
                // usable backslash, the old Name is kept.
                Settings.init();
                subBaseSetting.UpdateMCUInfo();
                subBaseSetting.OnTabChecked();
                Settings.HasDownload = false;
            }
           
        }
       
        /// <summary>
        /// The finalizer only logs the path when the object is collected.
        /// </summary>
        ~CheckFileInfoModel()
        {
            Console.WriteLine("delete {0}", _FilePath);
        }

        /// <summary>
        /// After this call, Settings and subBaseSetting are null. Each is cleared before its
        /// reference is dropped, so its own lists and references are released too.
        /// </summary>
        public void Clear()
        {
            mcuInfoNBit = null;
            Settings.Clear();
            Settings = null;
            subBaseSetting.Clear();
            subBaseSetting = null;
        }
 
        string _Name;
        public string Name
        {
            get => _Name; set
            {
                _Name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }
        string _Id;
        public string Id { get=>_Id;set { _Id = value;NotifyOfPropertyChange(() => Id); } }

        bool _IsSelected;
        public bool IsSelected { get => _IsSelected; set { _IsSelected = value; NotifyOfPropertyChange(() => IsSelected); } }
    }
}

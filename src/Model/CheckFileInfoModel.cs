/*
 * Holds one opened document: its path, display name, identity and selection state, plus an MCU
 * info structure, a SettingModel and a settings page view model chosen by the info type. The
 * constructor stores the info first, then builds and initializes the SettingModel, which reads
 * that info back through its owner, and then picks an 8-bit or 32-bit settings page. UpdateSaveAs
 * swaps in a new path and info and runs the same initialization again. Clear releases the settings
 * and the page, unsubscribing the page before clearing it.
 */
using Caliburn.Micro;
using HOPE5000.Core;
using static HOPE5000.Core.ManagerType;
using HOPE5000.ViewModels;
using HOPE5000.ViewModels.HT32;
using HOPE5000.ViewModels.HT8;
using System;

namespace HOPE5000.Model
{
    public class CheckFileInfoModel : PropertyChangedBase
    {
        #region Public Properties

        /// <summary>
        /// 文件設定頁面viemodel
        /// </summary>
        public ConductorViewModelBase subBaseSetting { get; private set; }

        /// <summary>
        /// 承載設定的model
        /// </summary>
        public SettingModel Settings { get; private set; }

        /// <summary>
        /// 儲存MCU_Info結構結合体
        /// </summary>
        public MCU_INFO_NBIT mcuInfoNBit { get; private set; }
        /// <summary>
        /// 檔名
        /// </summary>
        private string _FilePath;
        /// <summary>
        /// 檔名
        /// </summary>
        public string FilePath 
        {
            get
            {
                return _FilePath;
            }

            set
            {
                _FilePath = value;
                NotifyOfPropertyChange(() => FilePath);
            }
        }
        #endregion //Public Properties

        #region Constructors

        /// <param name="mtpFilePath">文件名</param>
        /// <param name="infoNBit">MCU_Info結構</param>
        /// <param name="ver">ID3000插件版號</param>
        public CheckFileInfoModel( string mtpFilePath , MCU_INFO_NBIT infoNBit, string ver = "V1.0.0" )
        {
            //建立MCU_INFO_NBIT結構結合体
            mcuInfoNBit = infoNBit;
            // mcuInfoNBit must be assigned before this point because SettingModel.init reads it
            // through the owner reference passed here.
            Settings = new SettingModel( this );
            Settings.init();

            // Only the 8-bit and 32-bit info types get a settings page. Any other type leaves
            // subBaseSetting null, which the null check below and Clear both allow for.
            if ( mcuInfoNBit.pInfo.InfoType == emMCU_InfoType.MCU_INFO_8BIT_TYPE )
            {
                subBaseSetting = new HT8SubBaseSettingViewModel( this );
            }
            else if ( mcuInfoNBit.pInfo.InfoType == emMCU_InfoType.MCU_INFO_32BIT_TYPE )
            {
                subBaseSetting = new HT32SubBaseSettingViewModel( this );
            }

            if ( subBaseSetting != null )
            {
                subBaseSetting.Version = ver;
            }

            // The backing field is set directly, so no FilePath change notification is raised
            // during construction.
            _FilePath = mtpFilePath;
            // Name is the text after the last backslash. For example, "C:\\work\\demo.mtp" gives
            // pos 7 and Name "demo.mtp". A path with no backslash (pos -1), or with one only at
            // index 0, leaves Name unset.
            int pos = mtpFilePath.LastIndexOf( "\\" );
            if ( pos > 0 )
            {
                Name = mtpFilePath.Substring( pos + 1 );
            }

            // The Id is this instance's hash code as text, so it does not depend on the path.
            Id = GetHashCode().ToString();
        }

        /// <summary>
        /// 文件另存新檔
        /// </summary>
        /// <param name="newFilePath">新檔路徑</param>
        /// <param name="newInfoNBit">MCU_Info結構</param>
        public void UpdateSaveAs( string newFilePath, MCU_INFO_NBIT newInfoNBit )
        {
            // A null or empty path or a null info leaves the document unchanged.
            if (!string.IsNullOrEmpty(newFilePath) && newInfoNBit!=null)
            {
                // The new info is stored before Settings.init runs, so init and the page refresh
                // both read the new MCU data.
                mcuInfoNBit = newInfoNBit;
                FilePath = newFilePath;
                int pos = newFilePath.LastIndexOf("\\");
                // When the new path has no backslash past index 0, the previous Name is kept.
                if (pos > 0)
                {
                    Name = newFilePath.Substring(pos + 1);
                }

                // Re-reads capability flags and sizes from the new info; properties that init's
                // matching branch does not set keep their earlier values. The download flag is
                // then reset after the page refresh, so a saved-as document counts as not yet
                // downloaded.
                Settings.init();
                subBaseSetting.UpdateMCUInfo();
                subBaseSetting.OnTabChecked();
                //2020.7.9 燒錄狀態重置
                Settings.HasDownload = false;
            }
        }
        #endregion //Constructors
        #region Overrides

        ~CheckFileInfoModel()
        {
            // The finalizer only logs the path of the collected document to the console.
            Console.WriteLine("delete {0}", _FilePath);
        }

        #endregion //Overrides

        #region Public Methods

        /// <summary>
        /// After this runs, Settings and subBaseSetting are null, so neither they nor UpdateSaveAs
        /// may be used on this document again.
        /// </summary>
        public void Clear()
        {
            mcuInfoNBit = null;
            if ( Settings != null )
            {
                Settings.Clear();
            }
            Settings = null;
            if ( subBaseSetting != null )
            {
                subBaseSetting.Unsubscribe();   // a cleared page must not take the menu's messages any more
                subBaseSetting.Clear();
            }
            subBaseSetting = null;
        }

        #endregion //public methods
        #region Private Attributes

        /// <summary>
        /// 文件名
        /// </summary>
        private string _Name;
        /// <summary>
        /// ID
        /// </summary>
        private string _Id;
        /// <summary>
        /// 被選取就是藍色
        /// </summary>
        private bool _IsSelected;

        #endregion //Private Attributes

        /// <summary>
        /// 檔名
        /// </summary>
        public String Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
                NotifyOfPropertyChange( () => Name );
            }
        }

        /// <summary>
        /// 唯一ID
        /// </summary>
        public string Id
        {
            get
            {
                return _Id;
            }

            set
            {
                _Id = value;
                NotifyOfPropertyChange( () => Id );
            }
        }

        /// <summary>
        /// 被選取就是藍色
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }

            set
            {
                // IsSelected, Name and Id raise a change notification on every assignment, even
                // when the value is unchanged.
                _IsSelected = value;
                NotifyOfPropertyChange( () => IsSelected );
            }
        }
    }
}

/*
 * View model for an advanced protection dialog. It holds four boolean flags, and each property
 * setter raises a change notification so that bound controls update. TryClose ends the dialog by
 * setting the result on the Window shown for this model.
 */
using Caliburn.Micro;
using System.Windows;

namespace HOPE5000.ViewModels.HT32
{
    /// <summary>
    /// Advanced Protection Settings
    /// </summary>
    public class HT32AdvancedProtectionSettingsViewModel : Screen
    {
        /// <summary>
        /// 是否支持高级设置
        /// </summary>
        private bool _HasAdvanceAccess;

        /// <summary>
        /// 是否允许操作
        /// </summary>
        private bool _EnableAdvanceAccess;

        private bool _HasBootMemory;

        private bool _EnableBootApMode;

        /// <summary>
        /// 是否支持高级设置
        /// </summary>
        public bool HasAdvanceAccess
        {
            get { return _HasAdvanceAccess; }
            // Assigning to the property raises the notification every time, even when the new
            // value equals the old one.
            set { _HasAdvanceAccess = value; NotifyOfPropertyChange(() => HasAdvanceAccess); }
        }

        /// <summary>
        /// 是否允许操作
        /// </summary>
        public bool EnableAdvanceAccess
        {
            get { return _EnableAdvanceAccess; }
            set { _EnableAdvanceAccess = value; NotifyOfPropertyChange(() => EnableAdvanceAccess); }
        }

        /// <summary>
        /// 支持BOOT检测
        /// </summary>
        public bool HasBootMemory
        {
            get { return _HasBootMemory; }
            set { _HasBootMemory = value; NotifyOfPropertyChange(() => HasBootMemory); }
        }

        /// <summary>
        /// 启用BOOT检测
        /// </summary>
        public bool EnableBootApMode
        {
            get { return _EnableBootApMode; }
            set { _EnableBootApMode = value; NotifyOfPropertyChange(() => EnableBootApMode); }
        }

        /// <summary>
        /// An idx of 1 sets DialogResult to true and any other value sets it to false. Setting
        /// DialogResult closes a dialog opened with ShowDialog.
        /// </summary>
        public void TryClose(int idx)
        {
            (this.GetView() as Window).DialogResult = (1 == idx);
        }
    }
}

/*
 * Base view model for smart-programming screens, built on Caliburn.Micro's Screen so bound views
 * see changes. Each property setter stores its value and then raises a change notification, which
 * keeps the view in sync. The public fields and auto-properties raise no notification. The virtual
 * methods are hooks with do-nothing defaults: checks report no warning and saves return an empty
 * path. Derived screens override them to add real behaviour.
 */
using Caliburn.Micro;
using HOPE5000.Model;
using System.Collections.Generic;

namespace HOPE5000.ViewModels.HT8
{
    public class HT8SmartProgrammingViewModelBase : Screen
    {
        /// <summary>
        /// 是否需要检测智能配置项
        /// </summary>
        public bool IsNeedCheckSmartSetting { get; set; }
        /// <summary>
        /// 智能配置项是否改变
        /// </summary>
        public bool IsSmartSettingChanged { get; set; }
        /// <summary>
        /// 有智能配置警告
        /// </summary>
        public bool HasSmartSettingWarring;
        /// <summary>
        /// 是否是用户执行智能配置检测所引起的跳转
        /// </summary>
        public bool IsGotoSmartSettingView;
        /// <summary>
        /// 授权剩余的修改次数
        /// </summary>
        uint _AuthorizationCount = 100;
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsCounterSel
        {
            get => _IsCounterSel;
            set
            {
                _IsCounterSel = value;
                NotifyOfPropertyChange(() => IsCounterSel);
            }
        }
        /// <summary>
        /// Starts at 100 from the backing field. The setter neither clamps nor checks the value.
        /// </summary>
        public uint AuthorizationCount
        {
            get => _AuthorizationCount;
            set
            {
                _AuthorizationCount = value;
                NotifyOfPropertyChange(() => AuthorizationCount);
            }
        }
        public bool IsShowPopup
        {
            get => _IsShowPopup;
            set
            {
                _IsShowPopup = value;
                NotifyOfPropertyChange(() => IsShowPopup);
            }
        }
        /// <summary>
        /// 智能配置映射
        /// </summary>
        public Dictionary<string, SmartSettingInfoModel> Map
        {
            get => _Map;
            set
            {
                _Map = value;
                NotifyOfPropertyChange(() => Map);
            }
        }
        /// <summary>
        /// 用于记录智能下载前保存的配置项
        /// </summary>
        public SettingModel Settings
        {
            get => _Settings;
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }
        /// <summary>
        /// Six is only the initial capacity. The dictionary grows if more entries are added.
        /// </summary>
        private Dictionary<string, SmartSettingInfoModel> _Map = new Dictionary<string, SmartSettingInfoModel>(6);
        public CheckFileInfoModel self;
        bool _IsCounterSel;
        bool _IsShowPopup;
        /// <summary>
        /// Stays null until a derived class or caller assigns it, so readers of Settings must allow
        /// for null.
        /// </summary>
        SettingModel _Settings;

        public virtual void OpenPopup()
        {
            // Toggles the popup, so two calls in a row return it to its starting state.
            IsShowPopup = !IsShowPopup;
        }

        public virtual void UpdateSmartInfo() { }
        /// <summary>
        /// 检测智能配置中的配置项
        /// </summary>
        /// <param name="isLeaveSmartSettingViewCheck">主动执行智能配置页面检测</param>
        /// <returns>是否检测到警告</returns>
        public virtual bool CheckSmartSetting(bool isLeaveSmartSettingViewCheck = false)
        {
            // The default reports no warning, so a screen that does not override it never blocks
            // on smart-setting checks.
            return false;
        }
        /// <summary>
        /// 快速智能下载
        /// </summary>
        public virtual void QuicklySmartSetting() { }
        /// <summary>
        /// 重置为建议配置
        /// </summary>
        public virtual void ResetSmartSetting() { }
        /// <summary>
        /// 智能下载
        /// </summary>
        /// <returns>当前配置项保存文件路径</returns>
        public virtual string SaveSmartSetting() { return ""; }
        /// <summary>
        /// No-op by default. Subclasses decide what state to reset.
        /// </summary>
        public virtual void Clear() { }
    }
}

/*
 * Base Caliburn.Micro screen that holds the state shared by HT32 smart-programming views: popup
 * visibility, counter selection, an authorization count, a string-keyed map of
 * SmartSettingInfoModel32 entries and the settings model. Every virtual method except OpenPopup is
 * empty or returns a fixed default (0, false or an empty string), so any real checking, saving or
 * resetting happens only in overrides. Each property setter raises change notification so bound
 * views refresh.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HOPE5000.Model;

namespace HOPE5000.ViewModels.HT32
{
    public class HT32SmartProgrammingViewModelBase : Screen
    {
        /// <summary>
        /// Starts at 100 until a caller assigns AuthorizationCount.
        /// </summary>
        private uint _AuthorizationCount = 100;

        private bool _IsCounterSel;

        /// <summary>
        /// The 6 is only the initial capacity; more entries can still be added.
        /// </summary>
        private Dictionary<String, SmartSettingInfoModel32> _Map = new Dictionary<String, SmartSettingInfoModel32>(6);
        private bool _IsShowPopup;
        // スマート書き込み設定情報
        private SettingModel _Settings;
        
        // 証明書情報を表示できるモデル
        public CheckFileInfoModel self;
        // スマート書き込み設定でエラー発生する場合
        public bool HasSmartSettingWarring = false;
        // スマート書き込み設定エリアへよんだかどうか
        public bool IsGotoSmartSettingView = false;
        public bool IsCounterSel
        {
            get { return _IsCounterSel; }
            set
            {
                // Notifies even when the new value equals the old one.
                _IsCounterSel = value;
                NotifyOfPropertyChange(() => IsCounterSel);
            }
        }
        public uint AuthorizationCount
        {
            get { return _AuthorizationCount; }
            set
            {
                _AuthorizationCount = value;
                NotifyOfPropertyChange(() => AuthorizationCount);
            }
        }
        public bool IsShowPopup
        {
            get { return _IsShowPopup; }
            set
            {
                _IsShowPopup = value;
                NotifyOfPropertyChange(() => IsShowPopup);
            }
        }
        public Dictionary<String, SmartSettingInfoModel32> Map
        {
            get { return _Map; }
            set
            {
                _Map = value;
                NotifyOfPropertyChange(() => Map);
            }
        }
        public SettingModel Settings
        {
            get { return _Settings; }
            set
            {
                _Settings = value;
                NotifyOfPropertyChange(() => Settings);
            }
        }
        // スマート書き込み設定情報をチェックする必要があるかどうか
        public bool IsNeedCheckSmartSetting { get; set; }
        // スマート書き込み設定情報が変わるかどうか
        public bool IsSmartSettingChanged { get; set; }

        public virtual void Clear()
        { 
        }

        public virtual void OpenPopup()
        {
            // Toggles the popup, so a second call closes it again.
            IsShowPopup = !IsShowPopup;
        }

        public virtual void OpenProtectedAreaSetting(bool openInSmartView)
        { 
        }
        public virtual void OpenUserSystemDataSetting(bool openInSmartView)
        {
        }

        public virtual void OnClicksLibCheck()
        { 
        }

        public virtual void OpensLibSetting()
        { 
        }

        /// <summary>
        /// The base version always reports 0.
        /// </summary>
        public virtual int CheckSmartSetting2()
        {
            return 0;
        }

        public virtual void UpdateSmartInfo()
        {
        }


        /// <summary>
        /// The base version returns false whatever the parameter is.
        /// </summary>
        public virtual bool CheckSmartSetting(bool isLeaveSmartSettingViewCheck = false)
        {
            return false;
        }

        public virtual void QuicklySmartSetting()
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
    }
}

/*
 * Holds the choices for a small dialog: a product name and five show/hide flags. Each is a
 * property whose setter stores the value and then raises a change notice so bound controls
 * refresh. TryClsoe ends the dialog by setting the view window's DialogResult to true, which a
 * ShowDialog caller reads as accepted.
 */
using HOPE5000.Language;
using System.Windows;
using Caliburn.Micro;


namespace HOPE5000.ViewModels.HT8
{
    /// <summary>
    /// 简易的LCM，如果7增强型增加进来
    /// </summary>
    class SimplyLCMViewModel : Screen
    {
        /// <summary>
        /// These backing fields start as null and false, so every flag is off and the name is empty
        /// until something sets them.
        /// </summary>
        string _ProductName;
        bool _IsShowLogo;
        bool _IsShowProductName;
        bool _IsShowSmartProgramming;
        bool _IsShowChecksum;
        bool _IsShowVerifyCode;

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                _ProductName = value;
                // The lambda names the property for the change notice, so renaming the property
                // keeps the notice in step. The notice fires even when the new value equals the
                // old one.
                NotifyOfPropertyChange(() => ProductName);
            }
        }
        /// <summary>
        /// 增加Logo标识
        /// </summary>
        public bool IsShowLogo
        {
            get { return _IsShowLogo; }
            set
            {
                _IsShowLogo = value;
                NotifyOfPropertyChange(() => IsShowLogo);
            }
        }
        /// <summary>
        /// 增加产品名称
        /// </summary>
        public bool IsShowProductName
        {
            get { return _IsShowProductName; }
            set
            {
                _IsShowProductName = value;
                NotifyOfPropertyChange(() => IsShowProductName);
            }
        }
        /// <summary>
        /// 增加烧写类型
        /// </summary>
        public bool IsShowSmartProgramming
        {
            get { return _IsShowSmartProgramming; }
            set
            {
                _IsShowSmartProgramming = value;
                NotifyOfPropertyChange(() => IsShowSmartProgramming);
            }
        }
        /// <summary>
        /// 增加Checksum
        /// </summary>
        public bool IsShowChecksum
        {
            get { return _IsShowChecksum; }
            set
            {
                _IsShowChecksum = value;
                NotifyOfPropertyChange(() => IsShowChecksum);
            }
        }
        /// <summary>
        /// 增加VerifyCode
        /// </summary>
        public bool IsShowVerifyCode
        {
            get { return _IsShowVerifyCode; }
            set
            {
                _IsShowVerifyCode = value;
                NotifyOfPropertyChange(() => IsShowVerifyCode);
            }
        }

        /// <summary>
        /// GetView must return the Window this view model was opened in with ShowDialog. Setting
        /// DialogResult then closes that window and makes ShowDialog return true.
        /// </summary>
        public void TryClsoe() 
        {
            (GetView() as Window).DialogResult = true;
        }
    }
}

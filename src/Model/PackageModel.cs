/*
 * Turns a raw package string into a display form and an image name for one device. The constructor
 * strips any brace-enclosed suffix and assigns Package, whose setter works out IsICP. Only then
 * does it look up the image, so the lookup sees the new IsICP flag. Each property raises a change
 * notification when set.
 */
using Caliburn.Micro;
using static HOPE5000.Core.ManagerType;
using System;
using System.Windows.Automation.Peers;

namespace HOPE5000.Model
{
    public class PackageModel : PropertyChangedBase
    {
        public PackageModel()
        {
        }

        public PackageModel(string strPackage, emMCU_InfoType mcuType, string mucName, bool special_package, string deviceName)
        {
            _OriginalPackage = strPackage;

            // 38030D 检索出来的结果格式是 NSA{PSDB-0.5P-8B35Y (T)}
            // 需要进行格式化
            string filterPackage = _OriginalPackage;
            if (!string.IsNullOrEmpty(filterPackage))
            {
                int index_b = filterPackage.IndexOf('{');
                int index_e = filterPackage.IndexOf('}');
                // Both braces must exist and '{' must come after the first character. For
                // "ABC{X}", index_b is 3 and index_e is 5, which leaves "ABC"; "{X}" or a string
                // with no '}' stays unchanged.
                if (index_e > index_b && index_b > 0)
                {
                    filterPackage = filterPackage.Substring(0, index_b);
                }
            }
            Package = filterPackage;

            // 根据包形状 图片文件名存储在 Configuration.ini 全局配置文件中
            Image = WriterInfoModel.GetPackageImage(IsICP ? Package : _OriginalPackage, mcuType, mucName, special_package, deviceName);
        }

        public string _OriginalPackage { get; private set; } // 原来解析到的包形状格式

        private string _Package;
        /// <summary>
        /// 格式化包形状信息
        /// </summary>
        public string Package
        {
            get
            {
                return _Package;
            }

            set
            {
                _Package = value;
                NotifyOfPropertyChange(() => Package);

                // This is recomputed on every assignment, so it always matches the current
                // Package; a null or empty value gives false.
                IsICP = !string.IsNullOrEmpty(_Package) && _Package.StartsWith("ICP");
            }
        }

        private string _Image;
        /// <summary>
        /// 包形状图像 ； 在Configuration.ini 中统计图像配置信息
        /// </summary>
        public string Image
        {
            get
            {
                return _Image;
            }

            set
            {
                _Image = value;
                NotifyOfPropertyChange(() => Image);
            }
        }

        private bool _IsICP;
        /// <summary>
        /// 包形状是否为ICP格式
        /// </summary>
        public bool IsICP
        {
            get
            {
                return _IsICP;
            }

            set
            {
                _IsICP = value;
                NotifyOfPropertyChange(() => IsICP);
            }
        }
    }
}
